/*
 * Startup state. It loads the campaign level list, animates the two buttons in, and switches
 * straight to the main menu. The connect buttons and an authenticated status also lead to the main
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StateInit : StateProcess
{
    public GameObject manualButton;
    public GameObject playButton;

    public override void Init()
    {
        Data.instance.LoadListLevels(LIST_LEVEL_TYPE.CAMPAIGN, false);
        playButton.transform.localScale = Vector3.one;
        // Each button grows from zero over a random 0.2 to 1.5 seconds. The scale is set to one
        // first so ScaleFrom ends at full size.
        iTween.ScaleFrom(playButton, Vector3.zero, UnityEngine.Random.Range(0.2f, 1.5f));
        manualButton.transform.localScale = Vector3.one;
        iTween.ScaleFrom(manualButton, Vector3.zero, UnityEngine.Random.Range(0.2f, 1.5f));

        GameFlowService.instance.HideStats();

        Scenario preScen = new Scenario();
        preScen.filename = "/storage/sdcard0/Android/data/com.obvimex.draw.your.game/files/photo5775.png";

        // Both branches go to the main menu. Without a stored userID key, the Google Play flag is
        // turned off first.
        if (PlayerPrefs.HasKey("userID"))
        {
            Process.SetState(typeof(StateMainMenu));
        }
        else
        {
            AuthenticateInterface.instance.googlePlay = false;
            Process.SetState(typeof(StateMainMenu));
        }
    }

    public void OnClickManualConnect()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        // The two connect buttons differ only in the Google Play flag they set before leaving.
        AuthenticateInterface.instance.googlePlay = false;
        Process.SetState(typeof(StateMainMenu));
    }

    public void OnClickPlayConnect()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        AuthenticateInterface.instance.googlePlay = true;
        Process.SetState(typeof(StateMainMenu));
    }

    public void Update()
    {
        // Escape quits the application.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnClickClose();
        }
        // An authenticated status also switches to the main menu.
        if (AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED)
        {
            Process.SetState(typeof(StateMainMenu));
        }
    }

    public void FixedUpdate()
    {
        // Resizes the background sprite on every fixed step while a resizer instance exists.
        if (ResizeSpriteToScreen.instance != null)
        {
            ResizeSpriteToScreen.instance.ResizeSprite();
        }
    }

    public override void Exit()
    {
    }
    public void OnClickClose()
    {
        Application.Quit();
    }
}
