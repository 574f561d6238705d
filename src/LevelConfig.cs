/*
 * Builds a 5x5 table for each level mode that says what happens when one shape type touches
 * another, indexed by PW_Shape.SHAPE_TYPE values cast to int. SetMode, run from the constructor,
 * first writes a default for every cell and then overwrites a few cells for the chosen mode.
 * PlayerControl reads the row for SHAPE_TYPE.MARIO against the type it touched.
 */
using UnityEngine;

[System.Serializable]
public class LevelConfig
{
	public enum CAMERA
	{
		FOLLOW_HEROS,
		FULL
	}

	public CAMERA camera = CAMERA.FOLLOW_HEROS;
	/// <summary>
	/// Not serialized, so the table exists only as SetMode rebuilds it. Until then a new
	/// TOUCH_ACTION array holds 0, which is KILL, in every cell.
	/// </summary>
	[System.NonSerialized]
	public LevelConfig.TOUCH_ACTION[,] blocHitAction = new LevelConfig.TOUCH_ACTION[5, 5];

	/// <summary>
	/// Settable only through SetMode, which keeps mode and blocHitAction in step.
	/// </summary>
	public LEVEL_MODE mode{ get; private set;}

	public LevelConfig (LEVEL_MODE _mode)
	{
		SetMode (_mode);
	}

	public void SetMode (LEVEL_MODE _mode)
	{
		mode = _mode;
		// A fresh array means no cell from a previous mode survives a second call.
		blocHitAction = new LevelConfig.TOUCH_ACTION[5, 5];

		// The 25 assignments below cover every pairing of BLACK, BLUE, GREEN, RED and MARIO, so no
		// cell keeps the KILL default. The BLACK and RED rows are all NONE, and in the MARIO row
		// only GREEN (BOUNCE) and RED (KILL) do anything.
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.AWAKE_THEN_FALL;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.BOUNCE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.KILL;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.AWAKE_THEN_MOVE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.BOUNCE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.KILL;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.NONE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.BOUNCE;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.KILL;
		blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.NONE;

		// Any mode without a case here falls through the switch and keeps the default table.
		switch (mode) {
		// BALL_TOUCH_ONE_BLUE and BALL_ESCAPE use the default table unchanged.
		case LEVEL_MODE.BALL_TOUCH_ONE_BLUE:
			{
			}
			break;
		case LEVEL_MODE.BALL_ESCAPE:
			{
			}
			break; 
		case LEVEL_MODE.MARIO_KILL_ALL_BLUE:
			{
				// Only the first two lines change anything: the BLUE/MARIO and BLUE/BLUE cells
				// become AWAKE_THEN_EXPLODE_ONCE, while the BOUNCE and KILL lines restate the
				// defaults.
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.AWAKE_THEN_EXPLODE_ONCE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.AWAKE_THEN_EXPLODE_ONCE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.BOUNCE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.KILL;
				break;
			}
		case LEVEL_MODE.MARIO_LEAVE_SHEET:
			{
				// Rewrites all 25 cells but differs from the defaults in only two: BLUE/MARIO
				// becomes AWAKE_THEN_FALL instead of AWAKE_THEN_MOVE, and GREEN/BLUE becomes
				// BOUNCE instead of NONE.
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLACK, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.AWAKE_THEN_FALL;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.BOUNCE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.KILL;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.BLUE, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.AWAKE_THEN_FALL;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.BOUNCE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.BOUNCE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.KILL;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.GREEN, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.RED, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.BLACK] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.BLUE] = TOUCH_ACTION.NONE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.GREEN] = TOUCH_ACTION.BOUNCE;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.RED] = TOUCH_ACTION.KILL;
				blocHitAction [(int)PW_Shape.SHAPE_TYPE.MARIO, (int)PW_Shape.SHAPE_TYPE.MARIO] = TOUCH_ACTION.NONE;
				break;
			}
		}
	}
	
	/// <summary>
	/// KILL is listed first, so it is the value 0 that any cell not written by SetMode holds.
	/// </summary>
	public enum TOUCH_ACTION
	{
		KILL,
		BOUNCE,
		MOVE,
		AWAKE_THEN_FALL,
		AWAKE_THEN_BOUNCE,
		AWAKE_THEN_MOVE,
		AWAKE_THEN_EXPLODE_ONCE,
		NONE
	}
}
