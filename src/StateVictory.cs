/*
 * Shows the victory screen after a level is finished. Init takes the level from extra and the
 * finishing time in seconds from extra2. It then keeps a lower best time, rates campaign levels
 * against the level's reference time, moves campaign progress forward, and awards a diamond on the
 * first win. Refresh draws the stars or heart, the best time and the buttons; while an ad is on
 * offer, the ad buttons replace navigation. Update starts the delayed diamond animation, redraws
 * on GameFlowService requests and restores the buttons after an ad. The buttons leave through
 * Process.SetState, passing the level or season.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class StateVictory : StateProcess
{
	/// <summary>
	/// Width of a fully filled star image; partly earned stars are narrower.
	/// </summary>
	public const float STAR_SIZE = 38.0f;
	private const float delayAnimationDiamond = 3f;
	private PW_Level level;
	public Text text_yourScore;

	public Text text_yourBestScore;
	public GameObject gameObject_ratingStars;
	public GameObject gameObject_heart;

	public GameObject rectTransform_sourceDiamond;
	public Vector2 vector2_sourceDiamond;
	public GameObject rectTransform_destDiamond;
	private GameObject newDiamond;

	public Text text_askForRating;
	public Text text_remainWinByDay;

	public Image[] imageRate;

	public GameObject buttonNextWorld;
	public GameObject buttonRandomWorld;
	public GameObject buttonRedo;

	public GameObject gameObject_showAdvert;
	public GameObject gameObject_buyNoAdvert;
	public GameObject gameObject_backButton;

	public GameObject go_Bandeau;

	public GameObject gameObject_particle;

	/// <summary>
	/// Blocks a second like request until OnSaveLikeResult arrives.
	/// </summary>
	private bool waitingLike = false;
	public bool waitingAdvert = false;
	
	/// <summary>
	/// Time at which the diamond flight should begin; -1 means none is pending.
	/// </summary>
	private float animateDiamondRequest = -1f;

	public override void Init()
	{
		level = (PW_Level)this.extra;
		if(level == null)
		{
			Debug.LogError("Level: Null level");
			Process.SetState(typeof(StateMainMenu));
			return;
		}
		// A null extra2 makes Init return after the level check, so the rest of the screen setup
		// is skipped.
		object score_object = extra2;
		if(score_object == null)
		{
			return;
		}
		float score = (float)score_object;
		// Times under 0.2 seconds close the screen without saving anything.
		if(score < 0.2f)
		{
			OnClickClose();
			return;
		}

		// A lower time is better. Best 12.5 and new 11.0 saves 11.0, and a negative best (none
		// yet) takes any time. The list is saved only if it is already loaded.
		if(score < level.myBestScore || level.myBestScore < 0)
		{
			level.myBestScore = score;
			level.SaveAll();
			if (Data.instance.FindListLevels(level.type) != null)
				Data.instance.Save(level.type);
		}

		if(level.campaign == "S01E01")
		{
			AuthenticateInterface.instance.UnlockAchievment("ACHIEVEMENT_ID_S01E01");
		}
		if(level.campaign == "S01E07")
		{
			AuthenticateInterface.instance.UnlockAchievment("ACHIEVEMENT_ID_S01E07");
		}		


		if(level.type != LIST_LEVEL_TYPE.CAMPAIGN)
		{
			text_askForRating.text = Local.Get("Do you like this world?");
		}
		else
		{
			text_askForRating.text = Local.Get("Your rating:");
		}
		
		text_yourScore.text = score.ToString("0.00")+"s";

		// With a reference best of 10, under 10 gives 3 stars, under 13.5 (10*1.15+2) gives 2,
		// under 18 (10*1.3+5) gives 1, and anything slower gives 0. No reference best gives 3.
		if( level.status == PW_Level.STATUS.CAMPAIGN)
		{
			text_askForRating.text = Local.Get("Your rating:");
			level.myRating = 0;
			float requestScore;
			if(level.bestScore > 0)
			{
				requestScore = level.bestScore;
				if(score < requestScore)
				{
					level.myRating = 3;
				}
				else if(score < requestScore*1.15f+2f)
				{
					level.myRating = 2;
				}
				else if(score < requestScore*1.3f+5f)
				{
					level.myRating = 1;
				}
			}
			else
			{
				level.myRating = 3;
			}
			if(Game.instance.gameData.user.campaign != null)
				Game.instance.gameData.user.campaign.SetNewScore(level.campaign, level.myRating);

			// Campaign levels show Next only when a following stage exists, and never show Random.
			PW_ListLevels list = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.CAMPAIGN, false);
			string stageNext = list.NextStage(level.campaign);
			if(stageNext == null)
			{
				buttonNextWorld.SetActive(false);
				buttonRandomWorld.SetActive(false);
			}
			else
			{
				buttonNextWorld.SetActive(true);
				buttonRandomWorld.SetActive(false);
			}
		}
		else
		{
			buttonNextWorld.SetActive(false);
			if(level.status == PW_Level.STATUS.PUBLISHED || level.status == PW_Level.STATUS.CAMPAIGN)
				buttonRandomWorld.SetActive(true);
			else
				buttonRandomWorld.SetActive(false);
		}

		waitingLike = false;

		// if level are from campaign, I want to progress in the campaign
		if(level.status == PW_Level.STATUS.CAMPAIGN)
		{
			// Progress moves only when the level is in the unlocked season, its episode is already
			// downloaded, and it is at or past the unlocked episode. With episode 3 unlocked,
			// finishing 3 unlocks 4, while finishing 2 changes nothing.
			int unlockSeason = GameFlowService.instance.GetUnlockedSeason();
			if(Campaign.GetSeason(level.campaign) == unlockSeason)
			{
				int unlockEpisode = GameFlowService.instance.GetUnlockedEpisode();
				int episode = Campaign.GetEpisode(level.campaign);

				PW_ListLevels list = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.CAMPAIGN, false);
				int maxDownloadedEpisode = list.FindLatestEpisode(unlockSeason);
				if(episode <= maxDownloadedEpisode)
				{
					if(episode >= unlockEpisode)
					{
						GameFlowService.instance.SetProgress(unlockSeason, episode+1);
					}
				}
			}
		}


		// The scale is reset first, so ScaleFrom grows the banner from (0,1,0), zero width, to
		// full size over one second.
		go_Bandeau.transform.localScale = Vector3.one;
		iTween.ScaleFrom(go_Bandeau, Vector3.up, 1f);

		level.ClearMeshes();

		GameFlowService.instance.ShowStats(-1);


		Refresh();
		// The diamond comes only on the level's first win. Campaign wins always earn it; other
		// wins earn it only while daily wins remain.
		if(!ScoreInterface.instance.IsWin(level))
		{
			ScoreInterface.instance.AddWin(level);
			if(level.status == PW_Level.STATUS.CAMPAIGN)
			{
				rectTransform_sourceDiamond.SetActive(true);
				animateDiamondRequest = Time.time+0.25f;
				text_remainWinByDay.gameObject.SetActive(false);
			}
			else if(GameFlowService.instance.RemainingWinByDay() > 0)
			{
				rectTransform_sourceDiamond.SetActive(true);
				animateDiamondRequest = Time.time+0.25f;
				text_remainWinByDay.gameObject.SetActive(true);
				// Shows the count left after this win, over the daily cap.
				text_remainWinByDay.text = "("+(GameFlowService.instance.RemainingWinByDay()-1).ToString()+"/"+GameFlowService.WIN_BY_DAY+")";
			}
			else
			{
				rectTransform_sourceDiamond.SetActive(false);
				text_remainWinByDay.gameObject.SetActive(false);
			}
		}
		else
		{
			rectTransform_sourceDiamond.SetActive(false);
			text_remainWinByDay.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Star i is filled by rating minus i, clamped between 0 and 1. A rating of 1.5 gives a full
	/// star, a half star and an empty one; a rating of 2 gives two full stars and an empty one.
	/// </summary>
	public void Refresh()
	{
		if( level.status == PW_Level.STATUS.CAMPAIGN)
		{
			gameObject_ratingStars.SetActive(true);
			gameObject_heart.SetActive(false);
			float rating = level.myRating;
			for(int i=0; i<3; i++)
			{
				imageRate[i].rectTransform.sizeDelta = new Vector2(Mathf.Clamp01(rating)*STAR_SIZE, STAR_SIZE);
				--rating;
			}
		}
		else if( level.status == PW_Level.STATUS.PUBLISHED)
		{
			gameObject_ratingStars.SetActive(false);
			text_askForRating.text = Local.Get("Do you like this world?");

			gameObject_heart.SetActive(true);

			if(level.myLike)
			{
				gameObject_heart.GetComponentInChildren<Text>().color = Game.instance.PW_Red;

				gameObject_heart.GetComponentInChildren<Text>().text = level.likes.ToString();
				gameObject_heart.GetComponentInChildren<Image>().color = Game.instance.PW_Red;
			}
			else
			{
				gameObject_heart.GetComponentInChildren<Text>().text = level.likes.ToString();

				gameObject_heart.GetComponentInChildren<Text>().color = Color.grey;
				gameObject_heart.GetComponentInChildren<Image>().color = Color.grey;
			}
		}
		else
		{	
			text_askForRating.text = Local.Get("World isn't published yet");
			gameObject_ratingStars.SetActive(false);
			gameObject_heart.SetActive(false);
		}

		if(level.myBestScore > 0)
		{
			text_yourBestScore.text = level.myBestScore.ToString("0.00")+"s";
		}
		else
		{
			text_yourBestScore.text = "--";
		}

		// When ads are not unlocked away and a video is ready, every level except season-1
		// campaign ones offers the ad and hides all navigation, including Back. Update restores it
		// once the ad ends.
		if(!GameFlowService.instance.IsUnlocked(FLOW.NO_ADVERT) &&  UnityAdsInterface.instance.IsInterstitialReady("video"))
		{
			if( level.status != PW_Level.STATUS.CAMPAIGN || Campaign.GetSeason(level.campaign) > 1)
			{
				gameObject_showAdvert.SetActive(true);
				gameObject_buyNoAdvert.SetActive(true);
				gameObject_backButton.SetActive(false);
				buttonRandomWorld.SetActive(false);
				buttonNextWorld.SetActive(false);
				buttonRedo.SetActive(false);
				return;
			}
		}

		gameObject_showAdvert.SetActive(false);
		gameObject_buyNoAdvert.SetActive(false);
		gameObject_backButton.SetActive(true);
		buttonRedo.SetActive(true);

		// The Next/Random choice is repeated here because the ad branch may have hidden these
		// buttons.
		if( level.status == PW_Level.STATUS.CAMPAIGN)
		{
			PW_ListLevels list = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.CAMPAIGN, false);
			string stageNext = list.NextStage(level.campaign);
			if(stageNext == null)
			{
				buttonNextWorld.SetActive(false);
				buttonRandomWorld.SetActive(false);
			}
			else
			{
				buttonNextWorld.SetActive(true);
				buttonRandomWorld.SetActive(false);
			}
		}
		else
		{
			buttonNextWorld.SetActive(false);
			buttonRandomWorld.SetActive(true);
		}
	
	}

	public override void Exit()
	{
		if(level != null)
			level.ClearData();
	} 

	/// <summary>
	/// Routes back by status: campaign goes to its season list, and local untested levels go to the
	/// local list. Other untested and published levels go to the cloud list of their type, and
	/// rejected ones go to the untested cloud list.
	/// </summary>
	public void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

		if(this.level == null)
		{
			Process.SetState(typeof(StateMainMenu));
			return;
		}
		level.ClearData();

		switch(level.status)
		{
			case PW_Level.STATUS.CAMPAIGN:
				Process.SetState(typeof(StateListLevelsCampaign), Campaign.GetSeason(level.campaign));
				break;
				
			case PW_Level.STATUS.UNTESTED:
				if(level.type == LIST_LEVEL_TYPE.LOCAL)
				{
					Process.SetState(typeof(StateListLevelsLocal));
				}
				else
				{
					Process.SetState(typeof(StateListLevelsCloud), level.type);
				}
				break;
			case PW_Level.STATUS.PUBLISHED:
				Process.SetState(typeof(StateListLevelsCloud), level.type);
				break;
			case PW_Level.STATUS.REJECTED:
				Process.SetState(typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.UNTESTED);
				break;
			case PW_Level.STATUS.LOCAL:
				Process.SetState(typeof(StateListLevelsLocal));
				break;
			default:
				Debug.Log("No way be be here");
				Process.SetState(typeof(StateMainMenu));
				break;
		}
	}

	public void OnClickRedo()
	{
		if(level != null)
			level.ClearData();

		Process.SetState(typeof(StateLoadLevel), level);
	}
	
	/// <summary>
	/// The level's campaign string is still read after ClearData. A following stage in a season
	/// beyond the unlocked one opens that season's list. A cached next level loads directly;
	/// otherwise the season list opens.
	/// </summary>
	public void OnClickNext()
	{
		if(level != null)
			level.ClearData();

		PW_ListLevels list = Data.instance.FindListLevels(LIST_LEVEL_TYPE.CAMPAIGN);
		string nextLevel = list.NextStage(level.campaign);

		if (nextLevel == null)
		{
			Process.SetState(typeof(StateListLevelsCampaign), Campaign.GetSeason(level.campaign));
		}
		else
		{
			int latestSeason = Campaign.GetSeason(nextLevel);
			if(latestSeason > GameFlowService.instance.GetUnlockedSeason())
			{
				Process.SetState(typeof(StateListLevelsCampaign), Campaign.GetSeason(nextLevel));
				return;
			}
			PW_Level newLevel = list.FindLevelByStage(nextLevel, null);
			if(newLevel != null)
			{
				if(newLevel.IsInCache())
				{
					Process.SetState(typeof(StateLoadLevel), newLevel);
				}
				else
				{
					Process.SetState(typeof(StateListLevelsCampaign), Campaign.GetSeason(newLevel.campaign));
				}
			}
			else
			{

				Process.SetState(typeof(StateListLevelsCampaign), Campaign.GetSeason(level.campaign));
			}
		}
	}
	

	/// <summary>
	/// Asks for a random level of the same list type; GetRandomLevelResult loads it. A failure
	/// leaves this screen as it is.
	/// </summary>
	public void OnClickRandom()
	{
		Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetRandomLevel(level.type));
	}

	public void GetRandomLevelResult(PWEvent evt)
	{
		if(evt.success)
		{
			PW_Level newLevel = evt.param1 as PW_Level;
			Process.SetState(typeof(StateLoadLevel), newLevel);
		}
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			OnClickClose();
		}

		// Animate diamond(or hearth for season 2)
		if(animateDiamondRequest > 0f && animateDiamondRequest < Time.time)
		{	
			animateDiamondRequest = -1f;

			AnimateDiamond();
		}
		if(GameFlowService.instance.refreshRequest)
		{
			GameFlowService.instance.refreshRequest = false;
			
			Refresh();
		}

		// While a diamond is pending or flying, the stats show one less than GetDiamonds. Once the
		// clone is destroyed, newDiamond compares equal to null and ShowStats(-1) resumes.
		if(newDiamond != null ||animateDiamondRequest >0f)
		{
			GameFlowService.instance.ShowStats(GameFlowService.instance.GetDiamonds()-1);
		}
		else
		{
			GameFlowService.instance.ShowStats(-1);
		}

		// An ad that has ended (status back to READY) brings back the navigation buttons that
		// Refresh hid while the ad was on offer.
		if(waitingAdvert && UnityAdsInterface.status == UnityAdsInterface.STATUS.READY)
		{
			Debug.Log("waitingAdvert = false;");
			waitingAdvert = false;
			Refresh();
		}
	}

	/// <summary>
	/// Clones the source diamond one unit toward the camera under the background's parent. It moves
	/// the clone to the destination over 2.5 seconds with a particle child and destroys it after
	/// the same 2.5 seconds.
	/// </summary>
	void AnimateDiamond()
	{
		newDiamond = UnityEngine.Object.Instantiate(rectTransform_sourceDiamond, rectTransform_sourceDiamond.transform.position+Vector3.back, (rectTransform_sourceDiamond.transform.rotation)) as GameObject;
		newDiamond.transform.SetParent(Game.instance.background.transform.parent);
		newDiamond.transform.localScale = Vector3.one;
		iTween.MoveTo(newDiamond, rectTransform_destDiamond.transform.position, 2.5f);


		GameObject go_particle = GameObject.Instantiate(gameObject_particle);
		go_particle.transform.SetParent(newDiamond.transform);
		go_particle.transform.localPosition = Vector3.back;
		go_particle.transform.localRotation = Quaternion.identity;
		go_particle.transform.localScale = Vector3.one;

		UnityEngine.Object.Destroy(newDiamond, 2.5f);
		
	}

	/// <summary>
	/// Only published levels send the toggled like. The heart stays hidden until a successful
	/// result redraws it.
	/// </summary>
	public void OnClickLike()
	{
		if(waitingLike)
			return;
		waitingLike = true;

		if( level.status == PW_Level.STATUS.PUBLISHED)
		{
			gameObject_heart.SetActive(false);
			Game.instance.StartCoroutine( GoogleCloudInterface.instance.SetLike(level, !level.myLike));
		}
	}

	/// <summary>
	/// On success Refresh redraws the heart with the new like state and count.
	/// </summary>
	public void OnSaveLikeResult(PWEvent evt)
	{
		waitingLike = false;
		if(evt.success)
		{
			Refresh();
		}
	}

	public void OnClickShare()
	{
		NativeInterface.instance.Share(level, false);
	}

	/// <summary>
	/// Update watches waitingAdvert and calls Refresh when the ad status returns to READY.
	/// </summary>
	public void OnClickShowAdvert()
	{
		Debug.Log("OnClickShowAdvert");
		Debug.Log("waitingAdvert = true;");
		waitingAdvert = true;
		UnityAdsInterface.instance.ShowInterstitial("video");
	}

	/// <summary>
	/// Update redraws this screen when GameFlowService raises refreshRequest, for example after the
	/// no-ad unlock.
	/// </summary>
	public void OnClickRemoveAdvert()
	{
		GameFlowService.instance.OpenUnlockDialog(FLOW.NO_ADVERT);
	}

	public void OnActionShareCallback(bool success)
	{
		Debug.Log("Done");
	}
}
