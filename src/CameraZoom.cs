using UnityEngine;

/// <summary>
/// Main camera mover: screens give a destination position and zoom, and the camera eases toward
/// them each frame. A touch drag moves it at once through ForcedTranslate.
/// </summary>
public class CameraZoom : MonoBehaviour
{
	public enum STATUS {NORMAL = 0, MOVING};

	public static CameraZoom instance = null;

	/// <summary>
	/// MOVING while a touch drag moves the camera; the screens set it back to NORMAL on release.
	/// </summary>
	public STATUS state = STATUS.NORMAL;
	/// <summary>
	/// When set, the destination is kept over the level's pages, so the camera cannot be left
	/// looking at nothing. The editor clears it so pages can be dragged anywhere.
	/// </summary>
	public bool lockOut = true;
	/// <summary>
	/// Time.time until which the camera stays where a drag left it before easing back to its
	/// destination; 0 eases at once.
	/// </summary>
	public float resetTime = 0f;

	/// <summary>
	/// At zoom 1 the camera stands DISTANCE units in front of the pages. The orthographic size is
	/// what a perspective camera sees from DISTANCE * zoom, so both projections frame the same.
	/// </summary>
	const float DISTANCE = 100f;
	const float SPEED = 5f;
	const float HOLD_TIME = 2f;
	const float MIN_ZOOM = 0.1f;

	private Camera cameraObject;
	private PW_Level level = null;
	private Vector3 destPosition;
	private float zoom = 1f;
	private float destZoom = 1f;

	void Awake()
	{
		instance = this;
		cameraObject = GetComponent<Camera>();
		destPosition = transform.position;
	}

	public void SetLevel(PW_Level _level)
	{
		level = _level;
	}

	public void SetPosition(Vector3 position)
	{
		destPosition = position;
	}

	public void SetDestZoom(float _zoom)
	{
		destZoom = _zoom;
	}

	/// <summary>
	/// Frames every page of the level: the centre of the pages' bounds, far enough back for the
	/// whole bounds to fit the screen.
	/// </summary>
	public void CenterCamera(PW_Level _level)
	{
		float xMin, yMin, xMax, yMax;
		if(!GetBounds(_level, out xMin, out yMin, out xMax, out yMax))
			return;

		float aspect = (float)Screen.width / Screen.height;
		float halfHeight = Mathf.Max(yMax - yMin, (xMax - xMin) / aspect) * 0.5f;
		destZoom = halfHeight / (DISTANCE * Mathf.Tan(cameraObject.fieldOfView * 0.5f * Mathf.Deg2Rad));
		destPosition = new Vector3((xMin + xMax) * 0.5f, (yMin + yMax) * 0.5f, -DISTANCE * destZoom);
	}

	/// <summary>
	/// x and y move the camera in world units; z is the pinch change, which moves a perspective
	/// camera nearer or farther (an orthographic one zooms through ForceTranslateZoom). The move is
	/// made at once and the destination follows, so the camera does not ease back.
	/// </summary>
	public void ForcedTranslate(Vector3 translation)
	{
		if(cameraObject.orthographic)
			translation.z = 0;
		transform.position += translation;
		destPosition = transform.position;
		state = STATUS.MOVING;
		resetTime = Time.time + HOLD_TIME;
	}

	public void ForceTranslateZoom(float translation)
	{
		zoom = Mathf.Max(MIN_ZOOM, zoom + translation);
		destZoom = zoom;
		ApplyZoom();
		resetTime = Time.time + HOLD_TIME;
	}

	void Update()
	{
		if(Time.time < resetTime)
			return;

		if(lockOut)
		{
			float xMin, yMin, xMax, yMax;
			if(GetBounds(level, out xMin, out yMin, out xMax, out yMax))
			{
				destPosition.x = Mathf.Clamp(destPosition.x, xMin, xMax);
				destPosition.y = Mathf.Clamp(destPosition.y, yMin, yMax);
			}
		}

		// Each frame closes a share of the gap: SPEED 5 at 30 frames a second is a sixth.
		float t = Mathf.Min(1f, SPEED * Time.deltaTime);
		transform.position = transform.position + (destPosition - transform.position) * t;
		zoom = Mathf.Max(MIN_ZOOM, Mathf.Lerp(zoom, destZoom, t));
		ApplyZoom();
	}

	void ApplyZoom()
	{
		cameraObject.orthographicSize = DISTANCE * zoom * Mathf.Tan(cameraObject.fieldOfView * 0.5f * Mathf.Deg2Rad);
	}

	/// <summary>
	/// Pages are PAGE_SIZE squares centred on their positions. False when there is no page.
	/// </summary>
	static bool GetBounds(PW_Level _level, out float xMin, out float yMin, out float xMax, out float yMax)
	{
		xMin = yMin = float.MaxValue;
		xMax = yMax = float.MinValue;
		if(_level == null || _level.pages == null || _level.pages.Count == 0)
			return false;

		foreach(PW_Page page in _level.pages)
		{
			xMin = Mathf.Min(xMin, page.position.x - PW_Page.PAGE_SIZE * 0.5f);
			yMin = Mathf.Min(yMin, page.position.y - PW_Page.PAGE_SIZE * 0.5f);
			xMax = Mathf.Max(xMax, page.position.x + PW_Page.PAGE_SIZE * 0.5f);
			yMax = Mathf.Max(yMax, page.position.y + PW_Page.PAGE_SIZE * 0.5f);
		}
		return true;
	}
}
