/*
 * Runs the settings screen. It shows and edits the user's login, mail, birth year and country, and
 * it switches audio and video size. On close it writes changed profile fields back to the game
 * data and returns to the main menu. Init builds the sorted country list once from a text
 * resource, then calls Refresh to copy stored values into the controls. Picking a country only
 * changes currentGeoCode until OnClickClose copies it into the user. The country cells are built
 * on the first opening of the list, and OnGUI draws a debug panel whose visibility lives in
 * showPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class StateConfig : StateProcess
{
    /// <summary>
    /// One country entry. It holds a code, which is lowercased to find its flag under the flags
    /// resources, and a display name. The entry with an empty code stands for the not-set choice.
    /// </summary>
    public class Pays
    {
        public string geoCode;
        public string name;

        public Pays(string _geoCode, string _name)
        {
            geoCode = _geoCode;
            name = _name;
        }
    }
    /// <summary>
    /// Puts an entry with an empty code first and sorts the rest by name. OnClickPays relies on the
    /// not-set entry sitting at index 0.
    /// </summary>
    public class ComparePays : IComparer<Pays>
    {
        public int Compare(Pays x, Pays y)
        {
            if (x.geoCode == String.Empty)
                return -1;
            if (y.geoCode == String.Empty)
                return 1;
            // When both codes are non-empty this is a plain comparison of the names, so a name
            // starting with B sorts before one starting with F.
            return string.Compare(x.name, y.name);
        }
    }

    public Text text_PersonalDatas;
    public Text text_ClearCache;
    public Text text_Pays;
    public RawImage image_PaysFlag;

    public InputField inputField_Login;
    public InputField inputField_Mail;
    public InputField inputField_Year;
    public GameObject gameObject_personnalData;
    public GameObject gameObject_buttonPersonnalData;

    public GameObject gameObject_paysScrollRect;
    public GameObject gameObject_paysCellulePrefab;
    /// <summary>
    /// Set once the country cells exist, so reopening the list reuses them instead of adding a
    /// second set.
    /// </summary>
    bool paysLoaded = false;

    public Image image_Audio;
    public Text textAudio;

    public Texture defaultFlag;

    public GameObject gameObject_scrollBar;

    public GameObject gameObject_360p;
    public GameObject gameObject_720p;

    /// <summary>
    /// Built once per component in Init. After sorting, the empty-code entry comes ahead of the
    /// named countries.
    /// </summary>
    List<Pays> listPays;
    /// <summary>
    /// The country code chosen on this screen. A difference from the stored user country counts as
    /// a change in OnClickClose.
    /// </summary>
    string currentGeoCode = string.Empty;

    /// <summary>
    /// Whether OnGUI draws the debug panel. Each Init resets it from the debug-mode flag.
    /// </summary>
    bool showPanel = true;
    string directories = string.Empty;

    public override void Init()
    {
        showPanel = Game.IsDebugMode;

        // The resource is parsed only on the first Init; later entries reuse the list.
        if (listPays == null)
        {
            listPays = new List<Pays>();
            // The not-set entry is added before parsing so the sort can move it to the front.
            Pays pays = new Pays(string.Empty, "Not set");
            listPays.Add(pays);
            TextAsset data = (TextAsset)Resources.Load("countries", typeof(TextAsset));

            StringReader reader = new StringReader(data.text);
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                // Blank lines and lines starting with '#' are skipped.
                if (line.Length < 1)
                    continue;
                if (line[0] == '#')
                    continue;

                // Splits at the first colon only, so FR:France gives code FR and name France, and
                // any later colons stay in the name. Lines without a colon are skipped.
                string[] elements = line.Split(new char[] { ':' }, 2);
                if (elements == null || elements.Length < 2)
                    continue;

                pays = new Pays(elements[0], elements[1]);
                listPays.Add(pays);
            }

            ComparePays comparaison = new ComparePays();

            listPays.Sort(comparaison);
        }

        // Reloaded from the user data on every entry, so an unsaved pick from an earlier visit is
        // dropped.
        currentGeoCode = Game.instance.gameData.user.country;

        gameObject_paysScrollRect.SetActive(false);
        gameObject_scrollBar.SetActive(false);

        textAudio.text = Local.Get("AUDIO");
        text_PersonalDatas.text = Local.Get("PERSONAL DATAS");
        text_ClearCache.text = Local.Get("CLEAR CACHE");

        gameObject_buttonPersonnalData.SetActive(false);
        gameObject_personnalData.SetActive(true);

        // The audio image is visible only while audio is enabled.
        image_Audio.gameObject.SetActive(AudioInterface.instance.audioEnable);
        Refresh();
    }

    /// <summary>
    /// Copies stored user values into the controls. It runs on Init and again after a video size
    /// change.
    /// </summary>
    public void Refresh()
    {
        if (string.IsNullOrEmpty(Game.instance.gameData.user.name))
        {
            inputField_Login.text = string.Empty;
        }
        else
        {
            inputField_Login.text = Game.instance.gameData.user.name;
        }
        // A null mail leaves the field as it was. A mail containing the fixed suffix checked below
        // is also not put in the field.
        if (Game.instance.gameData.user.mail != null)
        {
            if (Game.instance.gameData.user.mail.Contains("@game-users.example") == false)
            {
                inputField_Mail.text = Game.instance.gameData.user.mail;
            }
        }

        // A year of -1 marks it as unknown, and the field then shows the localized prompt text.
        if (Game.instance.gameData.user.year != -1)
        {
            inputField_Year.text = Game.instance.gameData.user.year.ToString();
        }
        else
        {
            inputField_Year.text = Local.Get("Year of birth");
        }

        // Only a two-letter code is looked up, so DE loads flags/de. The flag and name change only
        // when that texture is found; otherwise the previous display stays.
        if (!string.IsNullOrEmpty(currentGeoCode) && currentGeoCode.Length == 2)
        {
            for (int i = 0; i < listPays.Count; ++i)
            {
                Pays currentPays = listPays[i];
                if (currentPays.geoCode == currentGeoCode)
                {
                    Texture texture = (Texture)Resources.Load("flags/" + currentPays.geoCode.ToLower(), typeof(Texture));
                    if (texture != null)
                    {
                        image_PaysFlag.texture = texture;
                        text_Pays.text = currentPays.name;
                    }
                }
            }
        }
        else
        {
            image_PaysFlag.texture = defaultFlag;
            text_Pays.text = Local.Get("Country");
        }

        // One marker is active for a size of 360 or 720; any other value shows neither.
        gameObject_360p.SetActive(YoutubeInterface.instance.videoSize == 360);
        gameObject_720p.SetActive(YoutubeInterface.instance.videoSize == 720);
    }

    public override void Exit()
    {
        // Hides the country list so it is closed on the next entry.
        gameObject_paysScrollRect.SetActive(false);
        gameObject_scrollBar.SetActive(false);
    }

    public void Update()
    {
        // Escape first closes an open country list and leaves the screen only when the list is
        // already closed.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (gameObject_paysScrollRect.activeInHierarchy == true)
            {
                gameObject_paysScrollRect.SetActive(false);
                gameObject_scrollBar.SetActive(false);
            }
            else
            {
                OnClickClose();
            }
        }
    }

    public void OnClickClose()
    {
        // Saves profile edits when they pass the checks below. The screen always returns to the
        // main menu afterwards.
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

        // Nothing is copied unless some field differs from the stored data. The login must also be
        // longer than two characters, or no field, not even the country, is written.
        if (Game.instance.gameData.user.country != currentGeoCode ||
            Game.instance.gameData.user.year.ToString() != inputField_Year.text ||
            Game.instance.gameData.user.name != inputField_Login.text ||
            Game.instance.gameData.user.mail != inputField_Mail.text)
        {

            if (inputField_Login.text.Length > 2)
            {
                Game.instance.gameData.user.name = inputField_Login.text;

                // A mail needs more than five characters and an '@'; otherwise the stored mail
                // stays.
                if (inputField_Mail.text.Length > 5 && inputField_Mail.text.Contains("@"))
                {
                    Game.instance.gameData.user.mail = inputField_Mail.text;
                }
                // A four-character year is parsed and kept only when it lies strictly between 1900
                // and the current year. For example, 1985 is stored and also passed to Unity
                // Analytics. A four-digit year outside that range leaves the stored year
                // unchanged, and any other length resets it to -1.
                if (inputField_Year.text.Length == 4)
                {
                    int year = Int32.Parse(inputField_Year.text);
                    if (year < DateTime.Now.Year && year > 1900)
                    {
                        Game.instance.gameData.user.year = year;
                        Analytics.SetUserBirthYear(year);
                    }
                }
                else
                {
                    Game.instance.gameData.user.year = -1;
                }

                Game.instance.gameData.user.country = currentGeoCode;
                // The user record is sent by a GoogleCloudInterface coroutine that runs on the
                // Game instance, not on this component.
                Game.instance.StartCoroutine(GoogleCloudInterface.instance.SaveUser());
            }
        }

        // Game data is saved locally even when nothing changed.
        Game.instance.gameData.Save();
        Process.SetState(typeof(StateMainMenu));
    }



    public void OnClickPays()
    {
        // Toggles the country list and its scroll bar together.
        if (gameObject_paysScrollRect.activeInHierarchy == true)
        {
            gameObject_paysScrollRect.SetActive(false);
            gameObject_scrollBar.SetActive(false);
        }
        else
        {
            gameObject_paysScrollRect.SetActive(true);
            gameObject_scrollBar.SetActive(true);

            // Cells are instantiated only on the first opening.
            if (paysLoaded == false)
            {
                paysLoaded = true;

                Transform trans = gameObject_paysScrollRect.transform.FindChild("Scrolling");

                RectTransform panelSize = trans.GetComponent<RectTransform>();
                RectTransform cellSize = gameObject_paysCellulePrefab.GetComponent<RectTransform>();

                float height = cellSize.sizeDelta.y;

                // Sizes the scroll content to hold every cell. With 200 entries and a 40-unit cell
                // height it becomes 8000 units tall.
                panelSize.sizeDelta = new Vector2(panelSize.sizeDelta.x, listPays.Count * height);

                for (int i = 0; i < listPays.Count; ++i)
                {
                    Pays pays = listPays[i];

                    GameObject goCell = (GameObject)Instantiate(gameObject_paysCellulePrefab);
                    goCell.transform.SetParent(trans);

                    RectTransform goCellSize = goCell.GetComponent<RectTransform>();
                    // Scale is reset to 1 after reparenting so each cell keeps the prefab size.
                    goCellSize.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                    // Cells stack downward at y = -i * height. With a height of 40, the third cell
                    // (i = 2) sits at -80.
                    goCellSize.anchoredPosition = new Vector2(0.0f, -i * height);

                    Text textName = goCell.GetComponentInChildren<Text>();
                    RawImage flag = goCell.GetComponentInChildren<RawImage>();

                    // Index 0 gets the localized not-set label and the default flag instead of a
                    // flag resource.
                    if (i == 0)
                    {
                        textName.text = Local.Get("Not set");
                        flag.texture = defaultFlag;
                    }
                    else
                    {
                        textName.text = pays.name;
                        flag.texture = (Texture)Resources.Load("flags/" + pays.geoCode.ToLower(), typeof(Texture));
                    }


                    Button btn = goCell.GetComponent<Button>();
                    btn.onClick.RemoveAllListeners();

                    // Each button passes its entry's code to OnClickOnePays. The empty code of the
                    // first entry resets the display to the default flag.
                    string geo = pays.geoCode;
                    btn.onClick.AddListener(() => OnClickOnePays(geo));
                }
            }
        }
    }
    /// <summary>
    /// Closes the list and shows the picked country. The choice lives only in currentGeoCode until
    /// OnClickClose saves it.
    /// </summary>
    public void OnClickOnePays(string pays)
    {
        gameObject_paysScrollRect.SetActive(false);
        gameObject_scrollBar.SetActive(false);
        currentGeoCode = pays;

        // Any code that is not two letters, including the empty one, shows the default flag and
        // the localized Country label.
        if (currentGeoCode.Length == 2)
        {
            for (int i = 0; i < listPays.Count; ++i)
            {
                Pays currentPays = listPays[i];
                if (currentPays.geoCode == currentGeoCode)
                {
                    Texture texture = (Texture)Resources.Load("flags/" + currentPays.geoCode.ToLower(), typeof(Texture));
                    if (texture != null)
                    {
                        image_PaysFlag.texture = texture;
                        text_Pays.text = currentPays.name;
                    }
                }
            }
        }
        else
        {
            image_PaysFlag.texture = defaultFlag;
            text_Pays.text = Local.Get("Country");
        }
    }

    /// <summary>
    /// Draws an immediate-mode overlay with session, device and service states plus test buttons.
    /// It is drawn on every GUI event while showPanel is set.
    /// </summary>
    private void OnGUI()
    {
        GUIStyle btnStyle = new GUIStyle();
        btnStyle.normal.textColor = Color.black;

        if (showPanel)
        {
            // My is the running y coordinate, and each label adds 15 before drawing, so the first
            // row sits at 60. The standalone += 15 lines leave a blank row between groups.
            int My = 45;

            GUI.DrawTexture(Game.MyRect(40, 40, 720, 400), Game.instance.textureWhite);

            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "session = " + Game.instance.gameData.user.session, btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "googlePlay = " + AuthenticateInterface.instance.googlePlay, btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "uniqueIdentifier = " + NativeInterface.instance.GetAndroidID(), btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "user = " + Game.instance.gameData.user.ToString(), btnStyle);

            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "deviceModel = " + SystemInfo.deviceModel, btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "deviceName = " + SystemInfo.deviceName, btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "deviceType = " + SystemInfo.deviceType, btnStyle);
            My += 15;
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "AuthenticateInterface = " + AuthenticateInterface.status, btnStyle);
            My += 15;
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "IAPInterface = " + IAPInterface.status + " (" + IAPInterface.instance.GetInternalStatus() + ")", btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "IAPInterface.error = " + IAPInterface.instance.error, btnStyle);
            My += 15;
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "UnityAdsInterface = " + UnityAdsInterface.status, btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "UnityAdsInterface.TimeToWait = " + UnityAdsInterface.instance.TimeToWait(), btnStyle);
            My += 15;
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "GoogleCloudInterface.working = " + GoogleCloudInterface.working, btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "GoogleCloudInterface.accessToken = " + GoogleCloudInterface.accessToken, btnStyle);
            My += 15;
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "gameFlow = " + GameFlowService.instance.ToString(), btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "winByDay = " + GameFlowService.instance.RemainingWinByDay(), btnStyle);
            GUI.Label(Game.MyRect(45, My += 15, 500, 30), "directories = " + directories, btnStyle);

            // Clears every PlayerPrefs key and reloads the game data from the emptied prefs.
            if (GUI.Button(Game.MyRect(50, 365, 95, 30), "Reset Prefs"))
            {
                PlayerPrefs.DeleteAll();
                Game.instance.gameData.Load();
            }

            // Does the same reset, then gives the user a new GUID as ID and saves it.
            if (GUI.Button(Game.MyRect(150, 365, 95, 30), "Random ID"))
            {
                PlayerPrefs.DeleteAll();
                Game.instance.gameData.Load();
                Game.instance.gameData.user.ID = Guid.NewGuid().ToString();
                Game.instance.gameData.Save();
            }

            if (GUI.Button(Game.MyRect(350, 365, 95, 30), "LOAD Local"))
            {
                Debug.Log("LOAD Local");
                PlayerPrefs.SetInt("pureColor", 30);
                // Loads the local level list, installs it in Data and writes it back to its file.
                PW_ListLevels list = PW_ListLevels.LoadFile(LIST_LEVEL_TYPE.LOCAL);
                Data.instance.SetListLevels(list);
                list.SaveFile();
            }

            // A single slot shows either a button that relocks the full version or one that
            // unlocks it, depending on its current state.
            if (GameFlowService.instance.IsUnlocked(FLOW.FULL_VERSION))
            {
                if (GUI.Button(Game.MyRect(450, 365, 95, 30), "Remove FV"))
                {
                    GameFlowService.instance.Relock(FLOW.FULL_VERSION);
                }
            }
            else
            {
                if (GUI.Button(Game.MyRect(450, 365, 95, 30), "FULL VERSION"))
                {
                    GameFlowService.instance.Unlock(FLOW.FULL_VERSION, -1);
                }
            }

            // Schedules native alarm 0 or 1 with a delay argument of 30, which the labels call 30
            // seconds. The button above removes alarm 0.
            if (GUI.Button(Game.MyRect(550, 365, 95, 30), "Send Notif 0 in 30s"))
            {
                NativeInterface.instance.setAlarm(0, "Notification 0", "Click Here 0", 30);
            }

            if (GUI.Button(Game.MyRect(550, 325, 95, 30), "Remove Notif 0"))
            {
                NativeInterface.instance.removeAlarm(0);
            }

            if (GUI.Button(Game.MyRect(550, 405, 95, 30), "Send Notif 1 in 30s"))
            {
                NativeInterface.instance.setAlarm(1, "Notification 1", "Click Here 1", 30);
            }

            // Flips the stored debug flag. showPanel is forced true so the panel stays open after
            // the click.
            if (GUI.Button(Game.MyRect(650, 365, 95, 30), (Game.IsDebugMode == false) ? "Debug ON" : "Debug OFF"))
            {
                showPanel = true;
                Game.instance.gameData.debugMode = !Game.IsDebugMode;
            }
        }

        // The OPEN/CLOSE button appears for moderators, in debug mode, or while the panel is open.
        // Outside those cases, closing the panel also hides this button.
        if (Game.instance.gameData.user.IsModerator() || Game.IsDebugMode || showPanel)
        {
            if (GUI.Button(Game.MyRect(700, 40, 60, 50), (showPanel == false) ? "OPEN" : "CLOSE"))
            {
                showPanel = !showPanel;
            }
        }
    }

    public void OnClickAudio()
    {
        // The value returned by SwitchAudio decides whether the audio image shows.
        image_Audio.gameObject.SetActive(AudioInterface.instance.SwitchAudio());
    }

    public void OnClickPush()
    {
        PushInterface.instance.SwitchPush();
    }

    public void OnClickVideoSize(int videoSize)
    {
        // Stores the size in the video interface and in the videoSize pref, then Refresh updates
        // the 360/720 markers.
        YoutubeInterface.instance.videoSize = videoSize;
        PlayerPrefs.SetInt("videoSize", videoSize);
        Refresh();
    }

    public void OnClick_ClearCache()
    {
        Data.instance.ClearCache();
    }

    public void OnClick_PersonnalData()
    {
        IAPInterface.instance.ShowParentsPage();
    }

    /// <summary>
    /// Shows the personal data panel and hides the button that opens it.
    /// </summary>
    public void ShowPersonnalData()
    {
        gameObject_personnalData.SetActive(true);
        gameObject_buttonPersonnalData.SetActive(false);
    }
}
