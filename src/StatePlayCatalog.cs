/*
 * Catalog menu state that sends the player to cloud level lists, the unrated screen or a name
 * search. Init pops the buttons in and styles the medium and hard entries from GameFlowService
 * unlock status. An entry shows its "new" marker while unlocked and no PlayerPrefs key named after
 * its FLOW value exists. Opening an unlocked flow writes that key, so the marker is gone the next
 * time Init runs. Each click handler plays a sound and calls Process.SetState, and locked flows
 * shake their lock and open the unlock dialog instead.
 */
using UnityEngine;
using UnityEngine.UI;



public class StatePlayCatalog : StateProcess
{
    public GameObject buttonEasy;
    public GameObject buttonNormal;
    public GameObject buttonHard;
    public GameObject buttonTop;
    public GameObject buttonUnrated;
    public GameObject buttonSearch;

    public GameObject go_Bandeau;

    public GameObject go_messageBox;
    public InputField input_levelName;

    public Image flowMediumImage0;
    public Image flowMediumImage1;
    public Text  flowMediumText;
    public Text  flowMediumLockText;
    public GameObject flowMediumLock;
    public GameObject flowMediumLockNew;

    public Image flowHardImage0;
    public Image flowHardImage1;
    public Text  flowHardText;
    public Text  flowHardLockText;
    public GameObject flowHardLock;
    public GameObject flowHardLockNew;

    public override void Init()
    {
        // Scale is reset to one before each ScaleFrom so the button always animates from zero to
        // full size. Each duration is drawn from 0.2 to 1.5 seconds, so the buttons appear at
        // staggered times.
        buttonEasy.transform.localScale = Vector3.one;
        iTween.ScaleFrom(buttonEasy, Vector3.zero, Random.Range(0.2f, 1.5f));
        buttonNormal.transform.localScale = Vector3.one;
        iTween.ScaleFrom(buttonNormal, Vector3.zero, Random.Range(0.2f, 1.5f));
        buttonHard.transform.localScale = Vector3.one;
        iTween.ScaleFrom(buttonHard, Vector3.zero, Random.Range(0.2f, 1.5f));
        buttonTop.transform.localScale = Vector3.one;
        iTween.ScaleFrom(buttonTop, Vector3.zero, Random.Range(0.2f, 1.5f));
        buttonUnrated.transform.localScale = Vector3.one;
        iTween.ScaleFrom(buttonUnrated, Vector3.zero, Random.Range(0.2f, 1.5f));
        buttonSearch.transform.localScale = Vector3.one;
        iTween.ScaleFrom(buttonSearch, Vector3.zero, Random.Range(0.2f, 1.5f));
        go_Bandeau.transform.localScale = Vector3.one;
        // The banner grows from Vector3.up, which is zero width and depth at full height, over one
        // second.
        iTween.ScaleFrom(go_Bandeau, Vector3.up, 1f);

        // The search box starts hidden each time the state is entered, and only OnClickOpenSearch
        // shows it again.
        go_messageBox.SetActive(false);

        bool flowMediumUnlock = GameFlowService.instance.IsUnlocked( FLOW.NORMAL);

        // The marker needs both conditions, so a locked flow never shows it. OnClickNormal creates
        // the key the first time it opens the flow.
        bool flowMediumNew = false;
        if (flowMediumUnlock &&
            !PlayerPrefs.HasKey(FLOW.NORMAL.ToString()))
        {
            flowMediumNew = true;
        }

        // A locked entry draws both images and the label in orange at 0.33 alpha. An unlocked
        // entry draws its first image white and the rest in full orange.
        Color tempC = Game.instance.PW_Orange;
        tempC.a = 0.33f;
        flowMediumImage0.color  = flowMediumUnlock ? Color.white : tempC;
        flowMediumImage1.color  = flowMediumUnlock ? Game.instance.PW_Orange : tempC;
        flowMediumText.color    = flowMediumUnlock ? Game.instance.PW_Orange : tempC;
        flowMediumLock.SetActive(!flowMediumUnlock );
        // The "0%" format turns a fraction into a whole percent, e.g. 0.75 shows as "75%". Above
        // 1.0 RestoreUnlockSeason is called, but the label still shows the raw value, e.g. 1.2
        // becomes "120%".
        float flowMediumLockPercent = GameFlowService.instance.PercentTo( 4, 1, 3, 1);
        if ( flowMediumLockPercent > 1.0f)
        {
            GameFlowService.instance.RestoreUnlockSeason();
        }
        flowMediumLockText.text = flowMediumLockPercent.ToString("0%");
        flowMediumLockNew.SetActive(flowMediumNew);

        // The hard entry repeats the medium steps with red and a first PercentTo argument of 5
        // instead of 4.
        bool flowHardUnlock = GameFlowService.instance.IsUnlocked( FLOW.HARD);

        bool flowHardNew = false;
        if (flowHardUnlock &&
            !PlayerPrefs.HasKey(FLOW.HARD.ToString()))
        {
            flowHardNew = true;
        }

        tempC = Game.instance.PW_Red;
        tempC.a = 0.33f;
        flowHardImage0.color  = flowHardUnlock ? Color.white : tempC;
        flowHardImage1.color  = flowHardUnlock ? Game.instance.PW_Red : tempC;
        flowHardText.color    = flowHardUnlock ? Game.instance.PW_Red : tempC;
        flowHardLock.SetActive(!flowHardUnlock );
        float flowHardLockPercent = GameFlowService.instance.PercentTo( 5, 1, 3, 1);
        if ( flowHardLockPercent > 1.0f)
        {
            GameFlowService.instance.RestoreUnlockSeason();
        }
        flowHardLockText.text = flowHardLockPercent.ToString("0%");
        flowHardLockNew.SetActive(flowHardNew);
    }

    public void Refresh()
    {
    }

    // Update is called once per frame
    public void Update()
    {
        // Pressing Escape does the same as the close button, including the backward sound.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnClickClose();
        }
    }

    public override void Exit()
    {
    }

    //
    // Click bindings
    //

    public void OnClickClose()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
        Process.SetState(typeof(StatePlayMenu));
    }

    public void OnClickEasy()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        Process.SetState(typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.CLOUD_EASY);
    }

    public void OnClickNormal()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

        // The unlock is checked again at click time instead of reusing the value read in Init.
        if ( !GameFlowService.instance.IsUnlocked( FLOW.NORMAL))
        {
            Game.Shake(flowMediumLock);
            GameFlowService.instance.OpenUnlockDialog( FLOW.NORMAL);
        }
        else
        {
            // Only the key's presence is read back, through HasKey in Init. The stored number is a
            // random int from 1 to 199, since the int Range maximum is exclusive.
            PlayerPrefs.SetInt( FLOW.NORMAL.ToString(), Random.Range( 1, 200));
            Process.SetState(typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.CLOUD_NORMAL);
        }
    }

    public void OnClickHard()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

        if ( !GameFlowService.instance.IsUnlocked( FLOW.HARD))
        {
            Game.Shake(flowHardLock);
            GameFlowService.instance.OpenUnlockDialog( FLOW.HARD);
        }
        else
        {
            PlayerPrefs.SetInt( FLOW.HARD.ToString(), Random.Range( 1, 200));
            Process.SetState(typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.CLOUD_HARD);
        }
    }

    public void OnClickTop()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        Process.SetState(typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.CLOUD_TOP);
    }

    public void OnClickUnrated()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        Process.SetState(typeof(StateUnratedLevel));

    }

    public void OnClickOpenSearch()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        Game.Punch(go_messageBox);
        // Punch is started before the box is activated, and the box then stays open until the
        // state is left.
        go_messageBox.SetActive(true);
    }

    public void OnClickSearch()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        // The name needs at least three characters and must not equal the literal "Name".
        // Otherwise only the sound plays and the state stays, e.g. "ab" does nothing.
        if (input_levelName.text.Length > 2 && input_levelName.text != "Name")
        {
            Process.SetState(typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.SEARCH, input_levelName.text);
        }
    }
}
