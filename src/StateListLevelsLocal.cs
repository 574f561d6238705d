/*
 * Shows the player's local levels as a scrollable list of cells, one per level, and routes each
 * cell's edit, play, share and delete buttons to other states or to cloud calls. Init loads the
 * local list and sends an empty list on to a build state. Otherwise it sorts the list by update
 * date, builds the cells through Refresh, and starts a cloud fetch whose result handlers call
 * Refresh again. Deleting goes through a confirmation panel: OnClickUnpublishOrDeleteLevel stores
 * the row index in levelToDeleteIndex, and DeleteLevel reads it back to erase a local level
 * directly or to start an unpublish coroutine. The unpublish result handlers update and save the
 * list, then re-run Init. The scroll position is sampled every physics step so that a rebuild can
 * put it back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class StateListLevelsLocal : StateProcess {
    /// <summary>
    /// Row prefab, instantiated once per level in Refresh; its width-to-height ratio also sets the
    /// height of every row.
    /// </summary>
    public GameObject crewPanel_GameObject;
    public GameObject scrollableGameObject;
    public GameObject areYouSurePrefab;
    public Text textAreYouSure;
    public GameObject image_Locked;

    /// <summary>
    /// Dialog that shows the reason a rejected level was refused; its OK button leads to
    /// OnClickRejectLevelOK.
    /// </summary>
    public GameObject gameObject_dialogRejectReason;
    public Text text_RejectReason;
    public Text text_YES;
    public Text text_NO;
    /// <summary>
    /// Set by every edit click, not only for rejected levels; OnClickRejectLevelOK reads it to open
    /// the setup state on the same level.
    /// </summary>
    PW_Level rejectedLevel;


    Image[] imageImg;
    /// <summary>
    /// Cells created by Refresh, destroyed at the start of the next Refresh and in Exit.
    /// </summary>
    List<GameObject> instanciatedCells = new List<GameObject>();
    PW_ListLevels localListLevels;
    public Sprite[] spriteIcon;
    public Sprite[] spriteDeleteIcon;
    /// <summary>
    /// Update switches to this state once levelToLoad reports it is loaded; Init resets both fields
    /// to null.
    /// </summary>
    System.Type stateRequest;
    PW_Level levelToLoad;
    /// <summary>
    /// Index of the row awaiting delete confirmation; -1 means nothing is pending.
    /// </summary>
    int levelToDeleteIndex = -1;
    /// <summary>
    /// Last y position of the scrolled content, copied every FixedUpdate; zero means no position
    /// has been kept yet.
    /// </summary>
    float scroll_ypos;
    public GameObject go_Bandeau;

    public override void Init()
    {
        levelToLoad = null;
        stateRequest = null;

        localListLevels = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.LOCAL, false) ;
        // With no local levels the list screen is skipped: to source selection if the "seeTuto"
        // key exists, else to the slides.
        if (localListLevels.GetNumberOfLevels() == 0)
        {
            if (PlayerPrefs.HasKey("seeTuto"))
                Process.SetState(typeof(StateBuildSelectSource));
            else
                Process.SetState(typeof(StateBuildSlides), true, true);

            // The cloud fetch is still started before leaving.
            Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetListLevelsLocal());
            return;
        }
        areYouSurePrefab.SetActive(false);
        gameObject_dialogRejectReason.SetActive(false);

        localListLevels.Sort(PW_ListLevels.SORT_BY.UPDATE_DATE);

        // Resets the banner to full size, then grows it over one second from a scale of (0,1,0),
        // so it widens from zero.
        go_Bandeau.transform.localScale = Vector3.one;
        iTween.ScaleFrom(go_Bandeau, Vector3.up, 1f);
        Refresh();

        text_YES.text = Local.Get("YES");
        text_NO.text = Local.Get("NO");

        Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetListLevelsLocal());
    }

    public void Refresh()
    {
        // Refresh can be reached from result handlers before Init has loaded a list.
        if (localListLevels == null)
            return;

        // The lock image shows once the level count reaches the unlocked slot count, e.g. 3 levels
        // with 3 slots is locked.
        if (localListLevels.GetNumberOfLevels() >= GameFlowService.instance.GetUnlockedCreateSlot())
            image_Locked.SetActive(true);
        else
            image_Locked.SetActive(false);

        foreach (GameObject g in instanciatedCells)
            Destroy(g);

        RectTransform rectT = crewPanel_GameObject.GetComponent<RectTransform>();
        RectTransform rectTrans = scrollableGameObject.GetComponent<RectTransform>();
        float width = rectTrans.rect.width;
        // Row height keeps the prefab's aspect ratio at the content width, e.g. a 400x100 prefab
        // in an 800-wide list gives 200.
        float PANEL_HEIGHT = rectT.rect.height * (width / rectT.rect.width);
        // Content height is the row height times (count - 2.5), e.g. 5 rows of 200 gives 500, so
        // the bottom and top offsets become -250 and +250.
        float scrollableElementHeight = PANEL_HEIGHT * (localListLevels.GetNumberOfLevels() - 2.5f);
        rectTrans.offsetMin = new Vector2(rectTrans.offsetMin.x, -scrollableElementHeight / 2);
        rectTrans.offsetMax = new Vector2(rectTrans.offsetMax.x, scrollableElementHeight / 2);

        for (int i = 0; i < localListLevels.GetNumberOfLevels(); i++)
        {
            GameObject prefab = crewPanel_GameObject;
            PW_Level level = localListLevels.GetLevel(i);
            // Skipped rows still use up their index, so cell names and button indices stay equal
            // to list indices.
            if (level == null)
                continue;
            GameObject crewPanelInstance = (GameObject)Instantiate(prefab);
            crewPanelInstance.transform.localPosition = Vector3.zero;
            instanciatedCells.Add(crewPanelInstance);
            crewPanelInstance.name = i.ToString();
            crewPanelInstance.transform.SetParent(scrollableGameObject.transform);

            Transform go_ButtonEdit = crewPanelInstance.transform.FindChild("Button_Edit");
            RectTransform rectTransform = crewPanelInstance.GetComponent<RectTransform>();
            // Row i's bottom edge sits (i+1) row heights below the top of the content, and its
            // left edge at minus half the width.
            float oMin = -rectTrans.rect.width / 2;
            float oMax = rectTrans.rect.height / 2 - (PANEL_HEIGHT * (1 + i));
            rectTransform.offsetMin = new Vector2(oMin, oMax);
            oMax = rectTransform.offsetMin.y + PANEL_HEIGHT;
            oMin = rectTransform.offsetMin.x + width;
            Transform deleteButton = crewPanelInstance.transform.FindChild("Button_Delete");
            Transform playButton = crewPanelInstance.transform.FindChild("Button_Play");
            Transform shareButton = crewPanelInstance.transform.FindChild("Button_Share");
            // Share is offered only for published or in-review levels; campaign levels cannot be
            // deleted or played from here.
            shareButton.gameObject.SetActive(level.status == PW_Level.STATUS.PUBLISHED || level.status == PW_Level.STATUS.UNTESTED);
            deleteButton.gameObject.SetActive(level.status != PW_Level.STATUS.CAMPAIGN);
            playButton.gameObject.SetActive(level.status != PW_Level.STATUS.CAMPAIGN);


            Button deleteButtonComp = deleteButton.GetComponent<Button>();
            Button playButtonComp = playButton.GetComponent<Button>();
            Button shareButtonComp = shareButton.GetComponent<Button>();
            Button editButtonComp = go_ButtonEdit.GetComponent<Button>();
            // Clears runtime listeners before this row's own handlers are added.
            deleteButtonComp.onClick.RemoveAllListeners();
            playButtonComp.onClick.RemoveAllListeners();
            shareButtonComp.onClick.RemoveAllListeners();
            editButtonComp.onClick.RemoveAllListeners();
            if (deleteButton != null)
            {
                Image im = deleteButton.gameObject.GetComponent<Image>();
                // Local and rejected levels get the first delete icon, all other statuses the
                // second.
                if (level.status == PW_Level.STATUS.LOCAL || (level.status == PW_Level.STATUS.REJECTED ))
                    im.sprite = spriteDeleteIcon[0];
                else
                    im.sprite = spriteDeleteIcon[1];
            }
            // A per-iteration copy is needed because a for-loop variable is shared, so every
            // closure would otherwise see the final value of i.
            int tempArgument = i;
            deleteButtonComp.onClick.AddListener(() => OnClickUnpublishOrDeleteLevel(tempArgument));
            playButtonComp.onClick.AddListener(() => OnClickPlayLevel(tempArgument));
            shareButtonComp.onClick.AddListener(() => OnClickShareLevel(tempArgument));

            // The edit handler looks the level up by id when clicked, not by index.
            string levelId = level._id;
            editButtonComp.onClick.AddListener(() =>
                {
                    AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
                    rejectedLevel = localListLevels.FindLevel(levelId);
                    // Rejected with a known reason opens the reason dialog; rejected with an
                    // unknown reason goes straight to setup; in-review and campaign levels are
                    // loaded to play; all others open in setup.
                    if (rejectedLevel.status == PW_Level.STATUS.REJECTED)
                    {
                        text_RejectReason.text = GetRejectDescription(rejectedLevel.description);
                        if (text_RejectReason.text != string.Empty)
                            gameObject_dialogRejectReason.SetActive(true);
                        else
                            Process.SetState(typeof(StateBuildSetup), rejectedLevel);
                    }
                    else
                        if (rejectedLevel.status == PW_Level.STATUS.UNTESTED || rejectedLevel.status == PW_Level.STATUS.CAMPAIGN)
                            Process.SetState(typeof(StateLoadLevel), rejectedLevel);
                        else
                            Process.SetState(typeof(StateBuildSetup), rejectedLevel);
                }
            );
            rectTransform.offsetMax = new Vector2(oMin, oMax);
            rectTransform.localScale = Vector3.one;

            // Name, badges and thumbnail are filled into the edit button's object, which is the
            // visible body of the row.
            FillCellule(go_ButtonEdit.gameObject, level);
        }

        // With no kept position, the content starts at minus half its height, e.g. -250 for a
        // height of 500.
        if (scroll_ypos == 0)
            scroll_ypos = -scrollableGameObject.GetComponent<RectTransform>().sizeDelta.y / 2;

        scrollableGameObject.transform.localPosition = Vector3.up * scroll_ypos;

        areYouSurePrefab.SetActive(false);
    }

    public void Update()
    {
        // Checked every frame, so the state switch happens on the first frame the level finishes
        // loading.
        if (levelToLoad != null && levelToLoad.IsLoaded())
        {
            Process.SetState(stateRequest, levelToLoad);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
            OnClickClose();

        // Recomputed every frame so the lock follows slot unlocks and list changes; a missing list
        // also counts as locked.
        if (localListLevels == null || localListLevels.GetNumberOfLevels() >= GameFlowService.instance.GetUnlockedCreateSlot())
            image_Locked.SetActive(true);
        else
            image_Locked.SetActive(false);
    }

    public void FixedUpdate()
    {
        // Kept so that the next Refresh after a rebuild puts the content back at the same scroll
        // offset.
        scroll_ypos = scrollableGameObject.transform.localPosition.y;
    }

    public override void Exit()
    {
        foreach (GameObject g in instanciatedCells)
            Destroy(g);

        areYouSurePrefab.SetActive(false);
    }

    /// <summary>
    /// Text and color used for a level's status badge and row background.
    /// </summary>
    struct LABEL
    {
        public string name;
        public Color color;
        public float size;
    }

    /// <summary>
    /// Also links the level to its cell through itemUI before filling the status badge, likes, page
    /// count, mode icon, name and thumbnail.
    /// </summary>
    void FillCellule(GameObject cellule, PW_Level level)
    {
        if (level == null)
            return;

        level.itemUI = cellule;

        Transform go_Status = cellule.transform.FindChild("CrewPanel_Status");
        if (go_Status != null)
        {
            Text goText_Status = go_Status.GetComponentInChildren<Text>();
            Image goImage_Status = go_Status.GetComponent<Image>();
            // A level with no pages gets a red warning badge whatever its status; local levels
            // show no badge at all.
            if (level.pages == null)
            {
                go_Status.gameObject.SetActive(true);
                goText_Status.text = "No page detected!";
                goImage_Status.color = Color.red;
            }
            else
                if (level.status == PW_Level.STATUS.LOCAL)
                    go_Status.gameObject.SetActive(false);
                else
                {
                    go_Status.gameObject.SetActive(true);
                    goText_Status.text = GetLabel(level.status).name;
                    goImage_Status.color = GetLabel(level.status).color;
                }
        }

        Transform go_like = cellule.transform.FindChild("Heart");
        if (go_like != null)
        {
            // The heart shows only with at least one like, and the page counter only with two or
            // more pages.
            if (level.likes > 0)
            {
                go_like.gameObject.SetActive(true);
                Text goText_likes = go_like.GetComponentInChildren<Text>();
                goText_likes.text = level.likes.ToString();
            }
            else
                go_like.gameObject.SetActive(false);
        }

        Transform go_nbPages= cellule.transform.FindChild("NbPages");
        if (go_nbPages != null)
        {
            if (level.GetNumberOfPages() > 1)
            {
                go_nbPages.gameObject.SetActive(true);
                Text goText_nbPages= go_nbPages.GetComponentInChildren<Text>();
                goText_nbPages.text = level.GetNumberOfPages().ToString();
            }
            else
                go_nbPages.gameObject.SetActive(false);
        }

        Transform iconType = cellule.transform.FindChild("Iconify");
        if (iconType != null)
        {
            Image imageIcon = iconType.GetComponent<Image>();
            // The mode value indexes spriteIcon; an out-of-range mode logs an error and keeps the
            // prefab's sprite.
            if ((int)level.config.mode < spriteIcon.Length)
                imageIcon.sprite = spriteIcon[(int)level.config.mode];
            else
                Debug.LogError("Invalid mode " + level.config.mode + "(" + level.name + ")");
        }

        // The first Text found under the cell receives the level name, so the order of the cell's
        // children matters.
        Text goText_name = cellule.GetComponentInChildren<Text>();
        goText_name.text = level.name;



        Transform goImage_background = cellule.transform.FindChild("CrewPanel_Screen");
        Image goImage = goImage_background.GetComponent<Image>();
        // The background takes the status color, e.g. grey for a local level.
        goImage.color = GetLabel(level.status).color;

        Transform thumbImage = goImage_background.FindChild("ThumbImage");
        RawImage goRawImage = thumbImage.GetComponent<RawImage>();
        level.LoadThumb(goRawImage);
    }

    #region ServerCallBack
    /// <summary>
    /// Refresh runs whether or not the fetch succeeded.
    /// </summary>
    public void OnGetListLevelsCloudResult(PWEvent evt)
    {
        if (evt.success == true)
        {
        }
        else
            Debug.LogError("Error retrieving files from cloud");

        Refresh();
    }

    public void OnGetParseScoreListResult(PWEvent evt)
    {
        if (evt.success == true)
        {
        }
        else
            Debug.LogError("Error retrieving files from cloud");

        Refresh();
    }
    #endregion

    #region UICallBAck
    public void OnClickClose()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
        Process.SetState(typeof(StateMainMenu));
    }

    public void OnClickAddLevel()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

        // A full slot count opens the unlock dialog instead of starting a new level.
        if (localListLevels.GetNumberOfLevels() >= GameFlowService.instance.GetUnlockedCreateSlot() || localListLevels == null)
            GameFlowService.instance.OpenUnlockDialog(FLOW.CREATE_SLOT);
        else
        {
            Process.SetState(typeof(StateBuildTutorial));
        }
    }

    public void OnClickTutorial()
    {
        Process.SetState(typeof(StateBuildSlides));
    }

    public void OnClickOpenLevel(string level)
    {
    }

    public void OnClickPlayLevel(int levelIndex)
    {

        PW_Level level = localListLevels.GetLevel(levelIndex);

        if (level == null)
            return;

        // Clears the level's data before the load state takes it.
        level.ClearData();
        Process.SetState(typeof(StateLoadLevel), level);
    }
    public void OnClickShareLevel(int levelIndex)
    {

        PW_Level level = localListLevels.GetLevel(levelIndex);

        if (level == null)
            return;

        NativeInterface.instance.Share(level, true);
    }
    public void OnClickUnpublishOrDeleteLevel(int levelIndex)
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        // Kept for DeleteLevel, which runs only if the player confirms.
        levelToDeleteIndex = levelIndex;
        PW_Level level = localListLevels.GetLevel(levelToDeleteIndex);
        if (level == null)
        {
            // An index that no longer maps to a level returns to the main menu.
            Process.SetState(typeof(StateMainMenu));
            return;
        }
        // The question depends on status; for campaign levels the panel keeps its previous text.
        switch (level.status)
        {
            case PW_Level.STATUS.PUBLISHED:
                textAreYouSure.text = Local.Get("Unpublish?");
                break;
            case PW_Level.STATUS.UNTESTED:
                textAreYouSure.text = Local.Get("Cancel publish?");
                break;
            case PW_Level.STATUS.CAMPAIGN:
                // Pas d effacement sur le pannel...
                break;
            default:
                textAreYouSure.text = Local.Get("Delete Level?");
                break;
        }

        areYouSurePrefab.SetActive(true);
        Game.Punch(areYouSurePrefab);
    }

    public void DeleteLevel()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        areYouSurePrefab.SetActive(false);
        PW_Level level = localListLevels.GetLevel(levelToDeleteIndex);

        // Local levels are erased at once: files first, then the list entry, then the list is
        // saved and Init rebuilds the screen or leaves it when the list is now empty.
        switch (level.status)
        {
            case PW_Level.STATUS.LOCAL:
                // Delete files
                localListLevels.EraseLevelFiles(level._id);

                // Delete List
                localListLevels.Remove(level._id);
                localListLevels.SaveFile();

                Init();
                break;

            // Server-side levels are only asked to be unpublished here; the list changes later, in
            // the unpublish result handlers.
            case PW_Level.STATUS.PUBLISHED:
            case PW_Level.STATUS.UNTESTED:
                case PW_Level.STATUS.REJECTED:
                    Game.instance.StartCoroutine(GoogleCloudInterface.instance.UnpublishLevel(level));
                break;

            default:
                // Campaign and deleted levels land here.
                Debug.LogError("No way to be here");
                break;
        }
    }

    public void CancelDeleteLevel()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
        levelToDeleteIndex = -1;
        areYouSurePrefab.SetActive(false);
    }

    /// <summary>
    /// On failure the local list is left unchanged; on success param1 holds the unpublished level,
    /// which is erased, removed, saved and followed by a rebuild.
    /// </summary>
    public void UnpublishLevelThenDeleteResult(PWEvent evt)
    {
        if (evt.success == false)
        {
            Debug.LogError("UnpublishLevelThenDeleteResult Failed");
            return;
        }
        PW_Level level = (PW_Level)evt.param1;
        localListLevels.EraseLevelFiles(level._id);
        localListLevels.Remove(level._id);
        Data.instance.Save(LIST_LEVEL_TYPE.LOCAL);

        Init();
    }

    /// <summary>
    /// A successful unpublish turns the level back into a local one, then saves and rebuilds.
    /// </summary>
    public void UnpublishLevelResult(PWEvent evt)
    {
        if (evt.success == false)
        {
            Debug.LogError("UnpublishLevelResult Failed");
            return;
        }

        PW_Level level = (PW_Level)evt.param1;
        level.status = PW_Level.STATUS.LOCAL;
        Data.instance.Save(LIST_LEVEL_TYPE.LOCAL);
        Init();
    }

    /// <summary>
    /// Unlike the other fetch handlers, this one refreshes only on success.
    /// </summary>
    public void OnGetParseListLevelsResult(PWEvent evt)
    {
        if (evt.success == true)
        {
            Refresh();
        }
        else
            Debug.LogError("OnGetParseListLevelsResult Failed");
    }
    #endregion
    public void OnGUI()
    {
        if (Game.IsDebugMode)
        {
            // Debug overlay reading the first level's name and version.
            GUI.Label(new Rect(10, 30, 600, 100), "First name = " + localListLevels.GetLevel(0).name);
            GUI.Label(new Rect(10, 60, 600, 100), "First level = " + localListLevels.GetLevel(0).version);
        }
    }

    /// <summary>
    /// A status outside the cases returns the default struct: a null name and an all-zero color.
    /// </summary>
    LABEL GetLabel(PW_Level.STATUS status)
    {
        LABEL lab = new LABEL();
        switch (status)
        {
            case PW_Level.STATUS.LOCAL:
                lab.name = Local.Get("LOCAL");
                lab.color = Color.grey;
                lab.size = 150;
                break;
            case PW_Level.STATUS.CAMPAIGN:
                lab.name = Local.Get("CAMPAIGN");
                lab.color = Color.red;
                lab.size = 150;
                break;
            case PW_Level.STATUS.DELETED:
                lab.name = Local.Get("DELETED");
                lab.color = Color.red;
                lab.size = 150;
                break;
            case PW_Level.STATUS.UNTESTED:
                lab.name = Local.Get("IN REVIEW...");
                // Orange-brown built from 0-255 channel values scaled into Unity's 0..1 range.
                lab.color = new Color(204f / 255, 136f / 255, 51f / 255);
                lab.size = 150;
                break;
            case PW_Level.STATUS.PUBLISHED:
                lab.name = Local.Get("PUBLISHED");
                lab.color = Game.instance.PW_Green;
                lab.size = 150;
                break;
            case PW_Level.STATUS.REJECTED:
                lab.name = Local.Get("REJECTED");
                lab.color = Game.instance.PW_Red;
                lab.size = 150;
                break;
        }
        return lab;
    }

    /// <summary>
    /// Continues to setup with the level kept by the last edit click.
    /// </summary>
    public void OnClickRejectLevelOK()
    {
        gameObject_dialogRejectReason.SetActive(false);
        Process.SetState(typeof(StateBuildSetup), rejectedLevel);

    }

    /// <summary>
    /// Matches the stored description against each reason's enum name from INAPPROPRIATE_CONTENT up
    /// to COUNT, e.g. "TOO_EASY" gives the too-easy message.
    /// </summary>
    string GetRejectDescription(string rejectStatus)
    {
        for (int i = (int)PW_Level.REJECT_REASON.INAPPROPRIATE_CONTENT; i < (int)PW_Level.REJECT_REASON.COUNT; i++)
        {
            if (((PW_Level.REJECT_REASON)i).ToString() == rejectStatus)
            {
                PW_Level.REJECT_REASON reason = (PW_Level.REJECT_REASON)i;
                switch (reason)
                {
                    case PW_Level.REJECT_REASON.INAPPROPRIATE_CONTENT:
                        return Local.Get("Some elements are not appropriate for all audiences");

                    case PW_Level.REJECT_REASON.PERSONNAL_CONTENT:
                        return Local.Get("Some elements represent personal content");

                    case PW_Level.REJECT_REASON.COPYRIGHTED_CONTENT:
                        return Local.Get("Your world contains copyrighted material");

                    case PW_Level.REJECT_REASON.TOO_DIFFICULT:
                        return Local.Get("Your world is too hard to play");

                    case PW_Level.REJECT_REASON.TOO_EASY:
                        return Local.Get("Your world is too easy to play");

                    case PW_Level.REJECT_REASON.NOT_A_DRAWING:
                        return Local.Get("This is not really a drawing");

                    case PW_Level.REJECT_REASON.COLOR_TOO_DARK:
                        return Local.Get("Colors used to draw are too dark");

                    case PW_Level.REJECT_REASON.TOO_MUCH_BLUR:
                        return Local.Get("The picture is too blurry ");

                    case PW_Level.REJECT_REASON.LINES_TOO_THIN:
                        return Local.Get("Lines are too thin to be correclty detected");

                    case PW_Level.REJECT_REASON.IMMEDIAT_WIN:
                        return Local.Get("Please check the starting position of the character");

                }
            }
        }
        // No match returns an empty string, which the edit handler treats as going straight to
        // setup.
        return string.Empty;
    }
}
