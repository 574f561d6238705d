/*
 * Keeps one global Game object that sets up app-wide state and runs recurring background work.
 * Awake claims the static instance, and Start scales GUI fonts, builds the persistent data path,
 * loads GameData, asks for camera permission once and copies the bundled campaign file to disk if
 * it is missing. Update asks for storage permission after the camera step, opens dialogs whose
 * flags were raised, and retries loading the next uncached campaign level until none remain.
 * Static helpers turn 800x480 layout units into screen rectangles.
 */
using UnityEngine;

public enum USER_ROLE
{
	USER, 		// by default
	USER_FREE, 	// level awarded free
	USER_PRO,	// user PRO
	ADMIN, 		// DEBUG MODE
	TESTER,		// receives notification of new campaign ready to publish
	MODERATOR,	// rates untested levels with a reason
	BANNED,		// the game quits at login
	GUEST,		// full version given at login
	REVIEWER	// can see all campaign levels
}

public class Game : MonoBehaviour
{
    public const string version = "0.1";
    public const int API = 1;
	public const bool activateShare = false;
    public const string storeURL = "https://play.google.com/store/apps/details?id=com.obvimex.draw.your.game";
	public const string bundleID = "com.obvimex.draw.your.game";
	
	private const float delayTimerLoadInBackground = 10;
	
	public static USER_ROLE GetUserRole(string roleStr)
	{
		// Walks the consecutive enum values from USER to REVIEWER and compares names
		// case-sensitively, so "ADMIN" gives ADMIN, while "admin", an unknown name or null gives
		// USER_FREE.
		for (USER_ROLE role = USER_ROLE.USER; role < USER_ROLE.REVIEWER + 1; role++)
		{
			if (roleStr == role.ToString()) 
				return role;
		}
		return USER_ROLE.USER_FREE;
	}
	
	public static bool IsDebugMode
	{
		get
		{
			// Reads false until an instance exists and its gameData has been assigned.
			return (instance != null && instance.gameData != null ? instance.gameData.debugMode : false);
		}
	}

	public bool urlSchemeCheck_Request = true;
	public bool online = true;
	
	public PW_Level lvl;
	bool cameraChecked;

	public Object meshX;
	public GameObject ecran;
	public Camera mainCamera3D;
	public Camera mainCameraGUI;
	public Canvas canvas;

	public GameObject player;

	public GUIStyle playGUIStyle;
	public GUIStyle playGUIStyleBump;
	public GUIStyle stylePourcentage;
	
	public GameObject background;
	public GameObject imageLoading;
	public Sprite sprite_Escape;
	public Sprite sprite_Kill;
	
	/// <summary>
	/// Starts at -1 so that on the first frame with no cloud work, Time.time is already past it and
	/// a load attempt runs at once.
	/// </summary>
	private float timerLoadInBackground = -1.0f;
	/// <summary>
	/// Cleared once LoadFirstLevelNotInCache reports nothing left, which stops background loading
	/// for the session.
	/// </summary>
	private bool workInBackground = true;
	
	public GameObject dialog_GlobalMessage;
	public bool openDialog_GlobalMessageRequired = false;
	public UnityEngine.UI.Text text_GlobalMessage;
	
	public GameObject dialog_UpdateRequired;
	public bool openDialog_UpdateRequired;

	public GAME_TYPE game_type;
	public Color PW_Blue;
	public Color PW_Red;
	public Color PW_Green;
	public Color PW_Orange;
	public Color PW_DarkBlue;
	public Color PW_Grey;
	public Color PW_Alpha;
	public PhysicMaterial blueObjectPhysicMat;
	public static Game instance;
	
	public Sprite[] backscreenList = null;
	
	void Awake () 
	{
		// Initialize Instance of Game
		if (instance == null) instance = this;
		else
		{
			Debug.LogError("Cannot instantiate Game twice!");
			return;
		}
		
		openDialog_UpdateRequired = false;	
		
		openDialog_GlobalMessageRequired = false;	
		dialog_GlobalMessage.SetActive(false);
		
		// Unity reads this value in seconds.
		Screen.sleepTimeout = 300;
	}

	// Use this for initialization
	void Start () 
	{
		float coef = DisplayMetricsUtil.GetResolutionCoef();
		// Sizes are truncated after scaling, so a coefficient of 1.5 turns a font size of 15 into
		// 22.
		playGUIStyle.fontSize = (int)(coef*playGUIStyle.fontSize);
		playGUIStyleBump.fontSize = (int)(coef*playGUIStyleBump.fontSize);

		path = Application.persistentDataPath;
		// A trailing slash lets "CAMPAIGN/" be appended directly as a subfolder.
		if (path.LastIndexOf('/') != path.Length-1) path += '/';
		
		Process.SetState(typeof(StateInit));

		// Goes through instance, so it fills the first Game's data, and it loads only when no
		// GameData was assigned beforehand.
		if (instance.gameData == null)
		{
			instance.gameData = new GameData();
			instance.gameData.Load();
		}
		
		// Permissions check to updated users
		if (!PlayerPrefs.HasKey("cp"))
		{
			PlayerPrefs.SetInt("cp",7);
			CheckCameraPermissions();
		}
		
		if (!System.IO.Directory.Exists(path +"CAMPAIGN/"))
			System.IO.Directory.CreateDirectory(path +"CAMPAIGN/");
		// Existing campaign files are never overwritten.
		if (!System.IO.File.Exists(path +"CAMPAIGN/CAMPAIGN.llv"))
		{
			TextAsset mapFile = Resources.Load("CAMPAIGN",typeof(TextAsset)) as TextAsset;
			System.IO.File.WriteAllBytes(path +"CAMPAIGN/CAMPAIGN.llv", mapFile.bytes);
		}

	}
	
	/// <summary>
	/// Returns true while there is still work or waiting to do (empty list requested from the
	/// cloud, user not authenticated, one level load started). It returns false only when every
	/// level up to the unlocked season is cached. The break relies on the campaign sort order.
	/// </summary>
	bool LoadFirstLevelNotInCache()
	{
		PW_ListLevels listLevels = Data.instance.FindListLevels(LIST_LEVEL_TYPE.CAMPAIGN);
		if (listLevels == null || listLevels.GetNumberOfLevels() == 0)
		{
			Data.instance.LoadListLevels(LIST_LEVEL_TYPE.CAMPAIGN, false);
			StartCoroutine( GoogleCloudInterface.instance.GetListLevelsCampaign() );
			return true;
		}

		if (AuthenticateInterface.status != AuthenticateInterface.STATUS.AUTHENTICATED)
			return true;
		
		listLevels.Sort(PW_ListLevels.SORT_BY.CAMPAIGN);
		int unlockedSeason = GameFlowService.instance.GetUnlockedSeason();
		for (int i = 0; i < listLevels.GetNumberOfLevels(); i++)
		{
			PW_Level level = listLevels.GetLevel(i);
			if (level == null) continue;
			
			if (Campaign.GetSeason( level.campaign ) > unlockedSeason) break;
			
			if (!level.IsInCache())
			{
				level.LoadData();
				return true;
			}
		}
		
		return false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The flag is set by the camera step, so the storage prompt comes one frame after the
		// camera prompt is answered or skipped.
		if (cameraChecked)
		{
			cameraChecked = false;
			CheckStoragePermissions();
		}
		
		// Dialog flags are public and can be raised elsewhere. Each one is handled here and reset,
		// so its dialog opens once.
		if (openDialog_UpdateRequired)
		{
			Punch(dialog_UpdateRequired);
			dialog_UpdateRequired.SetActive(true);

			openDialog_UpdateRequired = false;
		}

		if (openDialog_GlobalMessageRequired)
		{
			dialog_GlobalMessage.SetActive(true);
			openDialog_GlobalMessageRequired = false;				
		}
			
		if (workInBackground)
		{
			// Each busy frame pushes the timer 10 s ahead, so if requests end at t=30, the next
			// attempt comes after t=40.
			if (GoogleCloudInterface.working > 0) 
			{
				timerLoadInBackground = Time.time + delayTimerLoadInBackground;
			}
			else if (timerLoadInBackground < Time.time)
			{
				timerLoadInBackground = Time.time + delayTimerLoadInBackground;
				if (!LoadFirstLevelNotInCache())
				{
					workInBackground = false;
				}
			}
		}
		
		if (GoogleCloudInterface.working > 0)
		{
			imageLoading.SetActive(true);
			// Scaling by deltaTime gives one full turn per second at any frame rate.
			imageLoading.transform.Rotate(Vector3.forward, 360 * Time.deltaTime);
		}
		else imageLoading.SetActive(false);

	}


	void OnGUI () 
	{
	}
	
	public void OnClick_UpdateRequired()
	{
		// Play Sound
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_00_BOUNCE_ITEM);	
		
		GoogleAnalytics.LogEvent("Click","UpdateRequired", string.Empty);
		Application.OpenURL(storeURL);
	}

	public Sprite GetBackscreenSprite(PW_Page.BACKSCREEN_TYPE backscreenType)
	{
		// Enum values beyond the array length give null instead of an error.
		if ((int)backscreenType < backscreenList.Length)
			return backscreenList[(int)backscreenType];
		return null;
	}

	//DIVERS INTERFACAGE

	public GameData gameData;

	public static float adHeight = 0;
	
// ------------------------------------------
// TOOLS

	public static Rect MyRect(float x, float y, float size_x, float size_y)
	{
		// The screen is treated as 800 by 480+adHeight units. With a 1600x960 screen and adHeight
		// 0, MyRect(100,48,200,96) gives (200,96,400,192).
		return new Rect (x * Screen.width / 800.0f, y * Screen.height / (480 + adHeight), size_x * Screen.width / 800.0f, size_y * Screen.height / (480 + adHeight));
	}
	
	public static Rect MyRectSq(float x, float y, float size_x)
	{
		// The height uses the horizontal scale, so the rectangle stays square in pixels.
		return new Rect (x * Screen.width / 800.0f, y * Screen.height / (480+ adHeight), size_x * Screen.width / 800.0f, size_x * Screen.width / 800.0f);
	}
	
	public static Rect MyRectP(float x, float y, float size_x, float size_y)
	{
		// Arguments are fractions of the screen size, so 0.5 means half the width or height.
		return new Rect (x * Screen.width, y * Screen.height, size_x * Screen.width, size_y * Screen.height);
	}

	public static void Punch(GameObject item)
	{
		iTween.PunchPosition(item, Vector3.up, 0.5f);
	}
	
	public static void Shake(GameObject item)
	{
		iTween.ShakeScale(item, 0.1f * Vector3.one, 1);
	}
	
	void ActionDialogCamera(DialogInterface val)
	{
		if (val == DialogInterface.Positive)
		{
			// cameraChecked is set whatever the answer, so the storage check follows in either
			// case.
			NativeInterface.instance.AutorizeCameraPermissions(false);
		}
		cameraChecked = true;
	}
	
	void CheckCameraPermissions()
	{
		if (!NativeInterface.instance.CheckCameraPermissions())
		{
			AndroidNativeFunctions.ShowAlert( Local.Get("Without Camera permission"), "Camera permission", Local.Get("Authorize Now"), Local.Get("No thanks"), null,
			(DialogInterface result)=>{ ActionDialogCamera(result); });					
		}
		else cameraChecked = true;
	}
	
	void ActionDialogStorage(DialogInterface val)
	{
		if (val == DialogInterface.Positive)
		{
			NativeInterface.instance.AutorizeStoragePermissions();
		}
	}
	
	void CheckStoragePermissions()
	{
		// Prompts only when storage permission is missing, and nothing further happens after the
		// answer.
		if (!NativeInterface.instance.CheckStoragePermissions())
		{
			AndroidNativeFunctions.ShowAlert( Local.Get("Without Storage permission"), "Storage permission", Local.Get("Authorize Now"), Local.Get("No thanks"), null,
			(DialogInterface result)=>{ ActionDialogStorage(result); });					
		}
	}
	
	public Material whiteMat;
	public Object[] blocList;
	public string path;
	
	public Texture2D textureRed;
	public Texture2D textureWhite;

}
