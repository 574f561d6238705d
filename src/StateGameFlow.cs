/*
 * Shows the game-flow stats on entry, calling ShowStats with -1, and returns to the main menu on
 * the close button or Escape.
 */
using UnityEngine;
using UnityEngine.UI;

public class StateGameFlow : StateProcess
{
    public override void Init()
    {
        GameFlowService.instance.ShowStats(-1);
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnClickClose();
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
}
