/*
 * Lets a player test levels that have not been rated yet and then vote on their difficulty or
 * reject them. Init either takes a level passed in extra or starts a fetch of a random unrated
 * level. Fetch and vote results come back through Process's event queue to the handler methods
 * named after each request. A vote adds the level id to listTestedLevels and uploads it; its
 * result handler then calls OnClickNext, which frees the level and fetches the next one. The
 * loading flag drives the spinner and hides the Next button while a request runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class StateUnratedLevel : StateProcess
{
	/// <summary>
	/// The level under test. It is null after a failed fetch or after OnClickNext, and Refresh
	/// closes the screen if it is null.
	/// </summary>
	private PW_Level level = null;

	public GameObject gameObject_Thumbnail;
	public GameObject gameObject_dialogSelectDifficulty;
	public GameObject gameObject_dialogRejectValidation;
	public GameObject gameObject_dialogSelectRejectReason;
	public GameObject gameObject_dialogFirst;
	public GameObject gameObject_dialogNoLevelToTest;
	public GameObject gameObject_ButtonNext;
	public GameObject gameObject_Loading;

	public RawImage rawImage_levelThumb;
	public Text text_Title;
	public Text text_Author;
	public Text text_Easy;
	public Text text_Medium;
	public Text text_Hard;
	public Text text_Unplayable;
	public Text text_Loading;
	public Text text_FirstDialog;
	public Text text_rejectionExp;
	public Text text_rejectionQuestion;
	public Text text_Remaining;
	public Button[] reasonList;

	/// <summary>
	/// -1 means the remaining count is unknown.
	/// </summary>
	private int nbUntested = -1;
	/// <summary>
	/// True while a fetch or vote is running. FixedUpdate reads it to spin the loader and hide
	/// Next.
	/// </summary>
	private bool loading = true;

	/// <summary>
	/// Static, so it outlives state switches and the intro dialog appears only on the first Init.
	/// </summary>
	private static bool firstDialogToSeen = true;

	/// <summary>
	/// Holds the ids of levels voted on or refused. It is static, so it persists across visits to
	/// this screen.
	/// </summary>
	public static Queue<string> listTestedLevels = new Queue<string>();

	public override void Init()
	{
		text_Easy.text = Local.Get("EASY");
		text_Medium.text = Local.Get("MEDIUM");
		text_Hard.text = Local.Get("HARD");
		text_Unplayable.text = Local.Get("UNPLAYABLE");
		text_FirstDialog.text = Local.Get("FIRST_DIALOG");
		text_Remaining.text = System.String.Empty;
		text_rejectionExp.text = Local.Get("REJECTION_EXP");
		text_rejectionQuestion.text = Local.Get("REJECTION_QUESTION");

		gameObject_Thumbnail.SetActive (false);
		gameObject_dialogSelectDifficulty.SetActive(false);
		gameObject_dialogRejectValidation.SetActive(false);
		gameObject_dialogSelectRejectReason.SetActive(false);
		gameObject_dialogNoLevelToTest.SetActive(false);


		if(firstDialogToSeen)
		{
			gameObject_dialogFirst.SetActive(true);
			Game.Punch(gameObject_dialogFirst);
			firstDialogToSeen = false;
		}

		// A level arrives in extra when the player returns from testing it. extra2 must then be a
		// bool, or null; true opens the difficulty dialog at once.
		if(extra != null)
		{
			level = extra as PW_Level;
			Refresh();

			if(extra2 != null && (bool)extra2)
			{
				loading =false;
				gameObject_dialogSelectDifficulty.SetActive(true);
				Game.Punch(gameObject_dialogSelectDifficulty);
			}
		}
		else
		{
			loading = true;
			// The coroutine runs on Game.instance, so it keeps going after this state's object is
			// deactivated.
			Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetRandomLevelUnrated());
		}
	}


	/// <summary>
	/// On success param1 must be an int; for example 12 shows "12 levels remaining". On failure the
	/// text is cleared and the count returns to -1.
	/// </summary>
	public void CountUnratedLevelResult(PWEvent evt)
	{
		if(evt.success)
		{
			nbUntested = (int)evt.param1;
			text_Remaining.text = nbUntested.ToString()+" levels remaining";
		}
		else
		{
			text_Remaining.text = System.String.Empty;
			nbUntested = -1;
		}
		loading = false;
	}

	/// <summary>
	/// A fetched level is marked UNRATED with runs reset to 0 before it is shown. A failure swaps
	/// the intro dialog for the no-level dialog.
	/// </summary>
	public void GetRandomLevelUnratedResult(PWEvent evt)
	{
		if(evt.success)
		{
			level = evt.param1 as PW_Level;
			level.type = LIST_LEVEL_TYPE.UNRATED;
			level.runs = 0;
			Refresh();
		}
		else
		{
			gameObject_dialogNoLevelToTest.SetActive(true);
			gameObject_dialogFirst.SetActive(false);
			level = null;
		}
		loading = false;
	}

	public void DialogNoLevelOK()
	{
		OnClickClose();
	}

	/// <summary>
	/// Loads the level data if needed. It then takes the thumbnail from the first page's
	/// background, else from the cached thumb, else it asks the level to load one into the image.
	/// </summary>
	public void Refresh()
	{
		if(level == null)
		{
			Debug.LogError("StateDetailLevel.Init: Null level extra");
			OnClickClose();
			return;
		}

		gameObject_Thumbnail.SetActive (true);

		if (!level.IsLoaded())
		{
			level.LoadData();	
		}

		PW_Page page= level.GetFirstPage();
		if(page != null && page.pageData != null && page.pageData.textureBackground != null)
		{
			rawImage_levelThumb.texture = page.pageData.textureBackground;
		}
		else if(level.thumb != null)
		{
			rawImage_levelThumb.texture = level.thumb;
		}
		else
		{
			level.LoadThumb(rawImage_levelThumb);
		}
		text_Title.text = level.name;
		text_Author.text = level.author.name;
		// A year of 0 or less means no age is shown. A year ten below the current one shows "(10
		// yo)", with the word localised.
		if(level.author.year > 0)
		{
			int age =  System.DateTime.Now.Year - level.author.year;
			text_Author.text += " ("+age+" "+Local.Get("yo")+")";
		}		
		
	}

	public void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			OnClickClose();
		}
	} 

	/// <summary>
	/// The loader turns 18/2.5 = 7.2 degrees per fixed step. Progress is shown as a percentage, so
	/// 0.42 shows "42%".
	/// </summary>
	public void FixedUpdate()
	{
		if(loading)
		{
			gameObject_Loading.transform.Rotate(Vector3.forward, 18/2.5f);
		}
		if(level != null)
		{
			text_Loading.text = level.progress.ToString("0%");
		}
		else
		{
			text_Loading.text = System.String.Empty;
		}
		gameObject_ButtonNext.SetActive(!loading);
	} 

	public override void Exit()
	{
	}

	/// <summary>
	/// Fills the author and date children found by name and skips any that are missing. The date is
	/// taken from the current level, not from levelStat.
	/// </summary>
	void FillCellule(GameObject cellule, LevelStat levelStat)
	{
		//Fill crew
		Transform t;


		t =cellule.transform.FindChild ("CrewPanel_Author");
		if (t != null) 
		{
			Text ui =t.GetComponent<Text>();
			ui.text = levelStat.userName;
		}
		
		t = cellule.transform.FindChild ("CrewPanel_Date");
		if (t != null) 
		{
			Text ui =t.GetComponent<Text>();
			ui.text = level.createdAt.ToString("dd/MM/yyyy HH:mm");
		}
	}


	public virtual void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		Process.SetState(typeof(StatePlayCatalog));
	}

	public virtual void OnClickPlay( )
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Process.SetState(typeof(StateLoadLevel), level);
	}

	/// <summary>
	/// Moderators pick a reason first. Everyone else refuses at once through OnClickRefuseYES.
	/// </summary>
	public virtual void OnClickRefuse( )
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		if(Game.instance.gameData.user.IsModerator())
		{
			OnClickRefuseModerator();
		}
		else
		{
			OnClickRefuseYES();
		}
	}

	public virtual void OnClickRefuseModerator( )
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

		gameObject_dialogSelectRejectReason.SetActive(true);
		Game.Punch(gameObject_dialogSelectRejectReason);

		// Button i maps to REJECT_REASON value i through the enum cast. Listeners are cleared
		// first so that reopening the dialog does not stack handlers. reasonStr is declared inside
		// the loop, so each lambda keeps its own value.
		for(int i =0; i<reasonList.Length; i++)
		{
			Button bt = reasonList[i];
			bt.onClick.RemoveAllListeners();
			string reasonStr = ((PW_Level.REJECT_REASON)i).ToString();
			bt.onClick.AddListener(() => {
				OnClickRejectReason(reasonStr);
			});
			Text t = bt.GetComponentInChildren<Text>();
			if(t != null)
			{
				t.text = reasonStr;
			}
		}
	}

	public void OnClickRejectModeratorClose()
	{
		gameObject_dialogSelectRejectReason.SetActive(false);
	}

	public void OnClickRejectReason(string reason)
	{
		// The reason rides with the rejection vote; loading stays true until SetVoteResult calls
		// OnClickNext.
		loading = true;
		// The reason's name replaces the level description before the rejection vote is sent.
		level.description = reason;
		SetVote(Level.DIFFICULTY.REJECTED);
		gameObject_dialogRejectValidation.SetActive(false);
		gameObject_dialogSelectDifficulty.SetActive(false);
		gameObject_dialogSelectRejectReason.SetActive(false);
	}

	/// <summary>
	/// Moves on to the next level whatever the result.
	/// </summary>
	public void OnRejectLevelResult(PWEvent evt)
	{
		OnClickNext();
	}

	public void OnValidateLevel_Result(PWEvent evt)
	{
		OnClickNext();
	}

	/// <summary>
	/// The chosen difficulty is stored on the level before SetVote sends it. The same holds for the
	/// Normal and Hard buttons below.
	/// </summary>
	public void OnClickSetDifficultyEasy( )
	{
		level.difficulty = Level.DIFFICULTY.EASY;
		SetVote(level.difficulty);
	}

	public void OnClickSetDifficultyNormal( )
	{
		level.difficulty = Level.DIFFICULTY.NORMAL;
		SetVote(level.difficulty);
	}

	public void OnClickSetDifficultyHard( )
	{
		level.difficulty = Level.DIFFICULTY.HARD;
		SetVote(level.difficulty);
	}

	public void OnClickSetDifficultyClose()
	{
		gameObject_dialogSelectDifficulty.SetActive(false);
	}

	/// <summary>
	/// Clears the finished level's data, then starts the next fetch; its result arrives in
	/// GetRandomLevelUnratedResult.
	/// </summary>
	public void OnClickNext ()
	{
		gameObject_Thumbnail.SetActive (false);
		gameObject_dialogRejectValidation.SetActive(false);
		gameObject_dialogSelectDifficulty.SetActive(false);
		gameObject_dialogSelectRejectReason.SetActive(false);

		if(level != null)
		{
			level.ClearData();
		}
		level = null;
		loading = true;
		Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetRandomLevelUnrated());
	}


	public void OnClickRefuseYES()
	{
		if(level != null)
		{
			listTestedLevels.Enqueue(level._id);
			SetVote(Level.DIFFICULTY.REJECTED);
		}
		gameObject_dialogRejectValidation.SetActive(false);

	}
	public void OnClickRefuseNO()
	{
		gameObject_dialogRejectValidation.SetActive(false);
	}

	/// <summary>
	/// The first vote on this device finds no "ValidateLevel" key, so it sets the key and unlocks
	/// the achievement. With a null level nothing is sent and loading is left as it was.
	/// </summary>
	void SetVote(Level.DIFFICULTY difficulty)
	{
		if(!PlayerPrefs.HasKey("ValidateLevel"))
		{
			PlayerPrefs.SetInt("ValidateLevel", 0);
			AuthenticateInterface.instance.UnlockAchievment("ACHIEVEMENT_ID_VALIDATE_LEVEL");
		}


		if(level != null)
		{	
			listTestedLevels.Enqueue(level._id);

			GoogleAnalytics.LogEvent("Vote",difficulty.ToString(), System.String.Empty);

			Game.instance.StartCoroutine( GoogleCloudInterface.instance.SetVote(level, difficulty));
			loading = true;
			gameObject_Thumbnail.SetActive (false);
			gameObject_dialogSelectDifficulty.SetActive(false);
			gameObject_dialogRejectValidation.SetActive(false);
		}
	}

	/// <summary>
	/// Success or failure, the screen moves on to a new level.
	/// </summary>
	public void SetVoteResult(PWEvent evt)
	{
		OnClickNext();
	}

	public void OnClickFirstDialogOK()
	{
		gameObject_dialogFirst.SetActive(false);
	}
}
