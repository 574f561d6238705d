/*
 * Shows a level's detail screen with its thumbnail, title, author, flag and age, like counter,
 * character picker and buttons to play, share or open a help video, plus debug-only controls for
 * mode, difficulty and rejection. Init takes the level from extra, loads its data if needed, hides
 * the dialogs and draws the screen through Refresh and RefreshPlayerChoice, and it sets initOK
 * last. Update closes the screen while that flag is false. Likes go out through OnClickLike and
 * return through OnSaveLikeResult, with waitingLike keeping the heart hidden in between.
 * OnClickClose goes back to the list matching the level, and Exit saves game data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StateDetailLevel : StateProcess
{
	/// <summary>
	/// The level being shown, cast from extra in Init; almost every method reads it, and
	/// OnClickClose and OnGUI check it for null first.
	/// </summary>
	PW_Level level ;

	public GameObject gameObject_dialogChoicePlayer;
	public GameObject gameObject_dialogSelectBorder;
	public GameObject gameObject_dialogSelectMode;
	public GameObject gameObject_dialogSelectDifficulty;
	public GameObject gameObject_dialogSelectRejectReason;
	public GameObject gameObject_dialogPlayerRequest;
	public GameObject gameObject_dialogShare;
	public GameObject gameObject_dialogInfo;
	public GameObject gameObject_sosButton;
	public GameObject gameObject_sosLock;

	public Image image_ButtonPlayerLeft;
	public Image image_ButtonPlayerCenter;
	public Image image_ButtonPlayerRight;
	public GameObject gameObject_ButtonShare;
	public GameObject gameObject_ButtonChoicePlayer;
	public GameObject gameObject_ButtonChoicePlayerNew;
	public GameObject gameObject_ButtonHeart;
	public GameObject gameObject_ButtonPlay;

	public RawImage rawImage_levelThumb;
	
	public Text text_Title;
	public Text text_Author;
	public Text text_Share;
	public Text text_playerRequest;
	public Text text_Infos;

	public Sprite sprite_AddFavorites ;
	public Sprite sprite_RemoveFavorites ;
	public Image buttonFavorites ;
	public Image imagePlayer ;

	public RawImage rawImage_Flag;


	/// <summary>
	/// True from OnClickLike until OnSaveLikeResult; it blocks repeated taps and stops RefreshLike
	/// from showing the heart while a like request is pending.
	/// </summary>
	bool waitingLike=false ;

	/// <summary>
	/// Season handed to the campaign list after a successful save in OnSaveLevelOnParseResult.
	/// </summary>
	int season = -1 ;
	/// <summary>
	/// Reject dialog buttons; OnClickReject binds button index i to REJECT_REASON value i.
	/// </summary>
	public Button[] reasonList;
	public GameObject go_Bandeau ;

	/// <summary>
	/// Character in the middle of the picker carousel; it can differ from the saved player type
	/// until ChangePlayer commits it.
	/// </summary>
	private PLAYER_TYPE currentCenterPlayerType = PLAYER_TYPE.DROID;
	/// <summary>
	/// Set true only when Init reaches its end, so an early return leaves Update closing the
	/// screen.
	/// </summary>
	private bool initOK = false;
	/// <summary>
	/// While false, OnGUI draws the debug status labels.
	/// </summary>
	private bool setCampaign = false;

	public override void Init()
	{
		// Cleared before anything can return, so a failed Init never leaves a stale true.
		initOK = false;

		level = (PW_Level)extra;
		
		if ( level == null )
		{
			Debug.LogError( "StateDetailLevel.Init: Null level extra" );
			OnClickClose();
			return;
		}

		if ( level.IsLoaded() == false )
		{
			level.LoadData() ;
		}

		setCampaign = false;

		// The thumbnail prefers the first page's background texture, then the level thumb; if
		// neither exists, the raw image keeps its previous texture.
		PW_Page firstPage = level.GetFirstPage();
		if ( firstPage != null && firstPage.pageData != null && firstPage.pageData.textureBackground != null)
		{
			rawImage_levelThumb.texture = firstPage.pageData.textureBackground;
		} 
		else if ( level.thumb != null ) 
		{
			rawImage_levelThumb.texture = level.thumb;
		} 

		waitingLike = false ;
		// The carousel starts centred on the saved player type.
		currentCenterPlayerType = Game.instance.gameData.playerType;

		gameObject_dialogChoicePlayer.SetActive(false);
		gameObject_dialogSelectBorder.SetActive(false);
		gameObject_dialogSelectMode.SetActive(false);
		gameObject_dialogSelectDifficulty.SetActive(false);
		gameObject_dialogSelectRejectReason.SetActive(false);
		gameObject_dialogShare.SetActive(false);
		gameObject_dialogPlayerRequest.SetActive(false);
		gameObject_dialogShare.SetActive(false);
		gameObject_dialogInfo.SetActive(false);
		// Sharing is offered only for published or untested levels.
		gameObject_ButtonShare.SetActive( level.status == PW_Level.STATUS.PUBLISHED || level.status == PW_Level.STATUS.UNTESTED );
        text_Share.text = Local.Get( "Share with my buddy" );

		// Like state comes from the local favorites list, so it is set here before Refresh draws
		// the heart and before any like request is sent.
		level.myLike = Game.instance.gameData.user.favorites.Contains(level._id);
		Refresh();
		RefreshPlayerChoice();

		// Scale is reset to one first because ScaleFrom animates from the given scale, here
		// (0,1,0), back to the current scale, so the banner grows sideways to full size.
		go_Bandeau.transform.localScale = Vector3.one ;
		iTween.ScaleFrom( go_Bandeau, Vector3.up, 1 );

		// The picker button is shown and punched only once the choose-character flow is unlocked.
		if ( GameFlowService.instance.IsUnlocked( FLOW.CHOOSE_CHARACTER ) )
		{
			gameObject_ButtonChoicePlayer.SetActive( true );
			Game.Punch( gameObject_ButtonChoicePlayer );
		}
		else
		{
			gameObject_ButtonChoicePlayer.SetActive( false );
		}

		//Youtube	
		if ( string.IsNullOrEmpty( level.description ) == false && level.description.StartsWith( "youtube=" ) &&
			( UnityAdsInterface.instance.IsInterstitialReady( "rewardedVideo" ) || Game.IsDebugMode ))
		{
			// The help button appears only when the description starts with youtube= and a
			// rewarded video is ready or debug mode is on; outside debug mode the lock overlay is
			// shown over it.
			gameObject_sosButton.SetActive(true);
			gameObject_sosLock.SetActive( !Game.IsDebugMode ) ;
		}
		else
		{
			gameObject_sosButton.SetActive(false);
		}
		initOK = true;
	}

	public void Update()
	{
		// initOK is false when Init returned early, so the screen keeps trying to close.
		if (initOK == false)
		{
			OnClickClose();
			return;
		}

		if ( Input.GetKeyDown(KeyCode.Escape) )
		{
			OnClickClose() ;
		}		

		// While the debug info dialog is open, the screen is redrawn every frame.
		if (gameObject_dialogInfo.activeInHierarchy == true)
		{
			Refresh();
		}

		// Checked every frame: Play appears only when a first page exists and has a non-empty data
		// URL.
		if ( level.GetFirstPage() == null || string.IsNullOrEmpty(level.GetFirstPage().dataUrl) )
		{
			gameObject_ButtonPlay.SetActive(false);
		}
		else
		{
			gameObject_ButtonPlay.SetActive(true);
		}
	}

	public override void Exit()
	{
		// Persists game data on leaving, including a player type chosen in ChangePlayer.
		Game.instance.gameData.Save();
	}

	public void Refresh()
	{
		// The player icon follows the saved player type, not the carousel centre.
		imagePlayer.sprite = PlayerInterface.instance.FindPlayer( Game.instance.gameData.playerType ).icon ;

		RefreshLike() ;

		text_Title.text = level.name ;
		text_Author.text = level.author.name ;

		// The flag texture is loaded from Resources under flags/ with the lower-cased country
		// code; a null or empty country hides the flag.
		if ( level.author.country != null && level.author.country != string.Empty )
		{
			rawImage_Flag.gameObject.SetActive(true);
			rawImage_Flag.texture = (Texture)Resources.Load("flags/" + level.author.country.ToLower(), typeof(Texture));
		}
		else
		{
			rawImage_Flag.gameObject.SetActive(false);
		}

		// Age is appended only for a positive birth year, as the current year minus that year,
		// ignoring month and day.
		if ( level.author.year > 0 )
		{
			int age = DateTime.Now.Year - level.author.year ;
			text_Author.text += " (" + age + " " + Local.Get( "yo" )+ ")";
		}

		// The "new" badge shows while choosing is unlocked and no PlayerPrefs key named after
		// CHOOSE_CHARACTER exists yet; OnClickChangePlayer creates that key.
		bool allowed = GameFlowService.instance.IsUnlocked( FLOW.CHOOSE_CHARACTER );
		if (allowed == true)
		{
			if (PlayerPrefs.HasKey(FLOW.CHOOSE_CHARACTER.ToString()) == false)
			{
				gameObject_ButtonChoicePlayerNew.SetActive( true ) ;
			}
			else
			{
				gameObject_ButtonChoicePlayerNew.SetActive( false ) ;
			}
		}
		else
		{
			gameObject_ButtonChoicePlayerNew.SetActive( false ) ;
		}
	}	

	public void RefreshLike()
	{
		// The heart shows only for published levels with no pending like request, and stays hidden
		// in debug mode; a liked level gets a red counter and icon, otherwise grey.
		if ( level.status == PW_Level.STATUS.PUBLISHED && !waitingLike )
		{
			gameObject_ButtonHeart.SetActive( !Game.IsDebugMode ) ;
			
			if ( level.myLike )
			{
				gameObject_ButtonHeart.GetComponentInChildren<Text>().color = Game.instance.PW_Red ;
				gameObject_ButtonHeart.GetComponentInChildren<Text>().text = level.likes.ToString() ;
				gameObject_ButtonHeart.GetComponentInChildren<Image>().color = Game.instance.PW_Red ;
			}
			else
			{
				gameObject_ButtonHeart.GetComponentInChildren<Text>().text = level.likes.ToString() ;
				gameObject_ButtonHeart.GetComponentInChildren<Text>().color = Color.grey ;
				gameObject_ButtonHeart.GetComponentInChildren<Image>().color = Color.grey ;
			}
		}
		else	
		{
			gameObject_ButtonHeart.SetActive( false );
		}		
	}

	public void OnClickLike()
	{
		// Taps are ignored while a like request is pending.
		if ( waitingLike == true ) return ;

		waitingLike = true ;

		if ( level.status == PW_Level.STATUS.PUBLISHED )
		{
			gameObject_ButtonHeart.SetActive( false );
			// Sends the opposite of the current like state; the heart stays hidden until
			// OnSaveLikeResult clears waitingLike and RefreshLike redraws it.
			Game.instance.StartCoroutine( GoogleCloudInterface.instance.SetLike( level, !level.myLike ) );
		}
	}

	public void OnSaveLikeResult( PWEvent evt )
	{
		// Result callback for the like request: it reopens the heart whatever the outcome.
		waitingLike = false ;
		RefreshLike() ;
	}

	private void FillCellule( GameObject cellule, LevelStat levelStat )
	{
		// Each part of the cell is looked up by child name and skipped when that child is missing.
		Transform authorTransform = cellule.transform.FindChild("CrewPanel_Author");
		if ( authorTransform != null )
		{
			Text text = authorTransform.GetComponent<Text>();
			text.text = levelStat.userName;
		}

		Transform dateTransform = cellule.transform.FindChild("CrewPanel_Date");
		if ( dateTransform != null )
		{
			Text text = dateTransform.GetComponent<Text>();
			// The date shown comes from the level's creation time, not from levelStat.
			text.text = level.createdAt.ToString("dd/MM/yyyy HH:mm");
		}

		Transform ratingTransform = cellule.transform.FindChild("CrewPanel_Rating");
		if ( ratingTransform != null )
		{
			// A negative rating hides the whole rating panel.
			if ( levelStat.rating < 0 )  
			{
				ratingTransform.gameObject.SetActive( false ) ;
			}
			else
			{
				Image[] stars = new Image[5];
				stars[0] = ratingTransform.FindChild("Star0").FindChild("ImageFull").GetComponent<Image>();
				stars[1] = ratingTransform.FindChild("Star1").FindChild("ImageFull").GetComponent<Image>();
				stars[2] = ratingTransform.FindChild("Star2").FindChild("ImageFull").GetComponent<Image>();
				stars[3] = ratingTransform.FindChild("Star3").FindChild("ImageFull").GetComponent<Image>();
				stars[4] = ratingTransform.FindChild("Star4").FindChild("ImageFull").GetComponent<Image>();

				// Each star's fill width is the remaining rating clamped to 0..1 times 38, and the
				// rating drops by one per star; for example, 3.5 gives widths 38, 38, 38, 19 and
				// 0.
				float rating = levelStat.rating;
				if ( rating >= 0 )
				{
					for (int i = 0; i < 5; i++)
					{
						stars[i].rectTransform.sizeDelta = new Vector2( Mathf.Clamp01(rating--) * 38 , 38);
					}
				}
				else 
				{
					ratingTransform.FindChild("Star0").gameObject.SetActive(false);
					ratingTransform.FindChild("Star1").gameObject.SetActive(false);
					ratingTransform.FindChild("Star2").gameObject.SetActive(false);
					ratingTransform.FindChild("Star3").gameObject.SetActive(false);
					ratingTransform.FindChild("Star4").gameObject.SetActive(false);
				}
			}
		}
	}

	public virtual void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

		// Without a level there is no list to return to, so this goes to the main menu.
		if ( level == null )
		{
			Process.SetState( typeof(StateMainMenu) ) ;
			return ;
		}

		// Search results take priority over the level's status.
		if ( level.type == LIST_LEVEL_TYPE.SEARCH )
		{
			Process.SetState( typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.SEARCH );
			return ;
		}

		// Campaign levels return to their season's list, published and untested levels to the
		// cloud list of the level's type, local levels to the local list, and anything else to the
		// main menu.
		switch(level.status)
		{
			case PW_Level.STATUS.CAMPAIGN : 
				Process.SetState( typeof(StateListLevelsCampaign), Campaign.GetSeason(level.campaign) );
				break;

			case PW_Level.STATUS.PUBLISHED : 
			case PW_Level.STATUS.UNTESTED : 
				Process.SetState( typeof(StateListLevelsCloud), level.type );
				break;

			case PW_Level.STATUS.LOCAL : 
				Process.SetState( typeof(StateListLevelsLocal) );
				break;

			default:
				Process.SetState( typeof(StateMainMenu) ) ;
				break;
		}
	}

	public virtual void OnClickPlay()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Process.SetState( typeof(StateLoadLevel), level ) ;
	}

	public void OnValidateLevel_Result( PWEvent evt )
	{
		// Success leaves through OnClickClose; failure only logs and stays on the screen.
		if (evt.success == true )
		{
			OnClickClose();
		}
		else
		{
			Debug.LogError( "Failed to validate : " );
		}
	}

	public virtual void OnClickReject()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		
		gameObject_dialogSelectRejectReason.SetActive(true);

		// Listeners are cleared first so reopening the dialog does not stack handlers; reasonStr
		// is declared inside the loop, so each lambda captures its own reason name.
		for ( int i = 0 ; i < reasonList.Length; i++ )
		{
			Button button = reasonList[ i ];
			button.onClick.RemoveAllListeners();

			string reasonStr = ((PW_Level.REJECT_REASON) i).ToString();
			button.onClick.AddListener(() => OnClickRejectReason( reasonStr ) );
			
			Text text = button.GetComponentInChildren<Text>();
			if ( text != null )
			{
				text.text = reasonStr;
			}
		}
	}

	public void OnUnPublishResult( PWEvent evt )
	{
		// Both the unpublish and reject results go back to the untested cloud list.
		Process.SetState( typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.UNTESTED );
	}

	public void OnRejectLevelResult( PWEvent evt )
	{
		Process.SetState( typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.UNTESTED );
	}

	private void OnGUI()
	{

		if ( level == null ) return ;

		// Debug controls are drawn only in debug mode and hidden while the info dialog is open.
		if ( Game.IsDebugMode == true && gameObject_dialogInfo.activeInHierarchy == false )
		{
			GUIStyle guiStyle = new GUIStyle();
			guiStyle.normal.textColor = Color.black;

			if ( setCampaign == false )
			{
				// iy is decremented before each label, so the labels sit at y 465, 450, 435, 420
				// and 405.
				int iy = 480 ;
				GUI.Label( Game.MyRect(10,iy -= 15,500,50), "status="+level.status, guiStyle);
				GUI.Label( Game.MyRect(10,iy -= 15,500,50), "mode="+level.config.mode, guiStyle);
				GUI.Label( Game.MyRect(10,iy -= 15,500,50), "difficulty="+level.difficulty, guiStyle);
				GUI.Label( Game.MyRect(10,iy -= 15,500,50), "description="+level.description, guiStyle);
				GUI.Label( Game.MyRect(10,iy -= 15,500,50), "progress="+level.progress, guiStyle);
			}

			// In this else-if chain, only one button acts per frame and the buttons after a
			// clicked one are not drawn that frame; campaign levels stop after Detail, so they
			// never get Save, Reject, Mode or Difficulty.
			if (GUI.Button( Game.MyRectP(0.02f,0.3f,0.15f,0.05f), "Detail") )
			{
				text_Infos.text = level.ToString();
				gameObject_dialogInfo.SetActive( true ) ;	
			}
			else 
			if ( level.status == PW_Level.STATUS.CAMPAIGN ) 
			{
				return ;
			}
			else
			if ( GUI.Button( Game.MyRectP(0.02f,0.15f,0.1f,0.06f), "SAVE") )
			{
				// SAVE only runs OnClickClose.
				OnClickClose();
			}
			else
			if ( GUI.Button( Game.MyRectP(0.02f,0.4f,0.15f,0.05f), "Reject Level") )
			{
				OnClickReject() ;
			}
			else
			if ( GUI.Button( Game.MyRectP(0.02f,0.5f,0.15f,0.05f), "Change Mode") )
			{
				OnClickChangeMode() ; 
			}
			else
			if ( GUI.Button( Game.MyRectP(0.02f,0.7f,0.15f,0.05f), "Change Difficulty") )
			{
				OnClickChangeDifficulty() ; 
			}
		}
	}

	public void OnSaveLevelOnParseResult( PWEvent evt )
	{
		// On failure the screen stays as it is.
		if ( evt.success == true )
		{
			setCampaign = false;
			Process.SetState( typeof(StateListLevelsCampaign) , season );
		}
	}

	//------------------------------------
	public void OnClickChangePlayer()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		
		if ( GameFlowService.instance.IsUnlocked( FLOW.CHOOSE_CHARACTER ) )
		{
			// Refresh checks only that this key exists, so setting it hides the "new" badge.
			PlayerPrefs.SetInt( FLOW.CHOOSE_CHARACTER.ToString(), 23 );
			gameObject_dialogChoicePlayer.SetActive( true );
			Game.Punch( gameObject_dialogChoicePlayer );
		}
	}

	public void OnClickChangePlayerLeft()
	{
		// These Left and Right handlers move the carousel and commit through ChangePlayer, unlike
		// OnClickPlayerLeft and OnClickPlayerRight, which only move it.
		PlayerControlMario previousPlayer = PlayerInterface.instance.FindPlayerTypePrevious( currentCenterPlayerType );

		currentCenterPlayerType = previousPlayer.type ;

		ChangePlayer( currentCenterPlayerType ) ;
	}

	public void OnClickChangePlayerRight()
	{
		PlayerControlMario nextPlayer = PlayerInterface.instance.FindPlayerTypeNext( currentCenterPlayerType );

		currentCenterPlayerType = nextPlayer.type ;

		ChangePlayer( currentCenterPlayerType ) ;
	}

	public void OnClickChangePlayerCenter()
	{
		ChangePlayer( currentCenterPlayerType ) ;
	}

	public void ChangePlayer( PLAYER_TYPE playerType ) 
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

		// An unknown type returns early, leaving the dialog open and the saved type unchanged.
		PlayerControlMario player = PlayerInterface.instance.FindPlayer(playerType);
		if ( player == null )
		{
			return ;
		}
		
		// Marks this character as having been chosen, under a key named after its type.
		PlayerPrefs.SetInt(player.type.ToString(), 1);
		Game.instance.gameData.playerType = playerType ;

		gameObject_dialogChoicePlayer.SetActive(false);

		GoogleAnalytics.LogEvent("PlayerType", playerType.ToString(), string.Empty) ;

		// Refresh redraws the player icon, and RefreshPlayerChoice redraws the carousel icons.
		Refresh() ;
		RefreshPlayerChoice() ;
	}

	//------------------------------------
	public void OnClickChangeMode()
	{
		// The mode dialog toggles on each call.
		gameObject_dialogSelectMode.SetActive( !gameObject_dialogSelectMode.activeInHierarchy );
		Game.Punch( gameObject_dialogSelectMode );
	}

	public void OnClickSetModeEscape()
	{
		level.config.SetMode( LEVEL_MODE.MARIO_LEAVE_SHEET );
		gameObject_dialogSelectMode.SetActive( false );
	}
	public void OnClickSetModeDestroyBlue()
	{
		level.config.SetMode( LEVEL_MODE.MARIO_KILL_ALL_BLUE );
		gameObject_dialogSelectMode.SetActive( false );
	}

	//------------------------------------
	public void OnClickChangeDifficulty()
	{
		// The current difficulty is highlighted before the dialog opens.
		RefreshDifficulty();
		gameObject_dialogSelectDifficulty.SetActive( !gameObject_dialogSelectDifficulty.activeInHierarchy );
	}

	public void OnClickSetDifficultyEasy()
	{
		// The difficulty setters change only the level in memory; nothing is sent or saved here.
		level.difficulty = Level.DIFFICULTY.EASY;
		gameObject_dialogSelectDifficulty.SetActive( false );
	}

	public void OnClickSetDifficultyNormal()
	{
		level.difficulty = Level.DIFFICULTY.NORMAL;
		gameObject_dialogSelectDifficulty.SetActive( false );
	}
	
	public void OnClickSetDifficultyHard()
	{
		level.difficulty = Level.DIFFICULTY.HARD;
		gameObject_dialogSelectDifficulty.SetActive( false );
	}
	
	public void OnClickSetDifficultyClose()
	{
		gameObject_dialogSelectDifficulty.SetActive( false );
	}

	public void RefreshDifficulty()
	{
		Transform transform;
		Button button;

		transform = gameObject_dialogSelectDifficulty.transform.Find( "Button_Easy" );
		button = transform.GetComponent<Button>();
		// The current difficulty's button turns red and the others white; NORMAL maps to the child
		// named Button_Medium.
		button.image.color = (level.difficulty == Level.DIFFICULTY.EASY) ? Color.red : Color.white;
		
		transform = gameObject_dialogSelectDifficulty.transform.Find( "Button_Medium" );
		button = transform.GetComponent<Button>();
		button.image.color = (level.difficulty == Level.DIFFICULTY.NORMAL) ? Color.red : Color.white;

		transform = gameObject_dialogSelectDifficulty.transform.Find( "Button_Hard" );
		button = transform.GetComponent<Button>();
		button.image.color = (level.difficulty == Level.DIFFICULTY.HARD) ? Color.red : Color.white;
	}

	//------------------------------------
	public void OnClickRejectReason( string reason )
	{
		// Rejecting replaces the description with the reason name and sets status to REJECTED; no
		// request is sent here, and the dialog stays open until OnClickRejectClose.
		level.description = reason;
		level.status = PW_Level.STATUS.REJECTED;
	}
		
	public void OnClickRejectClose()
	{
		gameObject_dialogSelectRejectReason.SetActive( false );
	}

	//------------------------------------
	private void RefreshPlayerChoice()
	{
		PlayerControlMario player;
		player = PlayerInterface.instance.FindPlayer( currentCenterPlayerType );
		// Centre, previous and next icons around currentCenterPlayerType.
		image_ButtonPlayerCenter.sprite = player.icon ;

		player = PlayerInterface.instance.FindPlayerTypePrevious( currentCenterPlayerType );
		image_ButtonPlayerLeft.sprite = player.icon ;

		player = PlayerInterface.instance.FindPlayerTypeNext( currentCenterPlayerType );
		image_ButtonPlayerRight.sprite = player.icon ;
	}

	public void OnClickPlayerLeft()
	{
		// Hides the request dialog and steps the carousel back without committing; all three icons
		// are punched right, and OnClickPlayerRight punches them left.
		gameObject_dialogPlayerRequest.SetActive( false );

		PlayerControlMario previousPlayer = PlayerInterface.instance.FindPlayerTypePrevious( currentCenterPlayerType );

		currentCenterPlayerType = previousPlayer.type ;

		iTween.PunchPosition( image_ButtonPlayerLeft.gameObject, 100 * Vector3.right, 0.5f) ;
		iTween.PunchPosition( image_ButtonPlayerCenter.gameObject, 100 * Vector3.right, 0.5f) ;
		iTween.PunchPosition( image_ButtonPlayerRight.gameObject, 100 * Vector3.right, 0.5f) ;

		RefreshPlayerChoice();
	}

	public void OnClickPlayerRight()
	{
		gameObject_dialogPlayerRequest.SetActive( false );

		PlayerControlMario nextPlayer = PlayerInterface.instance.FindPlayerTypeNext( currentCenterPlayerType );

		currentCenterPlayerType = nextPlayer.type ;

		iTween.PunchPosition( image_ButtonPlayerLeft.gameObject, 100 * Vector3.left, 0.5f) ;
		iTween.PunchPosition( image_ButtonPlayerCenter.gameObject, 100 * Vector3.left, 0.5f) ;
		iTween.PunchPosition( image_ButtonPlayerRight.gameObject, 100 * Vector3.left, 0.5f) ;

		RefreshPlayerChoice();
	}

	//------------------------------------
	public void OnClickShare()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

		// Hands the level to the native share sheet, then closes the share dialog.
		NativeInterface.instance.Share( level, false ) ;

		gameObject_dialogShare.SetActive( false ) ;
	}

	//------------------------------------
	public void OnClickHelp()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

		// The text after the 8-character youtube= prefix goes to the player; for example,
		// "youtube=abc123" plays "abc123".
		if ( level.description.StartsWith( "youtube=" ) )
		{
			string url = level.description.Substring(8);
			YoutubeInterface.instance.Play( url ); 
		}
	}
}
