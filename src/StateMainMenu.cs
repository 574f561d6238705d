/*
 * Runs the main menu screen. Init hides the popups, animates the buttons in and refreshes the
 * locked look of the build entry. Update then polls each frame: the escape key, the full-version
 * unlock, a refresh flag from GameFlowService and the login status, which it writes into
 * text_LoggedAs. Once authenticated, a pending URL-scheme invite is parsed into a level ID and a
 * name and a level search is started; GetLevelSearchResult handles the search event, retrying once
 * with a hex form of the ID, and PlayInvite loads the found level. OnClickBuild may first open a
 * name box whose confirm, OnClickChangePseudo, saves the name and calls OnClickBuild again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StateMainMenu : StateProcess
{
	/// <summary>
	/// When true, Update shows the raw login status, plus the error code on failure, instead of the
	/// localized messages.
	/// </summary>
	bool debug = false;
	public Image			image_Play;

	public Text				text_LoggedAs;
	public Text				text_ChooseYourName;
	public Text 			text_invite;
	public Text 			text_MessageBox;

	public GameObject		gameObject_MessageBoxName;
	public GameObject		gameObject_MessageInvite;

	public GameObject		playButton;
	public GameObject		buildButton;
	public GameObject 		banderolle;

	public InputField		inputField_Login;

	string					schemeInviteLevelID;
	string					schemeInviteName;
	/// <summary>
	/// Limits the hex-ID retry in GetLevelSearchResult to one per menu instance; nothing sets it
	/// back to false.
	/// </summary>
	bool					schemeSecondCall = false;

	public Image			flowBuildImage0;
	public Image			flowBuildImage1;
	public Text				flowBuildText;
	public GameObject		flowBuildLock;
	public Text				flowBuildLockText;
	public GameObject		flowBuildNew;

	/// <summary>
	/// Set from a successful search result and read by PlayInvite; stays null when no level was
	/// found.
	/// </summary>
	PW_Level				levelInvitation;
	
	//--------------------------------------------------------------------------------------
	public override void Init()
	{
		image_Play.color = new UnityEngine.Color(1f, 1f, 1f);

		gameObject_MessageBoxName.SetActive(false);
		gameObject_MessageInvite.SetActive(false);

		text_ChooseYourName.text = Local.Get("Choose your name");
		
		playButton.transform.localScale = Vector3.one;
		// Each button grows from zero over its own random duration between 0.2 and 1.5 seconds.
		// The scale is reset to one first, so a repeated Init, as from OnClickSkipTutorial, still
		// animates up to full size.
		iTween.ScaleFrom(playButton, Vector3.zero, UnityEngine.Random.Range(0.2f, 1.5f));
		
		buildButton.transform.localScale = Vector3.one;
		iTween.ScaleFrom(buildButton, Vector3.zero, UnityEngine.Random.Range(0.2f, 1.5f));

		Text banderolleText = banderolle.GetComponentInChildren<Text>();
		banderolleText.text = Local.Get("Full Version");
		// Hidden here; Update shows it once FULL_VERSION is unlocked, and nothing in this class
		// hides it again.
		banderolle.SetActive(false);

		GameFlowService.instance.ShowStats(-1);

		// Only a waiting status is moved to READY; a login already under way is kept.
		if(AuthenticateInterface.status == AuthenticateInterface.STATUS.WAITING)
			AuthenticateInterface.status = AuthenticateInterface.STATUS.READY;

		RefreshLock();

		System.GC.Collect();
	}

	//--------------------------------------------------------------------------------------
	void RefreshLock()
	{
		flowBuildNew.SetActive(false);

		bool isUnlock = GameFlowService.instance.IsUnlocked(FLOW.CREATE);
		bool isNew = false;

		if(isUnlock)
		{
			// The "new" marker shows while no PlayerPrefs key named after FLOW.CREATE exists;
			// OnClickBuild writes that key, so the marker goes away after the first visit to the
			// build list.
			if(!PlayerPrefs.HasKey(FLOW.CREATE.ToString()))
				isNew = true;
			flowBuildLock.SetActive(false);
		}
		else
		{
			flowBuildLock.SetActive(true);
			float percent = GameFlowService.instance.PercentTo(2, 1, 1, 1);
			// Progress above 1 means the unlock should already hold, so the unlock season is
			// restored. The label is a percent, e.g. 0.45 shows "45%".
			if(percent > 1.0f)
				GameFlowService.instance.RestoreUnlockSeason();
			flowBuildLockText.text = percent.ToString("0%");
		}

		// Locked parts are tinted with PW_Alpha, unlocked ones are white.
		flowBuildImage0.color = isUnlock ? UnityEngine.Color.white : Game.instance.PW_Alpha;
		flowBuildImage1.color = isUnlock ? UnityEngine.Color.white : Game.instance.PW_Alpha;
		flowBuildText.color = isUnlock ? UnityEngine.Color.white : Game.instance.PW_Alpha;

		flowBuildNew.SetActive(isNew);

		GameFlowService.instance.ShowStats(-1);
	}

	//--------------------------------------------------------------------------------------
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			OnClickClose();
		}

		// Escape is checked before this guard, so quitting works even before game data is loaded.
		if(Game.instance == null || Game.instance.gameData == null)
			return;

		if(GameFlowService.instance.IsUnlocked(FLOW.FULL_VERSION))
		{
			banderolle.SetActive(true);
		}

		if(GameFlowService.instance.refreshRequest == true)
		{
			// The flag is cleared before refreshing, so one request causes exactly one
			// RefreshLock.
			GameFlowService.instance.refreshRequest = false;
			RefreshLock();
		}

		if(debug)
		{
			text_LoggedAs.text = AuthenticateInterface.status.ToString();
			if(AuthenticateInterface.status == AuthenticateInterface.STATUS.FAILED)
			{
				text_LoggedAs.text += " " + AuthenticateInterface.error_code;
			}
		}
		else
		{
			switch(AuthenticateInterface.status)
			{
			case AuthenticateInterface.STATUS.LOGIN_REQUEST:
				text_LoggedAs.text = Local.Get("LOGGING...");
				break;
			case AuthenticateInterface.STATUS.LOGIN_IN_PROGRESS:
				text_LoggedAs.text = Local.Get("LOGGING...")+" "+Game.instance.gameData.user.name;
				break;
			case AuthenticateInterface.STATUS.CREATE_IN_PROGRESS:
				text_LoggedAs.text = Local.Get("REGISTER NEW USER...");
				break;
			case AuthenticateInterface.STATUS.AUTHENTICATED:
				{
					// Stored only the first time authentication is seen, recording whether Google
					// Play was used then; later logins do not overwrite it.
					if(!PlayerPrefs.HasKey("GPSAuthent"))
						PlayerPrefs.SetInt("GPSAuthent", AuthenticateInterface.instance.googlePlay ? 1 : 0);
					if(String.IsNullOrEmpty(Game.instance.gameData.user.name))
						text_LoggedAs.text = Local.Get("LOGGED");
					else
						text_LoggedAs.text = Local.Get("LOGGED AS %s", Game.instance.gameData.user.name);
				}
				break;
			case AuthenticateInterface.STATUS.INVALID_ID:
				text_LoggedAs.text = Local.Get("REJECTED");
				break;
			case AuthenticateInterface.STATUS.FAILED:
				text_LoggedAs.text = "FAILED "+AuthenticateInterface.error_code;
				break;
			default:
				text_LoggedAs.text = AuthenticateInterface.status.ToString();
				break;
			}
		}

		// Waits for authentication and clears the request first, so the URL scheme is read at most
		// once per request.
		if(Game.instance.urlSchemeCheck_Request && AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED)
		{
			Game.instance.urlSchemeCheck_Request = false;
			string scheme = NativeInterface.instance.GetUrlScheme();
			if(scheme != string.Empty)
			{
				GoogleAnalytics.LogEvent("Invites", "Received", string.Empty);

				scheme = scheme.Replace("dyg://", string.Empty);
				int offset = scheme.IndexOf('/');
				int offset2 = scheme.IndexOf('?');
				if(offset > 0)
				{
					schemeInviteLevelID = scheme.Substring(0, offset);
					// The name runs from just after the first '/' to a '?' after it, so a query
					// after the name never reaches the invite text.
					if(offset2 > offset)
						schemeInviteName = scheme.Substring(offset+1, offset2-offset-1);
					else
						schemeInviteName = scheme.Substring(offset+1);
				}
				else
				{
					schemeInviteLevelID = scheme;
					schemeInviteName = "a friend";
				}
				text_invite.text = Local.Get("Accept invitation of %s?", schemeInviteName);
				// The popup shows at once while the search runs; GetLevelSearchResult closes it if
				// the result is not a PW_Level.
				Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetLevelSearch(schemeInviteLevelID));
				gameObject_MessageInvite.SetActive(true);
			}
		}
	}

	//--------------------------------------------------------------------------------------
	public void GetLevelSearchResult(PWEvent evt)
	{
		if(evt.success == true)
		{
			// A success with a null parameter changes nothing, leaving the popup open with no
			// level, so PlayInvite then only closes it.
			if(evt.param1 != null)
			{
				levelInvitation = evt.param1 as PW_Level;
				if(levelInvitation != null)
				{
					// The like is marked locally and also sent to the cloud.
					levelInvitation.myLike = true;
					Game.instance.StartCoroutine(GoogleCloudInterface.instance.SetLike(levelInvitation, true));
				}else
				{
					gameObject_MessageInvite.SetActive(false);
				}
			}
		}else
		{
			// FAILED BECAUSE AN OLD HEX VERSION OF LEVELID ?
			if(schemeSecondCall == false)
			{
				schemeSecondCall = true;
				// A second failure after this retry does nothing more and leaves the popup open
				// with no level.
				schemeInviteLevelID = Level.ToHex(schemeInviteLevelID);
				Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetLevelSearch(schemeInviteLevelID));
			}
		}
	}

	//--------------------------------------------------------------------------------------
	public void PlayInvite()
	{
		gameObject_MessageInvite.SetActive(false);
		if(levelInvitation != null)
		{
			Process.SetState(typeof(StateLoadLevel), levelInvitation);
		}
	}

	//--------------------------------------------------------------------------------------
	public override void Exit()
	{
		GameFlowService.instance.ShowStats(-1);
	}

	//--------------------------------------------------------------------------------------
	public void OnClickUser()
	{
		// In debug mode the sound and login retry are skipped and the config state opens directly.
		if(Game.IsDebugMode == false)
		{
			// During the first two seconds after startup, while a URL-scheme check is still
			// pending, taps are ignored.
			if(Game.instance.urlSchemeCheck_Request == true && Time.time < 2.0f)
				return;

			// USER SETTINGS
			AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
			// After a failed login, the tap requests a new login instead of opening settings.
			if(AuthenticateInterface.status == AuthenticateInterface.STATUS.FAILED)
			{
				// RETRY AUTHENT
				AuthenticateInterface.status = AuthenticateInterface.STATUS.LOGIN_REQUEST;
				AndroidNativeFunctions.ShowToast("Retry Login");
				return;
			}
		}

		Process.SetState(typeof(StateConfig));
	}

	//--------------------------------------------------------------------------------------
	public void OnClickPlay()
	{
		if(Game.instance.urlSchemeCheck_Request == true && Time.time < 2.0f)
			return;
		
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		// More than one unlocked season or the EASY flow opens the play menu; otherwise the
		// campaign list opens.
		if(GameFlowService.instance.GetUnlockedSeason() > 1 || GameFlowService.instance.IsUnlocked(FLOW.EASY))
			Process.SetState(typeof(StatePlayMenu));
		else
			Process.SetState(typeof(StateListLevelsCampaign));
	}

	//--------------------------------------------------------------------------------------
	public void OnClickBuild()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

		if(!GameFlowService.instance.IsUnlocked(FLOW.CREATE))
		{
			Game.Shake(flowBuildLock);
			GameFlowService.instance.OpenUnlockDialog(FLOW.CREATE);
			return;
		}

		if(AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED)
		{
			// Names shorter than 3 characters, including null and empty, open the name box
			// instead. A null name is first turned into an empty string so the input field gets a
			// string.
			if(String.IsNullOrEmpty(Game.instance.gameData.user.name) || Game.instance.gameData.user.name.Length < 3)
			{
				if(Game.instance.gameData.user.name == null)
					Game.instance.gameData.user.name = string.Empty;

				inputField_Login.text = Game.instance.gameData.user.name;
				gameObject_MessageBoxName.SetActive(true);
				Game.Punch(gameObject_MessageBoxName);
				return;
			}
		}

		// NO USER
		if(Game.instance.gameData.user.ID == string.Empty)
			return;
		
		// The value is random from 1 to 199; RefreshLock only checks that the key exists.
		PlayerPrefs.SetInt(FLOW.CREATE.ToString(), UnityEngine.Random.Range(1, 200));
		Process.SetState(typeof(StateListLevelsLocal), LIST_LEVEL_TYPE.LOCAL);
	}

	//--------------------------------------------------------------------------------------
	public void OnClickChangePseudo()
	{
		// accept changing name
		if(inputField_Login.text.Length > 2)
		{
			// Only input of 3 or more characters is accepted; shorter input leaves the box open,
			// and an unchanged name just closes it.
			if(Game.instance.gameData.user.name != inputField_Login.text)
			{
				Game.instance.gameData.user.name = inputField_Login.text;
				// A 20-character entry keeps only its first 16 characters.
				if(Game.instance.gameData.user.name.Length > 16)
					Game.instance.gameData.user.name = Game.instance.gameData.user.name.Substring(0, 16);
				text_LoggedAs.text = "WELCOME "+(Game.instance.gameData.user.name);

				Game.instance.StartCoroutine(GoogleCloudInterface.instance.SaveUser());
				Game.instance.gameData.Save();

				// The name now has at least 3 characters, so OnClickBuild goes on to the local
				// list when a user ID exists.
				OnClickBuild();
			}
			gameObject_MessageBoxName.SetActive(false);
		}
	}

	//--------------------------------------------------------------------------------------
	public void OnClickSkipTutorial()
	{
		GameFlowService.instance.Unlock(FLOW.CREATE, -1);
		// Init runs again so the lock display, popups and button animations are all refreshed
		// after the unlock.
		Init();
	}

	//--------------------------------------------------------------------------------------
	public void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		// Escape in Update also ends up here.
		Application.Quit();
	}
	
	//--------------------------------------------------------------------------------------
	public void OnClickCredits()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Process.SetState(typeof(StateCredits));
	}

	//--------------------------------------------------------------------------------------
	public void OnClickScore()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Process.SetState(typeof(StateGameFlow));
	}
}
