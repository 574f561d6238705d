/*
 * Campaign level-selection screen that shows three season panels side by side (previous, shown,
 * next) on a horizontally scrolling strip. Init picks the starting season, refreshes if the
 * campaign list is already loaded and starts a cloud fetch, and GetListLevelsCampaignResult
 * reloads the list and redraws once that fetch reports back. FixedUpdate eases the strip toward a
 * snap page and, once it settles on a side page, shifts the season and recentres the strip.
 * Refresh then rebuilds all three panels from GameFlowService progress and PlayerPrefs best
 * scores. Update also redraws when the unlocked season changes, and season, campaignDest and
 * currentScrollPage are the state these methods share.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class StateListLevelsCampaign : StateProcess
{
    /// <summary>
    /// One-based number of the season drawn in the middle panel, campaignDef[1]; the outer panels
    /// show season-1 and season+1.
    /// </summary>
    int season = 1;
    public GameObject buttonLeft;
    public GameObject buttonRight;
    public Text bandeauRouge;
    public GameObject gameObjectPerfectSeason;
    public RectTransform scrolling;

    /// <summary>
    /// Anchored x of each snap page: index 1 centres the shown season, index 0 (+1600) reveals the
    /// previous season and index 2 (-1600) the next.
    /// </summary>
    readonly float [] pageSnap = new float [] { 1600, 0, -1600 };

    /// <summary>
    /// Target width of the middle filled serpent, which FixedUpdate eases toward; Refresh sets it
    /// to 200 per unlocked episode, 1600 for a finished season or 1 for a later season.
    /// </summary>
    public float campaignDest;
    /// <summary>
    /// Per-panel references, indexed 0 for the previous season, 1 for the shown season and 2 for
    /// the next; levelPanelList holds that season's level panels.
    /// </summary>
    [Serializable]
    public struct CampaignDef
    {
        public Image serpentFull;
        public Image serpentVoid;
        public Text seasonNumber;
        public Image seasonNextIcon;
    
        public Transform[] levelPanelList;
    }
    public CampaignDef[] campaignDef;
    public GameObject go_Bandeau;

    /// <summary>
    /// Campaign list taken from Data in Init and again in RefreshListLevels after a fetch result.
    /// </summary>
    PW_ListLevels campaignListLevels;

    /// <summary>
    /// Last unlocked season seen, so Update can detect a change and redraw.
    /// </summary>
    int previsousUnlockSeason;

    public override void Init()
    {
        // Extra for direct season
        if (extra != null)
        {
            // A season passed in extra opens that season directly; values below 1 are raised to 1.
            season = (int)extra;
            if (season < 1)
                season = 1;
        }
        else
        {
            // Without extra, open on the unlocked season, moving one season ahead once the
            // unlocked episode is past 7; Refresh later clamps this to the latest season in the
            // list.
            season = GameFlowService.instance.GetUnlockedSeason();
            int unlockedEpisode = GameFlowService.instance.GetUnlockedEpisode();
            if (unlockedEpisode > 7)
                season++;

        }

        // The list may already be loaded; if not, drawing waits for the fetch result.
        campaignListLevels = Data.instance.FindListLevels(LIST_LEVEL_TYPE.CAMPAIGN);

        if (campaignListLevels != null)
            Refresh();

        // Scale is reset first so ScaleFrom grows the banner from a flat (0,1,0) scale back to one
        // over a second, even on re-entry.
        go_Bandeau.transform.localScale = Vector3.one;
        iTween.ScaleFrom(go_Bandeau, Vector3.up, 1);

        Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetListLevelsCampaign());

        GameFlowService.instance.ShowStats(-1);

        // Recorded after Refresh so Update does not redraw again at once.
        previsousUnlockSeason = GameFlowService.instance.GetUnlockedSeason();
    }

    void FixedUpdate()
    {
        // Exponential easing: each fixed step closes a tenth of the gap, so from 0 toward 600 the
        // width goes 60, 114, 162.6 and so on.
        campaignDef[1].serpentFull.rectTransform.sizeDelta = new Vector2((campaignDest + 9 * campaignDef[1].serpentFull.rectTransform.sizeDelta.x) / 10, 256);

        // While the pointer is pressed the user is dragging the strip, so snapping is skipped.
        if ( InputInterface.Clic() == true )
            return;
        pas = scrolling.transform.position.x;

        // This is the current page we're at.
        if (scrolling.anchoredPosition.x < (pageSnap[1]*9+pageSnap[2])/10 && season < campaignListLevels.FindLatestSeason())
            currentScrollPage = 2;
        else if (scrolling.anchoredPosition.x > (pageSnap[1]*9+pageSnap[0])/10 && season > 1)
            currentScrollPage = 0;
        else
            currentScrollPage = 1;

        // Page choice uses a 10% threshold: (0*9-1600)/10 = -160, so dragging left past -160
        // targets the next page if a later season exists, and past +160 targets the previous page
        // if season is above 1; then the strip moves a fifth of the remaining distance, for
        // example from -400 toward -1600 it moves by -240 to -640.
        float distance = pageSnap[currentScrollPage] - scrolling.anchoredPosition.x;
        float cons = distance * 0.2f;
        scrolling.anchoredPosition = new Vector3(scrolling.anchoredPosition.x + cons, scrolling.anchoredPosition.y);

        // A step under one unit counts as settled; only then can the season change.
        if ( Mathf.Abs(cons) < 1.0f )
        {
		    if ( season == 0  )
				season = 1;
            if (currentScrollPage == 2)
            {
                // Settled on the next page: advance the season, jump back to the centre page
                // without animation so the middle panel now shows it, and empty the serpent so it
                // fills again from 0.
                season++;
                scrolling.anchoredPosition = new Vector3(pageSnap[1], scrolling.anchoredPosition.y);
                currentScrollPage = 1;
                campaignDef[1].serpentFull.rectTransform.sizeDelta = new Vector2(0, 256);
                campaignDest = 0;
                Refresh();
            }
            
            if (currentScrollPage == 0)
            {
                // Settled on the previous page: step back and recentre.
                season--;
                scrolling.anchoredPosition = new Vector3(pageSnap[1], scrolling.anchoredPosition.y);
                currentScrollPage = 1;
                // campaignDest still holds the value for the season just left; above 1 means that
                // season was reached, so the earlier one is drawn full at once instead of growing.
                if (campaignDest > 1)
                {
                    campaignDef[1].serpentFull.rectTransform.sizeDelta = new Vector2(1600, 256);
                    campaignDest = 1600;
                }
                Refresh();
            }
        }
    }

    /// <summary>
    /// Index into pageSnap of the page the strip is easing toward.
    /// </summary>
    public int currentScrollPage;
    public float pas;



    public void Refresh()
    {
        // Without levels nothing is redrawn and the panels keep their previous state.
        if (campaignListLevels == null || campaignListLevels.GetNumberOfLevels() < 1)
            return;

        // Check if the latest level of the previous season has been finished this should display the sauron icon under level
        // Let's see if the season has changed
        // Maybe we just finished the level
        if (GameFlowService.instance.GetUnlockedSeason() == season-1)
        {
            // When the unlocked season is the one before the shown season, the previous season's
            // latest episode is compared with the unlocked episode, and the season unlock dialog
            // opens if the unlocked episode is past it or it is above 7.
            int LatestPassedLevel = campaignListLevels.FindLatestEpisode(season-1);
        
            // We have passed the latest level
            if (LatestPassedLevel < GameFlowService.instance.GetUnlockedEpisode() || LatestPassedLevel > 7)
            {
                GameFlowService.instance.OpenUnlockDialog(FLOW.SEASON);
            }
        }

		// Sort all campaign levels
		campaignListLevels.Sort(PW_ListLevels.SORT_BY.CAMPAIGN);
    	// Display corrct season IHM
        int LatestSeason = campaignListLevels.FindLatestSeason();
        // Clamp, since Init and extra can ask for a season beyond the list.
        if ( season > LatestSeason )
            season = LatestSeason;

        // Arrows hide at either end, and the previous panel's empty serpent is hidden on season 1
        // because there is no season 0 to show.
        buttonLeft.SetActive(season > 1);
        buttonRight.SetActive( season < LatestSeason );
        campaignDef[0].serpentVoid.gameObject.SetActive(season > 1);
        campaignDef[1].serpentVoid.gameObject.SetActive(true);
        campaignDef[2].serpentVoid.gameObject.SetActive(true);

        int unlockedEpisode = GameFlowService.instance.GetUnlockedEpisode(); 
        int unlockedSeason = GameFlowService.instance.GetUnlockedSeason();

        // Shown season is the unlocked one: the previous panel is full, the next one empty, and
        // the middle eases to 200 per episode, for example episode 3 gives 600 of 1600.
        if (season == unlockedSeason)
        {
            campaignDef[0].serpentFull.rectTransform.sizeDelta = new Vector2(1600, 256);
            campaignDef[2].serpentFull.rectTransform.sizeDelta = new Vector2(0, 256);
            campaignDest = 200 * unlockedEpisode;
        }
        else if (season < unlockedSeason && season >= 0)
        {
            // An earlier season is complete, so the middle target is full width.
            campaignDef[0].serpentFull.rectTransform.sizeDelta = new Vector2(1600, 256);
            campaignDef[2].serpentFull.rectTransform.sizeDelta = new Vector2(0, 256);
            campaignDest = 1600;
        }
        else
        {
            // A season after the unlocked one: all empty, with target 1, which stays below the ">
            // 1" test in FixedUpdate.
            campaignDef[0].serpentFull.rectTransform.sizeDelta = new Vector2(0, 256);
            campaignDef[2].serpentFull.rectTransform.sizeDelta = new Vector2(0, 256);
            campaignDest = 1;
        }

        // Star totals come only from the middle panel and feed the banner and the perfect-season
        // marker.
        float globalNbStar = 0;
        float globalTotalNbStar = 0;

        // Fixed layout of the middle season's seven panels, 180 units apart and alternating up and
        // down; this needs at least seven entries in campaignDef[1].levelPanelList.
        campaignDef[1].levelPanelList[0].transform.localPosition = new Vector3(-620, 214);
        campaignDef[1].levelPanelList[1].transform.localPosition = new Vector3(-440, -137);
        campaignDef[1].levelPanelList[2].transform.localPosition = new Vector3(-260, 86);
        campaignDef[1].levelPanelList[3].transform.localPosition = new Vector3(-80, -249);
        campaignDef[1].levelPanelList[4].transform.localPosition = new Vector3(100, 39);
        campaignDef[1].levelPanelList[5].transform.localPosition = new Vector3(280, -201);
        campaignDef[1].levelPanelList[6].transform.localPosition = new Vector3(460, 177);

        for (int curPanel = 0; curPanel < 3; curPanel++)
        {
            // curPanel 0, 1, 2 maps to season-1, season, season+1, for example 3, 4, 5 when season
            // is 4.
            int currentSeason = season + curPanel - 1;

            PW_ListLevels listLevels = campaignListLevels.GetCustomListLevels(PW_ListLevels.SORT_BY.CAMPAIGN, PW_ListLevels.SCOPE.CAMPAIGN_SEASON, currentSeason);

            // Let's describe all the panels of this season
            Transform[] panels = campaignDef[curPanel].levelPanelList;

            // Season icon (next which unlock season)
            if (currentSeason > 0 && currentSeason < 15) // season 15 is endless and do not have a player specified
            {
                // The icon shows the player type of the following season and appears only on the
                // panel of the unlocked season; seasons 0 and 15 or more hide the icon, number and
                // filled serpent.
                PLAYER_TYPE playerUnlocked = GameFlowService.instance.GetPlayerType(currentSeason+1);
                PlayerControlMario player = PlayerInterface.instance.FindPlayer( playerUnlocked );
                if (GameFlowService.instance.GetUnlockedSeason() == currentSeason)
                {
                    campaignDef[curPanel].seasonNextIcon.gameObject.SetActive(true);
                    campaignDef[curPanel].seasonNextIcon.sprite = player.icon;
                }
                else
                {
                    campaignDef[curPanel].seasonNextIcon.gameObject.SetActive(false);
                }

                // season number
                campaignDef[curPanel].seasonNumber.gameObject.SetActive(true);
                campaignDef[curPanel].seasonNumber.text = currentSeason.ToString(); 

                campaignDef[curPanel].serpentFull.gameObject.SetActive(true);
            }
            else
            {
                campaignDef[curPanel].seasonNextIcon.gameObject.SetActive(false);
                campaignDef[curPanel].seasonNumber.gameObject.SetActive(false);
                campaignDef[curPanel].serpentFull.gameObject.SetActive(false);
            }
    		
            // Chargement des Panels du jeu (7 pour chaque saison).
            for (int panelId = 0; panelId < panels.Length; panelId++)
            {
                // Empty slots are skipped without changing their state.
                Transform panel = panels[panelId];
            	if (panel == null)
                    continue;
    
                // Check if there are less than 7 levels
                if (listLevels.GetNumberOfLevels() <= panelId)
                {
                    // Panels beyond the season's level count are hidden.
                    panel.gameObject.SetActive(false);
                    continue;
                }
                panel.gameObject.SetActive(true);
                PW_Level campaignLevel = listLevels.GetLevel(panelId);
    
                // My Best score
                float bestScore = PlayerPrefs.GetFloat(campaignLevel.campaign, -1.0f);
                // bestScore comes from PlayerPrefs keyed by the level's campaign string and is -1
                // when none is stored.
                if (curPanel == 1)
                {
                    // Count total number to show on top
                    globalNbStar += Mathf.Max(bestScore, 0.0f); // -1 become 0  0 become 0  1 => 1 2 => 2 3 => 3 (level not finished are 0)
                    // Each shown level can give up to three stars.
                    globalTotalNbStar +=3;
                }

                // Gestion de la couleur des panels. Bleu si en cache
                Image panelImage = panel.GetComponent<Image>();
                if( panelImage != null )
                {
                    // Blue marks levels whose data is cached, green the others.
                    if (campaignLevel.IsInCache() == true)
                        panelImage.color = Game.instance.PW_Blue;  // Dark Blue
                    else
                        panelImage.color = Game.instance.PW_Green;  // Green
                }

                // PANEL THUMBNAIL LOAD
                RawImage panelThumb = panel.GetComponentInChildren<RawImage>();
                if (panelThumb != null)
                {
                    campaignLevel.LoadThumb(panelThumb);
                }

                // Gestion du lock et currentIcon (point lumieux sur le niveau en cours)
                string unlockedstage = GameFlowService.instance.GetUnlockedStage();
                // A level counts as unlocked when its campaign string sorts at or before the
                // unlocked stage string under String.Compare's culture-sensitive order.
                bool unlocked = String.Compare(campaignLevel.campaign, unlockedstage) <= 0;
                
                Transform LevelCampaignLockedPart = panel.FindChild("locked");
                Transform LevelCampaignProgressPart = panel.FindChild("progress");
                Transform LevelCampaignPointFull = panel.FindChild("PointFull");

                // Lock and point handling runs only when both the "locked" and "PointFull"
                // children exist.
                if (LevelCampaignLockedPart != null && LevelCampaignPointFull != null)
                {
                    GameObject panelLock = LevelCampaignLockedPart.gameObject;

                    // Level not yet unlocked
                    if (unlocked == false && Game.IsDebugMode == false)
                    {
                        // Locked and not in debug mode: show the lock, hide the point, progress
                        // and score, and make the button only shake; continue skips the click
                        // binding and stars below.
                        panelLock.SetActive(true);          // Up  the level lock
                        LevelCampaignPointFull.gameObject.SetActive(false); // Hide the point
                        LevelCampaignProgressPart.localScale = Vector3.zero; // Hide the progress
                        
                        Transform lockedScore = panel.FindChild("score");
                        if( lockedScore != null )
                            lockedScore.gameObject.SetActive(false);

                        Button buttone = panel.GetComponent<Button>();
                        if (buttone != null)
                        {
                            buttone.onClick.RemoveAllListeners();
                            buttone.onClick.AddListener(
                                () => {iTween.ShakePosition(buttone.gameObject, Vector3.one*0.2f, 0.5f); }
                                );
                        }
                        continue;
                    }
                    else // Level unlocked
                    {
                        panelLock.SetActive(false);
                        LevelCampaignPointFull.gameObject.SetActive(true);
                        Transform LevelCampaignPointFullChild = LevelCampaignPointFull.GetChild(0);
                        // The inner point lights when a local score of 0 or more exists or the
                        // level's myBestScore is positive.
                        if (bestScore >= 0 || campaignLevel.myBestScore > 0)
                        {
                            LevelCampaignPointFullChild.gameObject.SetActive(true);
                        }
                        else
                        {
                            LevelCampaignPointFullChild.gameObject.SetActive(false);
                        }
                        LevelCampaignProgressPart.localScale = Vector3.zero; // Hide the progress _____
                    }
                }

                // Bouton de selection du niveau en cours
                Button button = panel.GetComponent<Button>();
                if (button != null)
                {
                    button.onClick.RemoveAllListeners();
                    // The id is copied per iteration so each listener opens its own level, looked
                    // up in that season's list when clicked.
                    string levId = campaignLevel._id;
                    button.onClick.AddListener(
                        () =>
                        {
                            AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
                            PW_Level selectedLevel = listLevels.FindLevel(levId);
                            Process.SetState(typeof(StateDetailLevel), selectedLevel);
                        }
                        );
                }

                Transform score = panel.FindChild("score");
                if (score != null)
                {
                    score.gameObject.SetActive(true);
                    Image[] star = new Image[3];
                    star[0] = score.FindChild("Star0").FindChild("ImageFull").GetComponent<Image>();
                    star[1] = score.FindChild("Star1").FindChild("ImageFull").GetComponent<Image>();
                    star[2] = score.FindChild("Star2").FindChild("ImageFull").GetComponent<Image>();

                    // Each star width is Clamp01 of the remaining score times 38, decrementing per
                    // star, so 1.5 gives 38, 19 and 0.
                    float nbStar = bestScore;
                    if( nbStar >= 0 )
                    {
                        score.FindChild("Star0").gameObject.SetActive(true);
                        score.FindChild("Star1").gameObject.SetActive(true);
                        score.FindChild("Star2").gameObject.SetActive(true);

                        for (int star_idx = 0; star_idx < 3; star_idx++)
                            star[star_idx].rectTransform.sizeDelta = new Vector2(Mathf.Clamp01(nbStar--) * 38, 38);
                    }
                    else
                    {
                        score.FindChild("Star0").gameObject.SetActive(false);
                        score.FindChild("Star1").gameObject.SetActive(false);
                        score.FindChild("Star2").gameObject.SetActive(false);
                    }
                }
            }
        }    

        // Totals stay zero when the shown season has no levels, which is taken as still loading.
        if (globalTotalNbStar > 0)
        {
            // Banner shows the localized season label with the current and latest season, for
            // example 3/14.
            bandeauRouge.text = Local.Get("SEASON") + " " + season.ToString() + "/" + LatestSeason;
            // The perfect marker shows when the summed best scores equal three per level.
            gameObjectPerfectSeason.SetActive(globalNbStar == globalTotalNbStar);
        }
        else
        {
            bandeauRouge.text = Local.Get("LOADING IN PROGRESS");
            gameObjectPerfectSeason.SetActive(false);
            campaignDef[1].seasonNumber.gameObject.SetActive(false);
            campaignDef[1].serpentFull.gameObject.SetActive(false);
            campaignDef[1].serpentVoid.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        // Escape acts like the close button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnClickClose();
        }

        // Check if the season has changed
        if (GameFlowService.instance.GetUnlockedSeason() != previsousUnlockSeason)
        {
            // The unlocked season can change while this state is open, so the panels are redrawn
            // to match.
            previsousUnlockSeason = GameFlowService.instance.GetUnlockedSeason();

            Refresh();
        }

    }

    public override void Exit()
    {
    }


    public void OnClickClose()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

        // Back goes to the play menu only when the FLOW.CREATE key exists and either a season past
        // 1 is unlocked or the full version is; otherwise it goes to the main menu.
        if (PlayerPrefs.HasKey(FLOW.CREATE.ToString()))
        {
            if (GameFlowService.instance.GetUnlockedSeason() > 1 || GameFlowService.instance.IsUnlocked(FLOW.FULL_VERSION))
            {
                Process.SetState(typeof(StatePlayMenu));
                return;
            }
        }
        Process.SetState(typeof(StateMainMenu));
    }

    public void OnClickNext()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

        // Arrow navigation changes season at once without scrolling, with the same bounds the
        // arrows are shown for.
        if (season < campaignListLevels.FindLatestSeason())
        {
            season++;
            Refresh();
        }
    }

    public void OnClickPrevious()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

        if (season > 1)
        {
            season--;
            Refresh();
        }
    }

    public void GetListLevelsCampaignResult(PWEvent evt)
    {
        // On success the list is reloaded from Data and redrawn; on failure param1 is logged as a
        // string.
        if (evt.success == true)
        {
            RefreshListLevels();
        }
        else
        {
            Debug.LogError("GetListLevelsCampaignResult Failed (" + (string)evt.param1 + ")");
        }
    }
   
    private void RefreshListLevels()
    {
        campaignListLevels = Data.instance.FindListLevels(LIST_LEVEL_TYPE.CAMPAIGN);
        Refresh();
    }

    void OnGUI()
    {
        // Debug overlay: labels stack upward from y 430 in steps of 15 and report the cache age of
        // the first level against GoogleCloudInterface.cacheTime in minutes.
        if ( Game.IsDebugMode )
        {
            GUIStyle style = new GUIStyle();
            style.normal.textColor = Color.black;

            int ypos = 430;
            if (campaignListLevels != null && campaignListLevels.GetNumberOfLevels() > 0)
            {
                PW_Level aLevel = campaignListLevels.GetLevel(0);
                DateTime PreviousCall = aLevel.cacheLocal;
                TimeSpan diff = DateTime.Now - PreviousCall;

                if (diff.TotalMinutes < GoogleCloudInterface.cacheTime)
                    GUI.Label(Game.MyRect(10, ypos -= 15, 500, 50), "Cache valid for " + (GoogleCloudInterface.cacheTime - 1 - (int)diff.TotalMinutes) + ":" + (59 - diff.Seconds).ToString("00") + " more => do not download", style);
                else
                    GUI.Label(Game.MyRect(10, ypos -= 15, 500, 50), "Cache invalid " + ((int)diff.TotalMinutes - GoogleCloudInterface.cacheTime) + ":" + diff.Seconds.ToString("00") + " => DOWNLOAD required", style);

                if (GUI.Button(Game.MyRect(10, 445, 150, 30), "RESET CAMPAIGN"))
                {
                    OnClickReset();
                }
                if (GUI.Button(Game.MyRect(165, 445, 150, 30), "FORCE RELOAD"))
                {
                    // A default DateTime makes the cache age exceed cacheTime, so the fetch
                    // started next downloads again.
                    aLevel.cacheLocal = new DateTime();
                    Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetListLevelsCampaign());
                }
            }
            GUI.Label(Game.MyRect(10, ypos -= 15, 500, 50), "NbLevels = " + campaignListLevels.GetNumberOfLevels(), style);
            GUI.Label(Game.MyRect(10, ypos -= 15, 500, 50), "Unlocked campaign " + GameFlowService.instance.GetUnlockedStage(), style);
        }
    }

    public void OnClickReset()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        // Clears campaign progress through GameFlowService and redraws locks and stars.
        GameFlowService.instance.ResetCampaign();
        Refresh();
    }
}
