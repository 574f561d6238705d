/*
 * Keeps the player's campaign progress, diamond balance and unlocked features in a GameFlow
 * object, persists it to PlayerPrefs as JSON and drives the unlock, purchase and notification UI
 * around it. Awake loads the save and the daily win allowance before Start fills the stats row.
 * Purchases go OpenUnlockDialog, which stores the pending flow, then BuyDialog_OK, Buy, and
 * ConsumeDiamonds or Unlock. Changes only raise the saveRequest or localSaveRequest flags, and
 * Update writes the save once per frame. FixedUpdate animates a queue of unlock notifications one
 * at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using SimpleJSON;

/**
 * GameFlowService: manage cross game mechanics
 * like publication, scenario progression
 * it has a save and can be se as a json
 */

public class GameFlowService : MonoBehaviour 
{
	/// <summary>
	/// Diamond prices per purchasable flow, returned by GetPrice and shown in the unlock dialog.
	/// </summary>
	const int DRAW_PRICE	= 21;
	const int COLOR_PRICE	= 10;
	const int VIBRATE_PRICE	= 4;
	const int PUBLISH_PRICE	= 4;
	const int TRANSLATE_PRICE = 12;
	const int ROTATE_PRICE = 12;
	const int BACKSCREEN_PRICE = 7;
	const int CREATE_SLOT_PRICE = 3;
	const int NO_ADVERT_PRICE = 150;
	/// <summary>
	/// Once the player owns this many create slots, GetCreateSlotPrice drops from CREATE_SLOT_PRICE
	/// to 1.
	/// </summary>
	const int CREATE_SLOT_UNLIMITED = 10;

	public const int CREATE_SLOT_DEFAULT = 2;
	/// <summary>
	/// Number of wins per calendar day that each pay one diamond through WinByDay.
	/// </summary>
	public const int WIN_BY_DAY = 5;
	public const int RANKS_COUNT = 16;

	const float speed = 2f;
	const float delayOpen = 5f;

	/// <summary>
	/// Phases of the head notification in FixedUpdate: slide up to openSwitch, hold for delayOpen
	/// seconds, slide down below closeSwitch.
	/// </summary>
	enum NOTIF_STATUS
   	{
		OPENING, 
		WAITING, 
		CLOSING
	};

	/// <summary>
	/// One queued unlock banner; time is set when it reaches WAITING and is then compared with
	/// delayOpen.
	/// </summary>
	class WaitingNotif
	{
		public NOTIF_STATUS status;
		public float time;
		public Sprite icon;
	};

	//Singleton
	public static GameFlowService instance;

	/// <summary>
	/// Starts true so the first Update writes the loaded state back to PlayerPrefs once; Update
	/// clears it after saving.
	/// </summary>
	bool localSaveRequest = true;

	//============================================================ PROGRESSION

	/// <summary>
	/// The gameFlow object is the content of the PlayerPrefs.
	/// It is use to save the progression: Rank, achievements, current level...
	/// </summary>
	GameFlow gameFlow = new GameFlow();

	bool debug = false;

	public GameObject unlockAuto_dialog;
	public GameObject unlockAuto_skip;
	public Text unlockAuto_title;
	public Text unlockAuto_desc;

	public GameObject unlock_dialog;
	public Text unlock_title;
	public Image unlock_icon;
	public Text unlock_price;
	public Text unlock_tips;

	public GameObject unlock_dialogSeason;
	public Text unlock_titleSeason;
	public Image unlock_iconSeason;
	public Text unlock_priceSeason;
	public Text unlock_timeSeason;
	public Text unlock_dontWaitSeason;
	public GameObject unlock_imageDontWaitSeason;
	public GameObject unlock_buttonOKSeason;
	public GameObject unlock_clockImageSeason;

	public GameObject dialog_WellDone;
	public Text text_WellDone1;
	public Text text_WellDone2;
	public Text text_WellDoneTitle;

	/// <summary>
	/// Time at which the next-season dialog enables its OK button; set in OpenUnlockDialog, read in
	/// Update.
	/// </summary>
	DateTime alarmDateTime;

	DateTime dateTime_unlockSeasonRequest;

	/// <summary>
	/// Flow chosen by the last OpenUnlockDialog call; BuyDialog_OK buys this one, so the dialog
	/// must be opened first.
	/// </summary>
	FLOW unlockFlow;

	/// <summary>
	/// Wins that still earn a diamond today, loaded by LoadWinByDay and decremented by WinByDay.
	/// </summary>
	int winByDay = WIN_BY_DAY;

	/// <summary>
	/// Days elapsed since DateTime's zero date, used as today's key for the daily win allowance.
	/// </summary>
	int dateWinByDate;

	[HideInInspector]
	public readonly int[] ranksPrices =
	{
		0, // Season 1
		1, // Season 2
		1, // Season 3
		4, // Season 4
		20, // Season 5
		12, // Season 6
		8, // Season 7
		12, // Season 8
		8, // Season 9
		4, // Season 10
		8, // Season 11
		12, // Season 12
		8, // Season 13
		24, // Season 14
		6, // Season 15
		46, // Season 16
	};

	[HideInInspector]
	public readonly PLAYER_TYPE[] ranksPlayerType = 
	{
		PLAYER_TYPE.STICKMAN,
		PLAYER_TYPE.GARCON,
		PLAYER_TYPE.ANIMAL_BEAR,
		PLAYER_TYPE.DROID,
		PLAYER_TYPE.DINO,
		PLAYER_TYPE.ANIMAL_DOG,
		PLAYER_TYPE.ANIMAL_CAT,
		PLAYER_TYPE.CHAT,
		PLAYER_TYPE.ANIMAL_FOX,
		PLAYER_TYPE.SKELETON,
		PLAYER_TYPE.ANIMAL_PANDA,
		PLAYER_TYPE.ANIMAL_PENG,
		PLAYER_TYPE.ANIMAL_RABBIT,
		PLAYER_TYPE.DINO3D,
		PLAYER_TYPE.COUNT,
		PLAYER_TYPE.INVALID
	};

	// Gameobject row icon down : rank of the local player current progression
	public GameObject gameObject_rank;
	public GameObject gameObject_diamonds;
	public Text textDiamonds;
	public Image imageRank;
	public Image imageLevelBar;
	public Text textRankName;
	public Text textRankSeason;

	//Icons for the dialog to unlock
	public Sprite icon_create;
	public Sprite icon_createSlot;
	public Sprite icon_draw;
	public Sprite icon_publish;
	public Sprite icon_color;
	public Sprite icon_colorUni;
	public Sprite icon_vibrate;
	public Sprite icon_translate;
	public Sprite icon_rotate;
	public Sprite icon_advert;
	public Sprite icon_easy;
	public Sprite icon_normal;
	public Sprite icon_hard;
	public Sprite icon_characters;
	public Sprite icon_fullversion;

	public GameObject gameobjectDiamondsPreProd;
	public Text textDiamondsPreProd;

	#region gameFlow getter setter

	/// <summary>
	/// Registers the singleton and loads the save here, before any Start, so other components that
	/// query this instance in Start see the loaded progress. A second instance logs an error but
	/// still replaces the first.
	/// </summary>
	void Awake()
	{
		if (instance != null)
			Debug.LogError("Not a null singleton!");
		
		instance = this;


		// Here is the important load
		Load();

		LoadWinByDay();
	}

	// Use this for initialization
	void Start () 
	{
		// Start fills the stats row and schedules native alarm 1 for 604800 seconds, that is seven
		// days.
		textDiamonds.text = gameFlow.diamonds.ToString();
		RefreshRank();

		NativeInterface.instance.setAlarm(1, "New levels are waiting for you", "Click to play", 604800);
	}

	/// <summary>
	/// Resets the daily win allowance when the stored day is older than today. Example: stored day
	/// 738000, today 738001, so winByDay goes back to WIN_BY_DAY and today's day is stored. On the
	/// same day the saved count is reused, but a stored value above WIN_BY_DAY is clamped to 0, not
	/// to the maximum.
	/// </summary>
	void LoadWinByDay()
	{
		TimeSpan time = DateTime.Now - new DateTime();
		dateWinByDate = time.Days;

		if (PlayerPrefs.HasKey("dateWinByDay"))
		{
			int date = PlayerPrefs.GetInt("dateWinByDay");

			if (date >= dateWinByDate && PlayerPrefs.HasKey("winByDay"))
			{
				winByDay = PlayerPrefs.GetInt("winByDay");

				if (winByDay > WIN_BY_DAY)
				{
					winByDay = 0;
					PlayerPrefs.SetInt("winByDay", winByDay);
				}

				return;
			}
		}

		winByDay = WIN_BY_DAY;
		PlayerPrefs.SetInt("dateWinByDay", dateWinByDate);
		PlayerPrefs.SetInt("winByDay", WIN_BY_DAY);
	}

	/// <summary>
	/// Pays one diamond per win until today's allowance is used up; AddDiamonds(1) only triggers a
	/// local save.
	/// </summary>
	public void WinByDay()
	{
		if (winByDay > 0)
		{
			winByDay--;
			PlayerPrefs.SetInt("winByDay", winByDay);

			AddDiamonds(1);
		}
	}

	public int RemainingWinByDay()
	{
		return winByDay;
	}

	public int GetDiamonds()
	{
		return gameFlow.diamonds;
	}

	/// <summary>
	/// Fraction of the way from a start stage to a target stage, counting 8 episodes per season.
	/// Example: target S2E1 is 8, start S1E1 is 0, current S1E5 is 4, giving 0.5. The target must
	/// differ from the start, or the division is by zero.
	/// </summary>
	public float PercentTo(int _season, int _episode, int start_season = 1, int start_episode = 1)
	{
		int start = (start_season - 1) * 8 + start_episode - 1;
		int _current = (_season - 1) * 8 + _episode - 1;
		int current =  (gameFlow.season - 1) * 8 + gameFlow.episode - 1;

		return (float)(current - start) / (float)(_current - start);
	}

	/// <summary>
	/// Shows the rank and diamond row with a given count, or the saved balance when passed -1. The
	/// diamond icon gets a scale-down pop only when the row was hidden and the count has changed.
	/// </summary>
	public void ShowStats(int diamondsToShow = -1)
	{
		if (diamondsToShow == -1)
			diamondsToShow = gameFlow.diamonds;

		if (!gameObject_rank.activeInHierarchy)
		{
			gameObject_rank.SetActive(true);

			if (textDiamonds.text != diamondsToShow.ToString())
			{
				gameObject_diamonds.transform.localScale = Vector3.one * 2;
				iTween.ScaleTo(gameObject_diamonds, Vector3.one, 1.5f);
			}
		}

		textDiamonds.text = diamondsToShow.ToString();
		RefreshRank();
	}

	/// <summary>
	/// Updates name, character icon and season text only when the current player type has a
	/// matching player in PlayerInterface. The level bar is always rescaled.
	/// </summary>
	void RefreshRank()
	{
		PLAYER_TYPE playerType = GetCurrentPlayerType();
		PlayerControlMario playerRank = PlayerInterface.instance.FindPlayer(playerType);
		if (playerRank != null)
		{
			if(Game.instance.gameData == null
           		|| Game.instance.gameData.user == null
           		|| string.IsNullOrEmpty(Game.instance.gameData.user.name))
			{
				textRankName.text = "---";
			}
			else
			{
				textRankName.text = Game.instance.gameData.user.name;
			}
			
			imageRank.gameObject.SetActive(true);	
			imageRank.sprite = playerRank.icon;

			textRankSeason.text = Local.Get("Season") + " " + gameFlow.season.ToString();  
		}

		// Level bar is now in 8 "ticks"
		imageLevelBar.rectTransform.localScale = new Vector3((gameFlow.episode - 1) / 7.0f, 1, 1);
	}

	/// <summary>
	/// Sends the season 1, episode 1 position to the online save as well; unlocked features stay in
	/// place.
	/// </summary>
	public void ResetCampaign()
	{
		gameFlow.episode = 1;
		gameFlow.season = 1;
		saveRequest = true;
	}

	public int GetUnlockedSeason()
	{
		return gameFlow.season;
	}

	public int GetUnlockedEpisode()
	{
		return gameFlow.episode;
	}

	public string GetUnlockedStage()
	{
		return "S" + gameFlow.season.ToString("00") + "E" + gameFlow.episode.ToString("00");
	}

	/// <summary>
	/// Only moves progress forward, comparing season * 8 + episode. Example: stored S2E3 is 19 and
	/// new S3E1 is 25, so it updates; S2E2 at 18 is ignored. Only a local save is requested.
	/// </summary>
	public void SetProgress(int _season, int _episode)
	{
		if (gameFlow.season * 8 + gameFlow.episode < _season * 8 + _episode)
		{
			gameFlow.season = _season;
				gameFlow.episode = _episode;

			localSaveRequest = true;
			refreshRequest = true;
		}
	}

	public bool refreshRequest = false;

	//Method called when click on the unlock confirm button
	public void BuyDialog_OK()
	{
		if(debug)Debug.Log("BuyDialog_OK " + unlockFlow.ToString());

		if (Buy(unlockFlow))
		{
			if(debug)Debug.Log("BuyDialog_OK " + unlockFlow.ToString() + " => OK");

			if (unlockFlow == FLOW.PUBLISH)
			{
				if (Process.stateProcess.GetType() == typeof(StateBuildPublish))
				{
					//If build is already chosen by the Process state, then open the web page
					StateBuildPublish state = Process.stateProcess as StateBuildPublish;
					if (state != null)
						state.DoPublish();
				}
			}
			
			unlock_dialog.SetActive(false);
			unlock_dialogSeason.SetActive(false);
		}
		else
		{	
			if(debug)Debug.Log("BuyDialog_OK " + unlockFlow.ToString() + " => FAILED");
		}
	}

	/// <summary>
	/// Flows not listed here, PUBLISH included, return 0. PUBLISH is charged by BuyNewPublish
	/// through Buy.
	/// </summary>
	int GetPrice(FLOW flow)
	{
		switch (flow)
		{
			case FLOW.SEASON: return GetUnlockNextSeasonPrice();
			case FLOW.CREATE_SLOT: return GetCreateSlotPrice();
			case FLOW.DRAW: return DRAW_PRICE;
			case FLOW.COLOR: return COLOR_PRICE;
			case FLOW.VIBRATE: return VIBRATE_PRICE;
			case FLOW.TRANSLATE: return TRANSLATE_PRICE;
			case FLOW.ROTATE: return ROTATE_PRICE;
			case FLOW.NO_ADVERT: return NO_ADVERT_PRICE;
			case FLOW.BS_CUSTOM: return BACKSCREEN_PRICE;
			case FLOW.BS_UNI: return BACKSCREEN_PRICE;
			case FLOW.BS_ABSTRACT: return BACKSCREEN_PRICE;
			case FLOW.BS_PAPER: return BACKSCREEN_PRICE;
			case FLOW.BS_DECO: return BACKSCREEN_PRICE;
			case FLOW.BS_BOARD: return BACKSCREEN_PRICE;
			case FLOW.BS_ROSE: return BACKSCREEN_PRICE;
		}

		return 0;
	}

	//This is the current clicked purchase
	bool Buy(FLOW flow)
	{
		if(debug)
			Debug.Log("Buy " + flow.ToString());

		switch (flow)
		{
			case FLOW.SEASON: return BuyNextSeason();
			case FLOW.CREATE_SLOT: return BuyNewCreateSlot();
			case FLOW.PUBLISH: return BuyNewPublish();
			default:return Unlock(flow, GetPrice(flow));
		}
	}

	// Called from GUI when a button item is clicked
	public void OpenUnlockDialog(FLOW flow)
	{
		if(debug)Debug.Log("OpenUnlockDialog " + flow.ToString());
		
		unlockFlow = flow;
		
		switch (flow)
		{
			case FLOW.PUBLISH:
				unlock_dialog.SetActive(true);
				Game.Punch(unlock_dialog);
				unlock_price.text = PUBLISH_PRICE.ToString();
				unlock_icon.sprite = icon_publish;
				unlock_title.text = Local.Get("PUBLISH?");
				unlock_tips.text = string.Empty;
				break;
			
			case FLOW.SEASON:
				unlock_dialogSeason.SetActive(true);
                Game.Punch(unlock_dialogSeason);
				unlock_titleSeason.text = Local.Get("UNLOCK NEXT SEASON");
				unlock_priceSeason.text = GetUnlockNextSeasonPrice().ToString();

                // Waiting time in seconds before the next season can be taken: 5 for seasons 1 and
                // 2 or with the full version, otherwise 7200.
                int delta;

                switch (GetUnlockedSeason())
                {
                    case 1: delta = 5; break;
                    case 2: delta = 5; break;
                    default: delta = 60 * 60 * 2; break;
                }

                if (IsUnlocked(FLOW.FULL_VERSION))
                    delta = 5;

                // "dsn" holds the season the timer was started for and "ds" its end time.
                // Reopening the dialog for the same season keeps the earlier end time, so closing
                // and reopening does not restart the wait. An unreadable stored time starts a new
                // one.
                if (PlayerPrefs.GetInt("dsn", -1) == GetUnlockedSeason())
                {
                    string saveString = PlayerPrefs.GetString("ds", "0");
                    if (!DateTime.TryParseExact(saveString, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out alarmDateTime))
                    {
                        alarmDateTime = DateTime.Now.AddSeconds(delta);
                        PlayerPrefs.SetString("ds", alarmDateTime.ToString("yyyyMMddHHmmss"));
                    }
                }
                else
                {
                    alarmDateTime = DateTime.Now.AddSeconds(delta);
                    PlayerPrefs.SetInt("dsn", GetUnlockedSeason());
                    PlayerPrefs.SetString("ds", alarmDateTime.ToString("yyyyMMddHHmmss"));

                    // Only the two-hour wait schedules native alarm 0; BuyNextSeason removes it.
                    if (delta > 120)
                        NativeInterface.instance.setAlarm(0, Local.Get("Season %s unlocked", (1 + GetUnlockedSeason()).ToString()), Local.Get("Click to play"), delta);
                }

				
				
				unlock_dontWaitSeason.text =  Local.Get("DON'T WAIT");

				// Refresh notif sprite
				PLAYER_TYPE playerType = GetPlayerType(gameFlow.season + 1);
				PlayerControlMario playerRank = PlayerInterface.instance.FindPlayer(playerType);
				unlock_iconSeason.sprite = playerRank.icon;
				
				break;
			
			case FLOW.CREATE_SLOT:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = GetCreateSlotPrice().ToString();
				unlock_icon.sprite = icon_createSlot;
				unlock_title.text = Local.Get("UNLOCK CREATE SLOT");
				unlock_tips.text = Local.Get("%s AVAILAIBLE SLOTS", GetUnlockedCreateSlot().ToString());
				break;
			
			case FLOW.CREATE:
				unlockAuto_dialog.SetActive(true);
				unlockAuto_skip.SetActive(true);
                Game.Punch(unlockAuto_dialog);
				
				unlock_icon.sprite = icon_create;
				unlockAuto_title.text = Local.Get("UNLOCK AT SEASON %s", "2");
				unlockAuto_desc.text = Local.Get("KEEP GOING IN ADVENTURE MODE!");
				break;
			
			case FLOW.EASY:
				unlockAuto_dialog.SetActive(true);
				unlockAuto_skip.SetActive(false);
                Game.Punch(unlockAuto_dialog);
				
				unlock_icon.sprite = icon_easy;
				unlockAuto_title.text = Local.Get("UNLOCK AT SEASON %s", "3");
				unlockAuto_desc.text = Local.Get("KEEP GOING IN ADVENTURE MODE!");
				break;
			
			case FLOW.NORMAL:
				unlockAuto_dialog.SetActive(true);
				unlockAuto_skip.SetActive(false);
                Game.Punch(unlockAuto_dialog);
				
				unlock_icon.sprite = icon_normal;
				unlockAuto_title.text = Local.Get("UNLOCK AT SEASON %s", "4");
				unlockAuto_desc.text = Local.Get("KEEP GOING IN ADVENTURE MODE!");
				break;
			
			case FLOW.HARD:
				unlockAuto_dialog.SetActive(true);
				unlockAuto_skip.SetActive(false);
                Game.Punch(unlockAuto_dialog);
				
				unlock_icon.sprite = icon_hard;
				unlockAuto_title.text = Local.Get("UNLOCK AT SEASON %s", "5");
				unlockAuto_desc.text = Local.Get("KEEP GOING IN ADVENTURE MODE!");
				break;
			
			case FLOW.DRAW:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = DRAW_PRICE.ToString();
				unlock_icon.sprite = icon_draw;
				unlock_title.text = Local.Get("UNLOCK DRAWING");
				unlock_tips.text = string.Empty;
				break;
			
			case FLOW.COLOR:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = COLOR_PRICE.ToString();
				unlock_icon.sprite = icon_color;
				unlock_title.text = Local.Get("UNLOCK COLOR");
				unlock_tips.text = string.Empty;
				break;
			
			case FLOW.VIBRATE:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = VIBRATE_PRICE.ToString();
				unlock_icon.sprite = icon_vibrate;
				unlock_title.text = Local.Get("UNLOCK VIBRATE");
				unlock_tips.text = string.Empty;
				break;
			
			case FLOW.TRANSLATE:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = TRANSLATE_PRICE.ToString();
				unlock_icon.sprite = icon_translate;
				unlock_title.text = Local.Get("UNLOCK TRANSLATE");
				unlock_tips.text = string.Empty;
				break;
			
			case FLOW.ROTATE:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = ROTATE_PRICE.ToString();
				unlock_icon.sprite = icon_rotate;
				unlock_title.text = Local.Get("UNLOCK ROTATE");
				unlock_tips.text = string.Empty;
				break;

			case FLOW.NO_ADVERT:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = NO_ADVERT_PRICE.ToString();
				unlock_icon.sprite = icon_advert;
				unlock_title.text = Local.Get("REMOVE ADVERT");
				unlock_tips.text = string.Empty;
				break;

			case FLOW.BS_UNI:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = BACKSCREEN_PRICE.ToString();
				unlock_icon.sprite = icon_colorUni;
				unlock_title.text = Local.Get("UNLOCK BACKSCREEN");
				unlock_tips.text = string.Empty;
				break;

			case FLOW.BS_ABSTRACT:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = BACKSCREEN_PRICE.ToString();
				unlock_icon.sprite = Game.instance.backscreenList[7];
				unlock_title.text = Local.Get("UNLOCK BACKSCREEN");
				unlock_tips.text = string.Empty;
				break;

			case FLOW.BS_BOARD:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = BACKSCREEN_PRICE.ToString();
				unlock_icon.sprite = Game.instance.backscreenList[5];
				unlock_title.text = Local.Get("UNLOCK BACKSCREEN");
				unlock_tips.text = string.Empty;
				break;

			case FLOW.BS_CUSTOM:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = BACKSCREEN_PRICE.ToString();
				unlock_icon.sprite = Game.instance.backscreenList[1];
				unlock_title.text = Local.Get("UNLOCK BACKSCREEN");
				unlock_tips.text = string.Empty;
				break;

			case FLOW.BS_DECO:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = BACKSCREEN_PRICE.ToString();
				unlock_icon.sprite = Game.instance.backscreenList[4];
				unlock_title.text = Local.Get("UNLOCK BACKSCREEN");
				unlock_tips.text = string.Empty;
				break;

			case FLOW.BS_PAPER:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = BACKSCREEN_PRICE.ToString();
				unlock_icon.sprite = Game.instance.backscreenList[3];
				unlock_title.text = Local.Get("UNLOCK BACKSCREEN");
				unlock_tips.text = string.Empty;
				break;

			case FLOW.BS_ROSE:
				unlock_dialog.SetActive(true);
                Game.Punch(unlock_dialog);
				unlock_price.text = BACKSCREEN_PRICE.ToString();
				unlock_icon.sprite = Game.instance.backscreenList[6];
				unlock_title.text = Local.Get("UNLOCK BACKSCREEN");
				unlock_tips.text = string.Empty;
				break;
		}
	}

	public void OnClickCloseUnlockDialog()
	{
		if(debug)Debug.Log("OnClickCloseUnlockDialog " + unlockFlow.ToString());

		unlock_dialog.SetActive(false);
		unlock_dialogSeason.SetActive(false);
	}

	public void Onclick_UnlockAuto()
	{
		Process.SetState(typeof(StateListLevelsCampaign));
		unlockAuto_dialog.SetActive(false);
	}

	#endregion

	// return price to create new slot
	public int GetCreateSlotPrice()
	{
		if (gameFlow.createSlot < CREATE_SLOT_UNLIMITED)
			return CREATE_SLOT_PRICE;
		else
			return 1;
	}

	public void HideStats()
	{
		gameObject_rank.SetActive(false);
	}

	// return true if the player has the requested amount
	public bool ConsumeDiamonds(int price)
	{
		if (gameFlow.diamonds >= price)
		{
			gameFlow.diamonds -= price;
			gameFlow.consumedDiamonds += price;
			saveRequest = true;
			refreshRequest = true;
			ShowStats();
			return true;
		}
		else
		{
			IAPInterface.instance.ShowPurchasePage();

			return false;
		}
	}

	/// <summary>
	/// Gains of more than one diamond request an online save; a single diamond, as from WinByDay,
	/// only saves locally.
	/// </summary>
	public void AddDiamonds(int newDiamonds)
	{
		gameFlow.diamonds += newDiamonds;
		if (newDiamonds > 1)
			saveRequest = true;
		else
			localSaveRequest = true;
		ShowStats();
	}

	/// <summary>
	/// A negative price means the normal next-season price; OnClick_UnlockNextSeason passes 0 to
	/// make it free. On success the season advances with episode reset to 1, season-gated features
	/// are granted and the season alarm is cancelled.
	/// </summary>
	private bool BuyNextSeason(int price = -1)
	{
		if(price < 0)
			price = GetPrice(FLOW.SEASON);

		if (ConsumeDiamonds(price))
		{
			saveRequest = true;
		
			gameFlow.season++;
			gameFlow.episode = 1;

			RestoreUnlockSeason();

			//Feedback
			GoogleAnalytics.LogEvent("Unlock", FLOW.SEASON.ToString(), gameFlow.season.ToString());

			NativeInterface.instance.removeAlarm(0);
			RefreshRank();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Grants every feature tied to a season below the current one, for free. Unlock returns early
	/// for features already held, so calling this repeatedly shows no new notifications. Example:
	/// in season 6 it grants CREATE, EASY, NORMAL, HARD and VIBRATE.
	/// </summary>
	public void RestoreUnlockSeason()
	{
		if (gameFlow.season > 1)
		{
			Unlock(FLOW.CREATE, -1);
		}

		if (gameFlow.season > 2)
		{
			Unlock(FLOW.EASY, -1);
		}

		if (gameFlow.season > 3)
		{
			Unlock(FLOW.NORMAL, -1);
		}

		if (gameFlow.season > 4)
		{
			Unlock(FLOW.HARD, -1);
		}
		
		if (gameFlow.season > 5)
		{
			Unlock(FLOW.VIBRATE ,-1);
		}

		if (gameFlow.season > 6)
		{
			Unlock(FLOW.BS_PAPER ,-1);
		}
		
		if (gameFlow.season > 7)
		{
			Unlock(FLOW.BS_UNI ,-1);
		}
		
		if (gameFlow.season > 8)
		{
			Unlock(FLOW.CREATE_SLOT ,-1);
		}
		
		if (gameFlow.season > 10)
		{
			Unlock(FLOW.DRAW ,-1);
		}
		
		if (gameFlow.season > 12)
		{
			Unlock(FLOW.CREATE_SLOT ,-1);
		}
		
		if (gameFlow.season > 13)
		{
			Unlock(FLOW.NO_ADVERT ,-1);
		}

		if (gameFlow.season > 14)
		{
			Unlock(FLOW.CHOOSE_CHARACTER ,-1);
		}
		
		this.RefreshRank();
	}

	/// <summary>
	/// Processes save flags once per frame. The online save also writes PlayerPrefs, so it clears
	/// the local flag too.
	/// </summary>
	void Update ()
	{
		if (saveRequest)
		{
			saveRequest = false;
			localSaveRequest = false;
			Save(true);
		}

		if (localSaveRequest)
		{
			localSaveRequest = false;
			Save(false);
		}

		// While the season dialog is open, it shows a countdown until alarmDateTime and then the
		// OK button instead of the clock.
		if(unlock_dialogSeason.activeInHierarchy)
		{
			//Test alarm
			TimeSpan span = alarmDateTime - DateTime.Now;
			
			if(span.Ticks > 0)
			{
				unlock_buttonOKSeason.SetActive(false);
				unlock_clockImageSeason.SetActive(true);
				
				if(IsUnlocked(FLOW.FULL_VERSION))
				{
					unlock_imageDontWaitSeason.SetActive(false);
				}
				else
				{
					unlock_imageDontWaitSeason.SetActive(true);
				}
				
				// One is added to the seconds so the display never shows 00s while time remains.
				// Example: 1h 2m 3.4s left shows "1h 2m 04s".
				unlock_timeSeason.text = (span.Seconds + 1).ToString("00") + "s";
				if (span.Minutes > 0)
					unlock_timeSeason.text =  span.Minutes + "m " + unlock_timeSeason.text;
				if (span.Hours > 0)
					unlock_timeSeason.text =  span.Hours + "h " + unlock_timeSeason.text;
			}
			else
			{
				// The punch plays only on the frame the button first appears, not on every frame.
				if(!unlock_buttonOKSeason.activeInHierarchy)
				{
					Game.Punch(unlock_buttonOKSeason);
				}
				
				unlock_buttonOKSeason.SetActive(true);
				unlock_clockImageSeason.SetActive(false);
				unlock_imageDontWaitSeason.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Takes the next season at price 0 once the wait is over and closes both unlock dialogs.
	/// </summary>
	public void OnClick_UnlockNextSeason()
	{
		BuyNextSeason(0);
		unlock_dialog.SetActive(false);
		unlock_dialogSeason.SetActive(false);
	}
	
	// Gameobject icon notif
	public Image image_NotifIcon;
	public RectTransform dialog_Notif;

	/// <summary>
	/// anchoredPosition.y values that mark the notification panel as hidden (closeSwitch) and fully
	/// shown (openSwitch).
	/// </summary>
	public float closeSwitch = 0;
	public float openSwitch = 0;

	/// <summary>
	/// Animates only the head of notifList, so banners show one after another. A banner is removed
	/// only after it slides back below closeSwitch. The movement per step is proportional to the
	/// gap between openSwitch and closeSwitch.
	/// </summary>
	void FixedUpdate()
	{
		if (notifList.Count > 0)
		{
			WaitingNotif notif = notifList[0];
			if (notif.icon != null)
			{
				image_NotifIcon.sprite = notif.icon;
				switch(notif.status)
				{
				case NOTIF_STATUS.OPENING:
					dialog_Notif.Translate(0, 2.0f * (openSwitch - closeSwitch) * Time.deltaTime, 0);
					
					Vector2 pos = dialog_Notif.anchoredPosition;
					if (pos.y > openSwitch)
					{
						notif.time = Time.time;
						Game.Punch(dialog_Notif.gameObject);
						notif.status = NOTIF_STATUS.WAITING;
					}
					break;
				
				case NOTIF_STATUS.WAITING:
					if (Time.time > notif.time + delayOpen)
					{
						notif.status = NOTIF_STATUS.CLOSING;
					}
					break;
				
				case NOTIF_STATUS.CLOSING:
					dialog_Notif.Translate(0, 2.0f * (closeSwitch - openSwitch) * Time.deltaTime, 0);
					
					if (dialog_Notif.anchoredPosition.y < closeSwitch)
					{
						notifList.RemoveAt(0);
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// A chosen character is used only once CHOOSE_CHARACTER is unlocked and game data exists.
	/// Otherwise seasons 1 to 14 map to ranksPlayerType and any other season gives STICKMAN.
	/// </summary>
	public PLAYER_TYPE GetCurrentPlayerType()
	{
		PLAYER_TYPE res = PLAYER_TYPE.STICKMAN;

		if (IsUnlocked(FLOW.CHOOSE_CHARACTER)
		    && Game.instance.gameData != null)
		{
			res = Game.instance.gameData.playerType;
		}
		else
		{
			if (gameFlow.season < 15 && gameFlow.season > 0)
			{
				res = ranksPlayerType[gameFlow.season - 1];
			}
		}

		return res;
	}

	/// <summary>
	/// Full version or season 16 and above cost nothing. In seasons 1 to 3 the price is capped at
	/// the current balance. Example: in season 3 the price is 4, so a player holding 2 pays 2, and
	/// a player holding 0 pays 0.
	/// </summary>
	public int GetUnlockNextSeasonPrice()
	{
		if (IsUnlocked(FLOW.FULL_VERSION))
			return 0;

		if (gameFlow.season < RANKS_COUNT)
		{
			if (gameFlow.season <= 3 && GetDiamonds() < ranksPrices[gameFlow.season])
				return GetDiamonds();//Make free if the player doesn't have enough
			else
				return ranksPrices[gameFlow.season];// Normal price
		}
		return 0;
	}

	bool saveRequest;

	/// <summary>
	/// Writes the JSON from ToString under the "save" key every time; an online save additionally
	/// runs the wallet upload as a coroutine on Game.instance.
	/// </summary>
	void Save(bool onlineSave)
	{
		PlayerPrefs.SetString("save", ToString());
		if (onlineSave)
		{
			Game.instance.StartCoroutine(GoogleCloudInterface.instance.SaveUserWallet());
		}
	}

	/// <summary>
	/// Without a "save" key the freshly constructed GameFlow stays in use.
	/// </summary>
	void Load()
	{
		if (PlayerPrefs.HasKey("save"))
		{
			Load(PlayerPrefs.GetString("save"));
		}
		else
		{
			Debug.Log("Nothing to load => first time?");
		}
	}

	/// <summary>
	/// Replaces the progress with the given JSON through GameFlow.Load and returns its result.
	/// </summary>
	public bool Load(string json)
	{
		return gameFlow.Load(json);
	}

	/// <summary>
	/// Serialize this instance.
	/// </summary>
	public override string ToString()
	{
		return gameFlow.ToString();
	}

	/// <summary>
	/// Removes an unlock entry and saves online; a flow that is not unlocked changes nothing.
	/// </summary>
	public void Relock(FLOW flow)
	{
		if (gameFlow.unlocks.ContainsKey(flow.ToString()))
		{
			gameFlow.unlocks.Remove(flow.ToString());
			saveRequest = true;
		}
	}

	//============================================================ IAPs


	// Method called by the purchase button
	public void OnClick_Purchase(string iap)
	{   
		//Reproduce the same code when the purchase is OK in IAPInterface

		if (iap == "video")
		{
			GoogleAnalytics.LogEvent("Click", "IAP", iap);
			UnityAdsInterface.instance.ShowInterstitial("rewardedVideo");
		}
		else
		{
			if(Game.IsDebugMode)
			{
				iapStr = iap;
				gameobjectDiamondsPreProd.SetActive(true);
				switch(iapStr)
				{
				case "full_version":
					textDiamondsPreProd.text = "Full Version";
					break;
				case "diamonds_10":
					textDiamondsPreProd.text = "10";
					iapDiam = 10;
					break;
				case "diamonds_40":
					textDiamondsPreProd.text = "40";
					iapDiam = 40;
					break;
				case "diamonds_100":
					textDiamondsPreProd.text = "100";
					iapDiam = 100;
					break;
				case "diamonds_200":
					textDiamondsPreProd.text = "200";
					iapDiam = 200;
					break;
				}
			}
			else
			{
				IAPInterface.instance.Purchase(iap);
			}
		}
	}

	string iapStr;
	int iapDiam;

	/// <summary>
	/// Confirms the item stored by the debug path of OnClick_Purchase, so OnClick_Purchase must
	/// have run first.
	/// </summary>
	public void PurchaseOK()
	{
		gameobjectDiamondsPreProd.SetActive(false);
		IAPInterface.instance.PurchaseConfirmed(iapStr);
	}

	#region Unlock

	/// <summary>
	/// Returns true without any charge when the full version or the flow itself is already
	/// unlocked. A price of 0 or less grants the flow for free. After a successful charge it logs,
	/// requests an online save, queues a notification for flows with an icon and records the unlock
	/// as true.
	/// </summary>
	public bool Unlock(FLOW flow, int price = -1)
	{
		if (gameFlow.unlocks.ContainsKey(FLOW.FULL_VERSION.ToString()))
		{
			return true;
		}

		if (gameFlow.unlocks.ContainsKey(flow.ToString())
		    && gameFlow.unlocks[flow.ToString()])
		{
			return true;
		}

		if (price > 0 && !ConsumeDiamonds(price))
		{
			return false;
		}

		//Feedback
		GoogleAnalytics.LogEvent("Unlock", flow.ToString(), string.Empty);

		saveRequest = true;

		Sprite icon = null;
		switch(flow)
		{
		case FLOW.CREATE: icon = icon_createSlot; break;
			
		case FLOW.CREATE_SLOT: icon = icon_createSlot; break;
			
		case FLOW.DRAW: icon = icon_draw; break;
			
		case FLOW.NO_ADVERT: icon = icon_advert; break;
			
		case FLOW.EASY: icon = icon_easy; break;
			
		case FLOW.NORMAL: icon = icon_normal; break;
			
		case FLOW.HARD: icon = icon_hard; break;
			
		case FLOW.CHOOSE_CHARACTER: icon = icon_characters; break;
			
		case FLOW.FULL_VERSION: icon = icon_fullversion; break;
			
		case FLOW.ROTATE: icon = icon_rotate; break;
			
		case FLOW.TRANSLATE: icon = icon_translate; break;
			
		case FLOW.VIBRATE: icon = icon_vibrate; break;
		}
		if (icon != null)
			AddNotif(icon);

		// The season well-done dialog opens only while the campaign level list state is present.
		if (flow == FLOW.SEASON && 
		    (Process.GetProcess<StateListLevelsCampaign>() != null))
		{
			dialog_WellDone.SetActive(true);
			text_WellDone1.text = Local.Get("YOU CAN NOW CREATE YOUR OWN WORLD.");
			text_WellDone2.text = Local.Get("TAKE A SHEET OF PAPER AND 4 COLOR MARKERS");
			text_WellDoneTitle.text = Local.Get("CONGRATULATION");
		}
		
		gameFlow.unlocks[flow.ToString()] = true;
		return true;
	}

	public bool IsUnlocked(FLOW flow)
	{
		return gameFlow.IsUnlocked(flow.ToString());
	}

	/// <summary>
	/// The full version reports 128 slots whatever gameFlow.createSlot holds.
	/// </summary>
	public int GetUnlockedCreateSlot()
	{
		if (gameFlow.IsUnlocked(FLOW.FULL_VERSION.ToString()))
			return 128;

		return gameFlow.createSlot;
	}

	/// <summary>
	/// Publishing is charged each time, with no unlock recorded.
	/// </summary>
	bool BuyNewPublish()
	{
		if(debug)Debug.Log("BuyNewPublish()");
		return ConsumeDiamonds(PUBLISH_PRICE);
	}

	/// <summary>
	/// Each purchase adds one slot at the price GetCreateSlotPrice gives for the current count.
	/// </summary>
	private bool BuyNewCreateSlot()
	{
		if (ConsumeDiamonds(GetCreateSlotPrice()))
		{
			saveRequest = true;

			gameFlow.createSlot++;

			//Feedback
			GoogleAnalytics.LogEvent("Unlock", FLOW.CREATE_SLOT.ToString(), gameFlow.createSlot.ToString());

			return true;
		}

		return false;
	}

	#endregion

	/// <summary>
	/// Seasons 15 and above give STICKMAN; season must be at least 1, since it indexes
	/// ranksPlayerType at season - 1.
	/// </summary>
	public PLAYER_TYPE GetPlayerType (int season)
	{
		if (season >= 15)
			return PLAYER_TYPE.STICKMAN;

		return ranksPlayerType[season - 1];
	}

	public void LocalSaveRequest()
	{
		localSaveRequest = true;
	}

	/// <summary>
	/// FIFO queue of unlock banners, consumed from index 0 by FixedUpdate.
	/// </summary>
	List<WaitingNotif> notifList = new List<WaitingNotif>();

	/// <summary>
	/// Null icons are ignored, so every queued banner has an icon and can advance in FixedUpdate.
	/// </summary>
	public void AddNotif(Sprite icon)
	{
		if (icon != null)
		{
			WaitingNotif notif = new WaitingNotif();
			notif.status = NOTIF_STATUS.OPENING;
			notif.icon = icon;
			notif.time = Time.time;
			notifList.Add(notif);
		}
	}

	/// <summary>
	/// Maps a page backscreen type to its unlock flow; types not listed give FLOW.INVALID.
	/// </summary>
	public static FLOW GetFlow(PW_Page.BACKSCREEN_TYPE backscreenType)
	{
		switch (backscreenType)
		{
			case PW_Page.BACKSCREEN_TYPE._CUSTOM: return FLOW.BS_CUSTOM;
			case PW_Page.BACKSCREEN_TYPE._UNI: return FLOW.BS_UNI;
			case PW_Page.BACKSCREEN_TYPE.PAPER: return FLOW.BS_PAPER;
			case PW_Page.BACKSCREEN_TYPE.DECO: return FLOW.BS_DECO;
			case PW_Page.BACKSCREEN_TYPE.BOARD: return FLOW.BS_BOARD;
			case PW_Page.BACKSCREEN_TYPE.ROSE: return FLOW.BS_ROSE;
			case PW_Page.BACKSCREEN_TYPE.ABSTRACT: return FLOW.BS_ABSTRACT;
		}

		return FLOW.INVALID;
	}

	/// <summary>
	/// A tap only shortens the WAITING phase; banners still sliding in or out are not affected.
	/// </summary>
	public void OnClick_NotifOK()
	{
		if (notifList.Count > 0)
		{
			WaitingNotif notif = notifList[0];
			if (notif.icon != null)
			{
				switch (notif.status)
				{
				case NOTIF_STATUS.OPENING:
					break;
				
				case NOTIF_STATUS.WAITING:
					notif.status = NOTIF_STATUS.CLOSING;
					break;
				
				case NOTIF_STATUS.CLOSING:
					break;
				}
			}
		}
	}
	
	public void OnClick_WellDoneLater()
	{
		dialog_WellDone.SetActive(false);
	}

	/// <summary>
	/// Closes the well-done dialog and returns to the main menu state.
	/// </summary>
	public void OnClick_WellDoneTry()
	{
		dialog_WellDone.SetActive(false);
		Process.SetState(typeof(StateMainMenu));
	}
}
