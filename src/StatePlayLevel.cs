/*
 * Runs one playable level as a game state. Init takes the level from extra, builds its meshes,
 * spawns a zoom-scaled player and sets gravity by mode; it then either handles a restart flag or
 * shows the objective dialog. FixedUpdate finds which page rectangle holds the player, moves the
 * camera and triggers kill or victory when the player is outside every page; it also autosaves
 * when the player enters a new page. Update handles touch panning and pinch zoom, one-time physics
 * activation and the victory countdown that ends by switching state. OnGUI draws the buttons,
 * timer and blue counter, sharing victoryRequest, deadTime and currentProfile with the other
 * methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class StatePlayLevel : StateProcess
{
    /// <summary>
    /// Minimum gap in seconds since previousSaveTime before the page-change autosave can run again
    /// or the save button is drawn.
    /// </summary>
    const float SAVE_TIME = 5f;

	bool debug = false;

	protected PW_Level level = null;
	public GameObject player;
	public float initialYScale;

	/// <summary>
	/// Time after which Update activates physics on every page, once; Init sets it to 0, so
	/// activation happens on the first Update where Time.time is above 0.
	/// </summary>
	float setPhysics = 0;
	bool physics = false;

	protected float startedTime = 0;
    /// <summary>
    /// -1 while the player is alive; SetKill stores the time of death here and restarts the level
    /// once 0.6 s have passed.
    /// </summary>
    float deadTime = 0;

    protected PlayerControl playerControlScript;

	public Texture2D button3D;
	public Texture2D button2D;
	public Texture2D timer_texture;
	public Texture2D nbBlue_texture;

	Vector3 dialogObjectifPosition = new Vector3();

	public GUIStyle close_style;
	public GUIStyle redo_style;
	public GUIStyle button2D_style;
	public GUIStyle button3D_style;
	public GUIStyle buttonSave_style;

	/// <summary>
	/// Blue shape count taken at Init in kill-all-blue mode, used as the denominator of the
	/// on-screen counter.
	/// </summary>
	int nbTotalBlueRemaining = 0;
	/// <summary>
	/// Last blue count seen by OnGUI; a difference from the current count starts the flying counter
	/// animation.
	/// </summary>
	int previousNbTotalBlueRemaining = 0;
	/// <summary>
	/// Time at which the flying counter animation ends, set to one second after the count changed.
	/// </summary>
	float timeNbTotalBlueRemaining = 0f;

	public Texture2D victory_texture;

	public GameObject tutoClimb;
	public Text tutuClimbText;

	/// <summary>
	/// Lowest bottom y over all page colliders; in kill-all-blue mode the player dies after falling
	/// 50 units below it outside any page.
	/// </summary>
	float downestPoint = -1000;

	/// <summary>
	/// -1 until victory; SetVictory sets it to 0, Update raises it by 3 per second and changes
	/// state once it passes 1, and OnGUI grows the victory texture with it.
	/// </summary>
	float victoryRequest = -1;
    float chrono;


    /// <summary>
    /// Checkpoint snapshot from SaveProfile; when not null, SetKill calls RestartCheckPoint instead
    /// of Restart.
    /// </summary>
    protected SaveProfile currentProfile = null;

	PW_Page previousPage = null;

    float previousSaveTime = 0f;

    /// <summary>
    /// State type given through extra2 when extra2 is not a bool; OnClickClose returns there for
    /// local levels.
    /// </summary>
    System.Type fromProcess;

    // Dialog Objectif
    public GameObject dialogObjectif = null;
    public Image imageObjectif = null;
    public Text textObjectif = null;
    public GameObject buttonObjectif = null;

    // To manage the touch to move, rotate and zoom the camera
    int previousNbTouch = 0;
    Vector2 previousMean = Vector2.zero;
    bool previousOrthographic = true;
    /// <summary>
    /// A pinch zoom change is applied only while both this stored distance and the current one are
    /// positive.
    /// </summary>
    float previousDistance = -1f;

    /// <summary>
    /// GUI-space start point of the flying counter, with y already flipped from screen space.
    /// </summary>
    Vector2 initialBullePos = Vector2.zero;

    public override void Init()
	{
		// extra carries the PW_Level; extra2 is either a bool from a restart (true loads the
		// checkpoint, false restarts the timer) or the System.Type of the state to return to.
		level = (PW_Level)extra;
		if (level == null)
		{ 
			UnityEngine.Debug.LogError("Level.Generate: Null level extra");
            OnClickClose();
			return;
		}

		if (!level.GenerateMeshes(COLLISION_TYPE.COL_2D_POLYGON))
		{
			UnityEngine.Debug.LogError("StatePlayLevel.Start: Fail to generate level");
            OnClickClose();
			return;
		}

        CameraZoom.instance.SetLevel(level);

		player = PopNewPlayer();
		initialYScale = player.transform.localScale.y;

		setPhysics = 0;
		physics = false;

		Game.instance.mainCamera3D.orthographic = Game.instance.gameData.orthographicCamera;
		Game.instance.mainCamera3D.backgroundColor = level.color.GetColor();

		// Both ball modes play without gravity; the others fall at a rate scaled by zoom, for
		// example zoom 0.5 gives gravity -200.
		if ((level.config.mode == LEVEL_MODE.BALL_ESCAPE) || (level.config.mode == LEVEL_MODE.BALL_TOUCH_ONE_BLUE))
		{
			Physics2D.gravity = new Vector2(0, 0);
		}
		else
		{
			Physics2D.gravity = new Vector2(0, -400 * level.zoom);
		}

		deadTime = -1;
		// Must run after GenerateMeshes, since it reads the page colliders those meshes provide.
		GetDownestPoint();

		if (level.config.mode == LEVEL_MODE.MARIO_KILL_ALL_BLUE)
		{
			nbTotalBlueRemaining = level.CountShapeRecon(PW_Shape.SHAPE_TYPE.BLUE);
			previousNbTotalBlueRemaining = nbTotalBlueRemaining;
		}

		Game.instance.background.SetActive(false);

        victoryRequest = -1;

        previousPage = null;
        previousSaveTime = Time.time;
		
		// Keeps the dialog's layout position so Exit can put it back after the scale tween.
		dialogObjectifPosition = dialogObjectif.transform.localPosition;
        if ((extra2 != null) && (typeof(bool) == extra2.GetType())) // Multi => bool
        {
            CameraZoom.instance.resetTime = 0f;

            if ((bool)extra2)
            {
                LoadProfile();
            }
            else
            {
                startedTime = Time.time;
            }

            dialogObjectif.SetActive(false);
        }
        else 
        {
            if (extra2 != null) { fromProcess = extra2 as System.Type; }

            dialogObjectif.SetActive(true);
            dialogObjectif.transform.localScale = Vector3.one;
            iTween.ScaleFrom(dialogObjectif, Vector3.zero, 0.5f);

            // Per-mode play counter in PlayerPrefs keyed by the mode name: stored values 0 to 3
            // show the objective button and count up, and from 4 on the button is hidden, which
            // lets FixedUpdate close the dialog by itself.
            int tutoWin = PlayerPrefs.GetInt(level.mode.ToString(), 0);
            if (tutoWin<4)
            {
                PlayerPrefs.SetInt(level.mode.ToString(), tutoWin+1);
                buttonObjectif.SetActive(true);
            }
            else
            {
                buttonObjectif.SetActive(false);
            }

			CameraZoom.instance.CenterCamera(level);
			startedTime = Time.time;
		}

		// Analytics and the cloud run count are sent only when arriving from a different state
		// type, so restarts into this same state are not counted again.
		if (previousState != this.GetType())
		{
            GoogleAnalytics.LogEvent("Play", level.status.ToString(), level.status == PW_Level.STATUS.CAMPAIGN? level.campaign : level.name);
            Game.instance.StartCoroutine(GoogleCloudInterface.instance.IncrementRunOnLevel(level));
		}

		CameraZoom.instance.state = CameraZoom.STATUS.NORMAL;

		if (level.config.mode == LEVEL_MODE.MARIO_KILL_ALL_BLUE)
		{
			imageObjectif.sprite = Game.instance.sprite_Kill;
			textObjectif.text = Local.Get("DESTROY THE BLUE");
		}
		else
		{
			imageObjectif.sprite = Game.instance.sprite_Escape;
			textObjectif.text = Local.Get("ESCAPE");
		}

		if (level.name == "Simple Way")
		{
			tutuClimbText.text = Local.Get("TO CLIMB ON WALLS") + "\n" + Local.Get("KEEP LEFT AND JUMP BUTTONS PRESSED.");
			tutoClimb.SetActive(true);
		}

		GameFlowService.instance.HideStats();
	}

	/// <summary>
	/// Starts at float.MaxValue and keeps the minimum collider bottom; pages without a GameObject
	/// or Collider are skipped.
	/// </summary>
	void GetDownestPoint()
	{
		downestPoint = float.MaxValue;

		foreach (PW_Page page in level.pages)
		{
			if (page.gameObject == null)
			{
				continue;
			}

			Collider collider = page.gameObject.GetComponent<Collider>();
			if (collider == null)
			{
				continue;
			}

			Bounds bounds = collider.bounds;
			downestPoint = Mathf.Min(downestPoint, bounds.min.y);
		}
	}

	GameObject PopNewPlayer()
	{
        // z of -3 places the player in front of the level plane at the level's start point.
        Vector3 position = new Vector3(level.startPosition.x, level.startPosition.y, -3);

        UnityEngine.Object p = null;

		// With character choice unlocked, both Mario modes use the stored playerType and all other
		// modes use the current player; the campaign check below overrides either choice with the
		// skeleton.
		if (GameFlowService.instance.IsUnlocked(FLOW.CHOOSE_CHARACTER))
		{
            switch (level.config.mode)
            {
                case LEVEL_MODE.MARIO_LEAVE_SHEET:
				p = PlayerInterface.instance.FindPlayer(Game.instance.gameData.playerType).gameObject;
				break;

			    case LEVEL_MODE.MARIO_KILL_ALL_BLUE:
				p = PlayerInterface.instance.FindPlayer(Game.instance.gameData.playerType).gameObject;
				break;

			    case LEVEL_MODE.BALL_TOUCH_ONE_BLUE:
                    p = PlayerInterface.instance.FindCurrentPlayer().gameObject;
				break;

			    case LEVEL_MODE.BALL_ESCAPE:
                    p = PlayerInterface.instance.FindCurrentPlayer().gameObject;
				break;

			    default:
                    p = PlayerInterface.instance.FindCurrentPlayer().gameObject;
				break;
            }
		}
		else
		{
			p = PlayerInterface.instance.FindCurrentPlayer().gameObject;
		}

        if (level.campaign == "S02E07")
        {
			p = PlayerInterface.instance.FindPlayer(PLAYER_TYPE.SKELETON).gameObject;
        }

        GameObject player = (GameObject)Instantiate(p, position, Quaternion.identity);
		player.name = "Player";

		// Links the controller to the level before the zoom scaling below.
		playerControlScript = (PlayerControl)player.GetComponent(typeof(PlayerControl));
		if (playerControlScript != null)
			playerControlScript.level = level;
		// Init reads the y scale after this call, so initialYScale already includes the zoom.
		player.transform.localScale *= level.zoom;

		return player;
	}

	void FixedUpdate()
	{
		// The objective dialog closes itself 2 s after start only while its button is hidden; with
		// the button shown it stays open.
		if (dialogObjectif.activeInHierarchy && Time.time-startedTime>2f)
		{
            RectTransform rt = dialogObjectif.GetComponent<RectTransform>();
            if (!buttonObjectif.activeInHierarchy)
            {
                dialogObjectif.SetActive(false);
            }
		}

		if ((player == null) || (!level.IsMeshesLoaded()))
			return;

		if (Game.instance.gameData.followCamera)
		{
			if (CameraZoom.instance.state != CameraZoom.STATUS.MOVING)
			{
				Vector3 playerPosition = PlayerControl.instance.transform.position;
				if (level.config.mode == LEVEL_MODE.BALL_ESCAPE)
				{
					playerPosition = new Vector3(playerPosition.x, playerPosition.y, 0);
				}
				// Follows the player 8 units above and 100*zoom back, but not while a touch drag
				// has the camera in MOVING, so panning is not overwritten.
				CameraZoom.instance.SetPosition(playerPosition + (Vector3.up*8f) + (Vector3.back * 100 * level.zoom));
				CameraZoom.instance.SetDestZoom(level.zoom);
			}
		}

		PW_Page page = GetPlayerPage();
		// Outside every page: touch-one-blue mode kills at once, kill-all-blue kills only after
		// falling 50 below downestPoint, and any other mode counts it as victory if the player is
		// alive.
		if (page == null)
		{
			if (level.config.mode == LEVEL_MODE.BALL_TOUCH_ONE_BLUE)
			{
				SetKill();
			}
			else if (level.config.mode == LEVEL_MODE.MARIO_KILL_ALL_BLUE)
			{
				if (PlayerControl.instance.transform.position.y < (downestPoint - 50))
				{
					SetKill();
				}
			}
			else
			{
				if ((playerControlScript != null) && !playerControlScript.dead)
				{
					SetVictory();
				}
			}
		}
		else
		{
			// Autosave needs a page change after a first page was seen and at least SAVE_TIME
			// seconds since the last save.
			if ((previousPage != null) && (page != previousPage) && (Time.time - previousSaveTime > SAVE_TIME))
            {
                SaveProfile();
            }

			previousPage = page;

			if (!Game.instance.gameData.followCamera)
			{
				// Without follow mode the camera centers on the current page at zoom 1.
				CameraZoom.instance.SetPosition(new Vector3(page.position.x, page.position.y, 0) + (Vector3.back * 100));
				CameraZoom.instance.SetDestZoom(1.0f);
			}
		}
	}

	public void Update()
	{
		if ((level == null) || (player == null) || (playerControlScript == null))
		{
			return;
		}

		if (InputInterface.touchCount() >= 1)
		{
            // A drag starts only when the mean touch y lies between 25% and 85% of screen height;
            // once the camera is MOVING, touches anywhere continue it.
            if (((InputInterface.positionMean().y > Screen.height * 0.25f) && (InputInterface.positionMean().y < Screen.height * 0.85f)) || (CameraZoom.instance.state == CameraZoom.STATUS.MOVING))
			{
				Camera cameraObject = CameraZoom.instance.GetComponent<Camera>();

				Vector3 meanPositionIt = InputInterface.positionMean();
				// Depth for ScreenToWorldPoint is the camera's distance to z=0, so touches map
				// onto the level plane.
				meanPositionIt.z = -CameraZoom.instance.transform.position.z;
				Vector2 meanPositionItInWorld = (Vector2)cameraObject.ScreenToWorldPoint(meanPositionIt);
				float distance = InputInterface.DistanceTwoPoints(cameraObject);

				// The first frame of a drag, or a change in finger count or projection, only
				// records a baseline, so the camera does not jump.
				if ((CameraZoom.instance.state != CameraZoom.STATUS.MOVING) || (previousNbTouch != InputInterface.touchCount()) || (previousOrthographic != cameraObject.orthographic))
				{
					previousOrthographic = cameraObject.orthographic;
					previousMean = meanPositionItInWorld;
					previousNbTouch = InputInterface.touchCount();
					previousDistance = distance;
				}
				else
				{
					float distanceVariation = 0f;
					if ((distance > 0) && (previousDistance > 0))
					{
						distanceVariation = 1.0f * (distance - previousDistance);
					}

					// Moving by previous minus current world point keeps the touched world point
					// under the fingers; the pinch change also moves z and zoom at 0.015 per unit.
					CameraZoom.instance.ForcedTranslate(new Vector3(previousMean.x - meanPositionItInWorld.x, previousMean.y - meanPositionItInWorld.y, distanceVariation));
					CameraZoom.instance.ForceTranslateZoom(-distanceVariation * 0.015f);

					// The baseline is recomputed after the move, because the same screen point now
					// maps to a different world point.
					previousMean = (Vector2)cameraObject.ScreenToWorldPoint(meanPositionIt);
					previousDistance = InputInterface.DistanceTwoPoints(cameraObject);
				}

				CameraZoom.instance.state = CameraZoom.STATUS.MOVING;
			}
        }
        else if (CameraZoom.instance.state == CameraZoom.STATUS.MOVING)
		{
			CameraZoom.instance.state = CameraZoom.STATUS.NORMAL;
		}

		// Called every frame while dead: the first SetKill call kills, and later calls wait out
		// the 0.6 s delay before restarting.
		if (playerControlScript.dead)
		{
			SetKill();
			return;
		}

        if (victoryRequest >= 0)
        {
            // At 60 fps this adds 0.05 per frame, so it passes 1 after about 20 frames, roughly a
            // third of a second.
            victoryRequest += 3 * Time.deltaTime;
            if (victoryRequest > 1)
            {
				if (level != null)
				{
					// Drops the checkpoint so it does not carry into the next play; the next state
					// then depends on the level type.
					currentProfile = null;

					if (level.type == LIST_LEVEL_TYPE.LOCAL)
					{
						level.runs++;
						OnClickClose();
					}
					else if (level.type == LIST_LEVEL_TYPE.UNTESTED)
					{
						level.ClearData();
						Process.SetState(typeof(StateDetailLevel), level);
					}
					else if (level.type == LIST_LEVEL_TYPE.UNRATED)
					{
						level.ClearData();
						Process.SetState(typeof(StateUnratedLevel), level, true);
					}
					else
					{
						Process.SetState(typeof(StateVictory), level, chrono);
					}
				}
				else
				{
					OnClickClose();
				}

                return;
            }
        }

		// Page physics is switched on once, after the setPhysics time has passed.
		if ((!physics) && (setPhysics < Time.time))
		{
			physics = true;

			foreach (PW_Page page in level.pages)
			{
				page.pageData.ActivatePhysics(level);
			}
		}

		if ((player != null) && (playerControlScript != null) && playerControlScript.dead)
		{
			return;
		}

		// In touch-one-blue mode, victory comes when the last shape the player touched is RED.
		if ((level.config.mode == LEVEL_MODE.BALL_TOUCH_ONE_BLUE) && (player != null) && (playerControlScript != null) && (playerControlScript.previousTouch == PW_Shape.SHAPE_TYPE.RED))
		{
			SetVictory();
		}
	}

	/// <summary>
	/// Runs once per victory: later calls return while victoryRequest is 0 or more; it stores the
	/// elapsed time as chrono for StateVictory.
	/// </summary>
	protected virtual void SetVictory()
	{
		if (victoryRequest >= 0)
		{
			return;
		}

		if (debug)
		{
		    UnityEngine.Debug.Log("SetVictory");
		}

        chrono = Time.time - startedTime;
		victoryRequest = 0;
	}

	/// <summary>
	/// The first call stores deadTime, kills the player and removes its Rigidbody2D; later calls
	/// restart 0.6 s after death, from the checkpoint if one exists.
	/// </summary>
	protected virtual void SetKill()
	{
		if (debug)
		{
			UnityEngine.Debug.Log("SetKill");
		}

		if (deadTime < 0)
		{
			deadTime = Time.time;
			playerControlScript.Kill();
			
			if (playerControlScript.GetComponent<Rigidbody2D>() != null)
			{
				Destroy(playerControlScript.GetComponent<Rigidbody2D>());
			}
		}
		else
		{
			if ((Time.time - deadTime) > 0.6f)
			{
                if (currentProfile == null)
                {
                    Restart();
                }
                else
                {
                    RestartCheckPoint();
                }
			}
		}
	}

	/// <summary>
	/// Puts the dialog back, destroys the player and clears PlayerControl.instance, then restores
	/// the orthographic camera, the background and the stats display.
	/// </summary>
	public override void Exit()
	{
        dialogObjectif.transform.localPosition = dialogObjectifPosition;

		if (player != null)
		{
			PlayerControl.instance = null;
			GameObject.Destroy(player);
		}

        // LOCAL levels keep their level reference and camera level when leaving.
        if ((level != null) && (level.type != LIST_LEVEL_TYPE.LOCAL))
        {
            level = null;
            CameraZoom.instance.SetLevel(null);
        }

		Game.instance.mainCamera3D.orthographic = true;
		Game.instance.background.SetActive(true);

		GameFlowService.instance.ShowStats(-1);
	}

	/// <summary>
	/// Full restart: drops the checkpoint and clears level data, then re-enters this state with
	/// false, so Init restarts the timer.
	/// </summary>
	protected virtual void Restart()
	{
		playerControlScript = null;

		if (player != null)
		{
			PlayerControl.instance = null;
			GameObject.Destroy(player);
		}

        currentProfile = null;
        if (level != null) level.ClearData(); // Flush Level
		Process.SetState(typeof(StatePlayLevel), level, false);
    }

    /// <summary>
    /// Keeps currentProfile and level data and re-enters with true, so Init calls LoadProfile.
    /// </summary>
    public virtual void RestartCheckPoint()
    {
        playerControlScript = null;

        if (player != null)
        {
            PlayerControl.instance = null;
            GameObject.Destroy(player);
        }

        Process.SetState(typeof(StatePlayLevel), level, true);
    }

    /// <summary>
    /// Returns the first page whose collider bounds strictly contain the player's x and y, so a
    /// point exactly on an edge counts as outside; each collider is enabled before it is read,
    /// since a disabled collider reports empty bounds.
    /// </summary>
    PW_Page GetPlayerPage()
	{
		if (player == null)
			return null;

		Vector2 playerPosition = player.transform.position;

		foreach (PW_Page page in level.pages)
		{
			if (page.gameObject == null)
			{
				continue;
			}

			Collider collider = page.gameObject.GetComponent<Collider>();
			if (collider != null)
			{
				collider.enabled = true;
			}
			else
			{
				continue;
			}

			Bounds bounds = collider.bounds;

			if ((bounds.min.x < playerPosition.x) && (bounds.max.x > playerPosition.x))
            {
                if ((bounds.min.y < playerPosition.y) && (bounds.max.y > playerPosition.y))
			    {
			    	return page;
			    }
            }
		}

		return null;
	}

	public void OnClickRedo()
	{
        Restart();
	}

	/// <summary>
	/// Toggles projection, stores it in PlayerPrefs as 1 or 0 and applies it to the main camera.
	/// </summary>
	public virtual void OnClickCamera()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Game.instance.gameData.orthographicCamera = !Game.instance.gameData.orthographicCamera;
		PlayerPrefs.SetInt("orthographicCamera", (Game.instance.gameData.orthographicCamera ? 1 : 0));
		Game.instance.mainCamera3D.orthographic = Game.instance.gameData.orthographicCamera;
	}

	/// <summary>
	/// Local or missing levels go back to fromProcess when set, which leaves level data intact;
	/// otherwise the data is cleared and the local list opens. Other levels clear their data and
	/// open the detail or unrated screen.
	/// </summary>
	public virtual void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

        currentProfile = null;

		if ((level == null) || (level.type == LIST_LEVEL_TYPE.LOCAL))
		{
            if (fromProcess != null)
            {
                Process.SetState(fromProcess, level);
            }
            else
            {
                if (level != null)
                {
                    level.ClearData(); // Flush Level
                }

                Process.SetState(typeof(StateListLevelsLocal));
            }
		}
		else
		{
			if (level != null)
			{
				level.ClearData(); // Flush Level
			}

			if (level.type == LIST_LEVEL_TYPE.UNTESTED)
			{
				Process.SetState(typeof(StateDetailLevel), level);
			}
			else if (level.type == LIST_LEVEL_TYPE.UNRATED)
			{
				Process.SetState(typeof(StateUnratedLevel), level, true);
			}
			else
			{
				Process.SetState(typeof(StateDetailLevel), level);
			}
		}

        fromProcess = null;
	}

	public void OnGUI()
	{
		if (level == null)
			return;

		if (Game.IsDebugMode)
		{
			if (GUI.Button(Game.MyRectSq(210, 20, 50), "VICT"))
			{
				SetVictory();
			}
		}

		if (GUI.Button(Game.MyRectSq(20, 20, 50), string.Empty, close_style))
		{
			OnClickClose();
		}

		if (GUI.Button(Game.MyRectSq(80, 20, 50), string.Empty, redo_style))
		{
			OnClickRedo();
		}

		// 125 s shows as 02:05.
		int elapsed = (int)(Time.time - startedTime);
		int seconds = elapsed % 60;
		int minutes = elapsed / 60;
		GUI.Label(Game.MyRect(330, 20, 140, 40), minutes.ToString("00") + ":" + seconds.ToString("00"), Game.instance.playGUIStyle);
		
		if ((level != null) && (level.config.mode == LEVEL_MODE.MARIO_KILL_ALL_BLUE))
		{
			// Counted every GUI pass; reaching 0 also triggers victory from here.
			int nbBlueRemaining = level.CountShapeRecon(PW_Shape.SHAPE_TYPE.BLUE);
			if (previousNbTotalBlueRemaining != nbBlueRemaining)
			{
				timeNbTotalBlueRemaining = Time.time + 1f;
				previousNbTotalBlueRemaining = nbBlueRemaining;
                playerControlScript.ShowBulle(BULLE_TYPE.STRING, (nbTotalBlueRemaining - nbBlueRemaining).ToString() + "/" + nbTotalBlueRemaining);
                // Converts a point 20 units above the player to screen space, then flips y because
                // GUI measures from the top.
                initialBullePos = (Vector2)CameraZoom.instance.GetComponent<Camera>().WorldToScreenPoint(playerControlScript.transform.position - Vector3.down * 20.0f);
                initialBullePos.y = Screen.height - initialBullePos.y;
            }

			if (nbBlueRemaining == 0)
			{
				SetVictory();
			}

			if (timeNbTotalBlueRemaining - Time.time > 0f)
			{
				Vector2 newPos = Game.MyRect(540, 20, 100, 40).position;
				// ratio runs from 0 to 1 over the second after a change, moving the text and
				// raising its alpha; meanwhile the slot shows one less. For example, with total 5
				// and 3 remaining, the flying text reads 2/5 and the slot reads 1/5.
				float ratio = 1f - (timeNbTotalBlueRemaining - Time.time);
				newPos = Vector2.Lerp(initialBullePos, newPos, ratio);
				Rect rec = Game.MyRect(0, 0, 100, 40);
				rec.position = newPos;

				Game.instance.playGUIStyleBump.normal.textColor = new Color(0.2f, 0.6f, 0.8f, Mathf.Pow(ratio, 0.3f));
				GUI.Label(rec, (nbTotalBlueRemaining - nbBlueRemaining).ToString() + "/" + nbTotalBlueRemaining, Game.instance.playGUIStyleBump);
				GUI.Label(Game.MyRect(540, 20, 100, 40), (nbTotalBlueRemaining - nbBlueRemaining - 1).ToString() + "/" + nbTotalBlueRemaining, Game.instance.playGUIStyle);
			}
			else
			{
				GUI.Label(Game.MyRect(540, 20, 100, 40), (nbTotalBlueRemaining - nbBlueRemaining).ToString() + "/" + nbTotalBlueRemaining, Game.instance.playGUIStyle);
			}
		}

		if (GUI.Button(Game.MyRectSq(730, 20, 50), string.Empty, (Game.instance.gameData.orthographicCamera ? button2D_style : button3D_style)))
		{
			OnClickCamera();
		}

        // The save button appears only SAVE_TIME seconds after the last save, or always in debug
        // mode.
        if (((Time.time - previousSaveTime) > SAVE_TIME) || Game.IsDebugMode)
		{
			if (GUI.Button(Game.MyRectSq(670, 20, 50), string.Empty, buttonSave_style))
			{
                SaveProfile();
			}
		}

		if (victoryRequest >= 0)
		{
			// Centered on 400,240 and growing to 1000 units as victoryRequest reaches 1.
			float size = victoryRequest * 1000;
			GUI.DrawTexture(Game.MyRectSq(400 - size/2, 240 - size/2, size), victory_texture);
		}
    }

    /// <summary>
    /// Snapshots the player and each remaining blue shape's GameObject, and resets the autosave
    /// timer.
    /// </summary>
    void SaveProfile()
    {
        previousSaveTime = Time.time;

        currentProfile = new SaveProfile();

        if (player != null)
        {
            currentProfile.playerProfile.Save(player);

            playerControlScript.ShowBulle(BULLE_TYPE.STRING, "SAVE");
        }

        currentProfile.listShapesProfile = new List<SaveProfile.GameObjectProfile>();

        int nbBlueRemaining = level.CountShapeRecon(PW_Shape.SHAPE_TYPE.BLUE);
        for (int i = 0; i < nbBlueRemaining; i++)
        {
            PW_Shape shape = level.GetShapeRecon(PW_Shape.SHAPE_TYPE.BLUE, i);
			if ((shape == null) || (shape.gameObject == null))
			{
				continue;
			}

            SaveProfile.GameObjectProfile go = new SaveProfile.GameObjectProfile();
            go.Save(shape.gameObject);

            currentProfile.listShapesProfile.Add(go);
        }
    }

    void LoadProfile()
    {
        if (currentProfile == null)
            return;

        if (player != null)
        {
            currentProfile.playerProfile.LoadPlayer(player);
        }

        // Walks indices from the end, so if releasing a shape shrinks the indexed list, the lower
        // indices still point at shapes not yet visited; shapes whose Load returns true are
        // released.
        for (int i = level.CountShapeRecon(PW_Shape.SHAPE_TYPE.BLUE) - 1; i >= 0; i--)
        {
			PW_Shape shape = level.GetShapeRecon(PW_Shape.SHAPE_TYPE.BLUE, i);
			if (shape == null)
			{
				continue;
			}

			if (currentProfile.Load(shape, level))
			{
				level.ReleaseShapeRecon(shape);
			}
		}
    }
}
