/*
 * Concrete 2D player: Start lays out the on-screen button rectangles and runs the base setup,
 * Update turns clicks in two of them into sideways forces, and OnGUI draws the button textures.
 * FixedUpdate makes sure input is handled once per physics step, times out and blinks the speech
 * bubble that ShowBulle opens, and plays the Dead animation once the player is dead.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerControl2D : PlayerControl
{
	private float bulleRequestTime;
	public GameObject bulle;
	public GameObject bulleExit;
	public GameObject bulleKillBlue;
	public TextMesh bulleTextMesh;
	private BULLE_TYPE bulleType;
	private string bulleString;


	public Texture2D jumpTextureButton;

	Rect jumpRect;
	public Texture2D leftTextureButton;
	Rect leftRect;
	Rect leftRectInvert;
	public Texture2D rightTextureButton;
	Rect rightRect;
	Rect rightRectInvert;


	private Animator _animator;
	private Rigidbody2D _rigidbody2D;

	public PlayerControl2D ()
	{
	}

	private void Awake ()
	{
	}

	// Use this for initialization
	private void Start ()
	{
		jumpRect = Game.MyRectSq (680, 360, 100);
		leftRect = Game.MyRectSq (20, 360, 100);
		leftRectInvert = Game.MyRectSq (20, 20, 100);
		rightRect = Game.MyRectSq (140, 360, 100);
		rightRectInvert = Game.MyRectSq (140, 20, 100);
		// The base Start is called explicitly so the spawn position, instance and previousTouch
		// are still set.
		base.Start ();

		this._animator = this.GetComponent<Animator> ();
	}

	private void OnCollisionStay2D (Collision2D collision)
	{
	}

	private void onTriggerEnterEvent (Collider2D col)
	{
	}

	private void onTriggerExitEvent (Collider2D col)
	{
		Debug.Log ("onTriggerExitEvent: " + col.gameObject.name);
	}

	private void Update ()
	{
		// Marks that input was handled since the last FixedUpdate, which then skips its own call.
		updateDone = true;
		this._rigidbody2D = this.GetComponent<Rigidbody2D> ();

		if (InputInterface.Clic (rightRectInvert)) {
			_rigidbody2D.AddForce (Vector3.right * 90 * level.zoom);
		}
		if (InputInterface.Clic (leftRectInvert)) {
			_rigidbody2D.AddForce (Vector3.left * 90 * level.zoom);
		}

		if (InputInterface.Clic (rightRectInvert)) {
		}
	}

	void OnGUI ()
	{
		GUI.DrawTexture (jumpRect, jumpTextureButton);
		GUI.DrawTexture (leftRect, leftTextureButton);
		GUI.DrawTexture (rightRect, rightTextureButton);
	}

	private bool IsGrounded ()
	{
		return false;
	}

	bool updateDone;

	private void FixedUpdate ()
	{
		// If no frame has run Update since the previous physics step, input is handled here, and
		// clearing the flag makes the next step check again.
		if (updateDone == false)
			Update ();
		updateDone = false;
		
		if (Time.time > this.bulleRequestTime) {
			if (bulle.activeInHierarchy) {
				bulle.SetActive (false);
			}
		} else {
			Vector3 localScale = this.transform.localScale;
			// A negative product means the player and bubble x scales have opposite signs, so the
			// bubble's x scale is flipped to match the player's.
			if (localScale.x * bulle.transform.localScale.x < 0) {
				bulle.transform.localScale = new Vector3 (-bulle.transform.localScale.x, bulle.transform.localScale.y, bulle.transform.localScale.z);
			}

			// The bubble is visible when the fractional part of the remaining time exceeds 0.3:
			// with 2.5 s left it shows, and with 2.2 s left it hides.
			bool blink = ((bulleRequestTime - Time.time) % 1) > 0.3f;
			this.bulleExit.SetActive (bulleType == BULLE_TYPE.ESCAPE && blink);
			this.bulleKillBlue.SetActive (bulleType == BULLE_TYPE.KILL_BLUE && blink);
			if (bulleType == BULLE_TYPE.STRING) {
				this.bulleTextMesh.gameObject.SetActive (blink);
			} else {
				this.bulleTextMesh.gameObject.SetActive (false);
			}
		}

		if (this.dead) {
			// Play is called on every physics step while the player is dead.
			this._animator.Play (Animator.StringToHash ("Dead"));
		}
	}

	public override void Restart ()
	{
		base.Restart ();
		if (this.GetComponent<Rigidbody2D> () != null)
			this.GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
	}


	public override void ShowBulle (BULLE_TYPE _bulleType, string _bulleString)
	{
		// Without a level the call does nothing, even for NONE.
		if (level == null)
			return;
		bulleType = _bulleType;
		bulleString = _bulleString;
		if (_bulleType == BULLE_TYPE.NONE) {
			bulle.SetActive (false);
		} else {
			// The bubble stays up for 4 seconds, after which FixedUpdate hides it. NONE hides it
			// at once without changing the deadline.
			bulleRequestTime = Time.time + 4;
			bulle.SetActive (true);
		}

		this.bulleExit.SetActive (bulleType == BULLE_TYPE.ESCAPE);
		this.bulleKillBlue.SetActive (bulleType == BULLE_TYPE.KILL_BLUE);
		if (bulleType == BULLE_TYPE.STRING) {
			this.bulleTextMesh.gameObject.SetActive (true);
			this.bulleTextMesh.text = bulleString;
		} else {
			this.bulleTextMesh.gameObject.SetActive (false);
		}
	}
}
