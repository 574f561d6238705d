using UnityEngine;

/// <summary>
/// Resize a sprite to fit the screen.
/// </summary>
public class ResizeSpriteToScreen : MonoBehaviour {
    public Camera backgroundCamera;
	public static ResizeSpriteToScreen instance;
	private SpriteRenderer sr;

	private void Awake () {
        instance = this;
    }
	
	void Start () {
		sr = GetComponent<SpriteRenderer> ();
	}
	
	/// <summary>
	/// Resizes the sprite to fit the resolution of the current screen.
	/// </summary>
	public void ResizeSprite () {
		// Does nothing until Start has fetched the renderer.
		if (sr == null)
			return;

		// Resetting the scale first keeps repeated calls from compounding earlier scaling.
		transform.localScale = Vector3.one;
		float width;
		float height;

		width = sr.sprite.bounds.size.x;
		height = sr.sprite.bounds.size.y;
		
		float worldScreenHeight = backgroundCamera.orthographicSize * 2;
		// Converts the camera's world height to width by aspect: height 10 at 1920x1080 gives
		// about 17.8.
		float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;
		// Each axis is stretched separately, so the sprite fills the screen and may lose its
		// proportions.
		transform.localScale = new Vector3(worldScreenWidth / width, worldScreenHeight / height, 1f);
	}
}
