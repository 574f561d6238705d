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
	[System.NonSerialized]
	public LevelConfig.TOUCH_ACTION[,] blocHitAction = new LevelConfig.TOUCH_ACTION[5, 5];

	public LEVEL_MODE mode{ get; private set;}

	public LevelConfig (LEVEL_MODE _mode)
	{
		SetMode (_mode);
	}

	public void SetMode (LEVEL_MODE _mode)
	{
		mode = _mode;
		blocHitAction = new LevelConfig.TOUCH_ACTION[5, 5];

		blocHitAction [3, 3] = TOUCH_ACTION.NONE;
		blocHitAction [3, 0] = TOUCH_ACTION.NONE;
		blocHitAction [3, 2] = TOUCH_ACTION.NONE;
		blocHitAction [3, 1] = TOUCH_ACTION.NONE;
		blocHitAction [3, 4] = TOUCH_ACTION.NONE;
		blocHitAction [0, 3] = TOUCH_ACTION.NONE;
		blocHitAction [0, 0] = TOUCH_ACTION.AWAKE_THEN_FALL;
		blocHitAction [0, 2] = TOUCH_ACTION.BOUNCE;
		blocHitAction [0, 1] = TOUCH_ACTION.KILL;
		blocHitAction [0, 4] = TOUCH_ACTION.AWAKE_THEN_MOVE;
		blocHitAction [2, 3] = TOUCH_ACTION.NONE;
		blocHitAction [2, 0] = TOUCH_ACTION.NONE;
		blocHitAction [2, 2] = TOUCH_ACTION.BOUNCE;
		blocHitAction [2, 1] = TOUCH_ACTION.KILL;
		blocHitAction [2, 4] = TOUCH_ACTION.NONE;
		blocHitAction [1, 3] = TOUCH_ACTION.NONE;
		blocHitAction [1, 0] = TOUCH_ACTION.NONE;
		blocHitAction [1, 2] = TOUCH_ACTION.NONE;
		blocHitAction [1, 1] = TOUCH_ACTION.NONE;
		blocHitAction [1, 4] = TOUCH_ACTION.NONE;
		blocHitAction [4, 3] = TOUCH_ACTION.NONE;
		blocHitAction [4, 0] = TOUCH_ACTION.NONE;
		blocHitAction [4, 2] = TOUCH_ACTION.BOUNCE;
		blocHitAction [4, 1] = TOUCH_ACTION.KILL;
		blocHitAction [4, 4] = TOUCH_ACTION.NONE;

		switch (mode) {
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
				blocHitAction [0, 4] = TOUCH_ACTION.AWAKE_THEN_EXPLODE_ONCE;
				blocHitAction [0, 0] = TOUCH_ACTION.AWAKE_THEN_EXPLODE_ONCE;
				blocHitAction [0, 2] = TOUCH_ACTION.BOUNCE;
				blocHitAction [0, 1] = TOUCH_ACTION.KILL;
				break;
			}
		case LEVEL_MODE.MARIO_LEAVE_SHEET:
			{
				blocHitAction [3, 3] = TOUCH_ACTION.NONE;
				blocHitAction [3, 0] = TOUCH_ACTION.NONE;
				blocHitAction [3, 2] = TOUCH_ACTION.NONE;
				blocHitAction [3, 1] = TOUCH_ACTION.NONE;
				blocHitAction [3, 4] = TOUCH_ACTION.NONE;
				blocHitAction [0, 3] = TOUCH_ACTION.NONE;
				blocHitAction [0, 0] = TOUCH_ACTION.AWAKE_THEN_FALL;
				blocHitAction [0, 2] = TOUCH_ACTION.BOUNCE;
				blocHitAction [0, 1] = TOUCH_ACTION.KILL;
				blocHitAction [0, 4] = TOUCH_ACTION.AWAKE_THEN_FALL;
				blocHitAction [2, 3] = TOUCH_ACTION.NONE;
				blocHitAction [2, 0] = TOUCH_ACTION.BOUNCE;
				blocHitAction [2, 2] = TOUCH_ACTION.BOUNCE;
				blocHitAction [2, 1] = TOUCH_ACTION.KILL;
				blocHitAction [2, 4] = TOUCH_ACTION.NONE;
				blocHitAction [1, 3] = TOUCH_ACTION.NONE;
				blocHitAction [1, 0] = TOUCH_ACTION.NONE;
				blocHitAction [1, 2] = TOUCH_ACTION.NONE;
				blocHitAction [1, 1] = TOUCH_ACTION.NONE;
				blocHitAction [1, 4] = TOUCH_ACTION.NONE;
				blocHitAction [4, 3] = TOUCH_ACTION.NONE;
				blocHitAction [4, 0] = TOUCH_ACTION.NONE;
				blocHitAction [4, 2] = TOUCH_ACTION.BOUNCE;
				blocHitAction [4, 1] = TOUCH_ACTION.KILL;
				blocHitAction [4, 4] = TOUCH_ACTION.NONE;
				break;
			}
		}
	}
	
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
