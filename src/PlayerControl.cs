/*
 * Base behaviour for the player. Start records the spawn position and makes this object the static
 * instance. Each collision passed to PW_OnCollisionEnter is looked up in the level's LevelConfig
 * table and applied by DoAction as a bounce, a push or death. Kill ends the player with a random
 * speech bubble, which subclasses display through ShowBulle.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class PlayerControl : MonoBehaviour
{
	protected Vector3 startPosition;
	public PW_Level level;
	public PW_Shape.SHAPE_TYPE previousTouch;
	public bool dead{ get; private set;}
	public static PlayerControl instance;

	protected float _upTime;
	protected PlayerControl ()
	{
	}

	public void Start ()
	{
		instance = this;
		this.startPosition = this.transform.position;
		this.dead = false;
		previousTouch = PW_Shape.SHAPE_TYPE.INVALID;
	}

	public void PW_OnCollisionEnter (ShapeAction shapeActionCollide, Vector2 point, Vector2 normal)
	{
		if (shapeActionCollide == null)
			return;
		// BLACK shapes get no callback, but they still set previousTouch and go through the table
		// lookup.
		if (shapeActionCollide.shape.type != PW_Shape.SHAPE_TYPE.BLACK)
			shapeActionCollide.PW_OnPlayerCollisionEnter (this, point, normal);
		previousTouch = shapeActionCollide.shape.type;

		// level must be assigned before the first collision. In every table SetMode builds, this
		// row gives BOUNCE for GREEN, KILL for RED and NONE for the rest.
		LevelConfig.TOUCH_ACTION action = level.config.blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)shapeActionCollide.shape.type];
		DoAction (action, point, normal.normalized);
	}

	private void DoAction (LevelConfig.TOUCH_ACTION action, Vector2 point, Vector2 normal)
	{
		switch (action) {
		case LevelConfig.TOUCH_ACTION.AWAKE_THEN_FALL:
			{
				Debug.LogError ("Never pass here");
				break;
			}
		case LevelConfig.TOUCH_ACTION.AWAKE_THEN_BOUNCE:
			{
				Debug.LogError ("Never pass here");
				break;
			}
		case LevelConfig.TOUCH_ACTION.AWAKE_THEN_MOVE:
			{
				Debug.LogError ("Never pass here");
				break;
			}
		case LevelConfig.TOUCH_ACTION.BOUNCE:
			{
				AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_00_BOUNCE_ITEM);
				if (this.GetComponent<Rigidbody2D> () != null) {
					_upTime = Time.time;
					// normal arrives normalized, so the impulse is 200 times level.zoom along the
					// contact normal, and _upTime records when this bounce happened.
					this.GetComponent<Rigidbody2D> ().AddForce (200 * normal * level.zoom, ForceMode2D.Impulse);
				}
				break;
			}
		case LevelConfig.TOUCH_ACTION.MOVE:
			{
				if (this.GetComponent<Rigidbody2D> () != null) {
					this.GetComponent<Rigidbody2D> ().AddForce (normal * level.zoom, ForceMode2D.Impulse);
				}
				break;
			}
		case LevelConfig.TOUCH_ACTION.KILL:
			{
				dead = true;
				// Removing the Rigidbody2D stops physics on the player, and unlike Kill this path
				// plays no sound and shows no bubble.
				if (this.GetComponent<Rigidbody2D> () != null)
					UnityEngine.Object.Destroy (this.GetComponent<Rigidbody2D> ());
				break;
			}
		}
	}

	public void Kill ()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_10_DEAD);
		this.dead = true;
		string[] tabBulle = {
			"Aie!",
			"Ouch!",
			"Au!",
			"Ai!",
			"Jay!",
			"Aray!",
			"Itai!",
			"Aya!",
			"Ai yo!",
			"Au!",
			"Ach",
		};

		// Random.Range with ints excludes the upper bound, so any index from 0 to Length - 1 can
		// be picked.
		string bulle = tabBulle [UnityEngine.Random.Range (0, tabBulle.Length)];
		ShowBulle (BULLE_TYPE.STRING, bulle);
	}

	public virtual void Push (Vector2 direction)
	{
	}

	public virtual void Restart ()
	{
		this.transform.position = this.startPosition;
	}

	void OnGUI ()
	{
	}

	public virtual void ShowBulle (BULLE_TYPE bulleType, string bulleString)
	{
	}
}
