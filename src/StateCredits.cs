/*
 * Runs the credits screen. It shows version text, toggles a terms panel and a thanks dialog, and
 * opens a mail draft. A hidden tap sequence across the icon and the title turns on debug mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StateCredits : StateProcess
{
    public Text textVersion;
    public GameObject gameObject_iconLandador;
    public GameObject gameObject_mail;
    public GameObject TOS;

    public GameObject dialog_specialThanks;

    public Text textPresentation;
    public Text textThanks;

    /// <summary>
    /// Counts alternating taps for the debug sequence. The icon moves it from even to odd and the
    /// title from odd to even; a tap out of turn resets it to 0.
    /// </summary>
    int x = 0;

    public override void Init()
    {
        textPresentation.text = Local.Get("Presentation");
        textThanks.text = Local.Get("Thanks");

        TOS.SetActive(false);
        // The version line holds the bundle version, then the compile time on a second line with
        // the user's session.
        textVersion.text = "Version " + CurrentBundleVersion.version + "\n" + CurrentBundleVersion.compileTime + " (" + Game.instance.gameData.user.session + ") ";

        dialog_specialThanks.SetActive(false);
        GameFlowService.instance.HideStats();
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes the terms panel first and leaves the screen only when that panel is
            // hidden.
            if (TOS.activeInHierarchy == true)
            {
                OnClickTOS();
            }
            else
            {
                OnClickClose();
            }
        }
    }

    public override void Exit()
    {
    }

    public void OnGUI()
    {        
    }

    public void OnClickClose()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
        Process.SetState(typeof(StateMainMenu));
    }

    public void OnClickTOS()
    {
        GoogleAnalytics.LogEvent("Click", "TermsOfServices", string.Empty);

        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_00_BOUNCE_ITEM);
        TOS.SetActive(!TOS.activeInHierarchy);
    }

    public void OnClickMail()
    {
        GoogleAnalytics.LogEvent("Click", "Mail", string.Empty);

        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        String to = "contact@studio.example";
        String subject = "Draw Your Game";
        // The body starts with the user ID and device model. %0A, %2C and %0D are the
        // percent-encoded line feed, comma and carriage return for the mailto link.
        String body = Game.instance.gameData.user.ID + " (" + SystemInfo.deviceModel + ")%0AHi%2C%0D";

        Application.OpenURL("mailto:" + to + "?subject=" + subject + "&body=" + body);
    }

    public void OnClickLandador()
    {
        GoogleAnalytics.LogEvent("Click", "Site Landador", string.Empty);

        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
        iTween.ShakeScale(gameObject_iconLandador, 1.0f * new Vector3(1, 1, 1), 1.0f);

        // Each tap toggles the thanks dialog, and the dialog gets a punch animation when it opens.
        dialog_specialThanks.SetActive(!dialog_specialThanks.activeInHierarchy);
        if (dialog_specialThanks.activeInHierarchy == true)
        {
            Game.Punch(dialog_specialThanks);
        }

        if (x % 2 == 0)
        {
            x++;
        }
        else
        {
            x = 0;
        }
    }

    public void OnClickTitle()
    {
        if (x % 2 == 1)
        {
            x++;
        }
        else
        {
            x = 0;
        }

        // Six icon-then-title pairs bring x to 12, the first value above 10 that the title
        // reaches. After five pairs x is 10, and one more pair sets debug mode in the game data
        // and restarts the count.
        if (x > 10)
        {
            x = 0;
            AndroidNativeFunctions.ShowToast("Debug Mode");
            AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_10_DEAD);
            Game.instance.gameData.debugMode = true;
        }
    }
}
