/*
 * Opens level building. Init records how many local levels exist and animates a banner in. The
 * buttons lead to photo-source selection, to the slides tutorial, or back to the main menu. The
 * level-list result callback moves to the local list only when the count was zero on entry and is
 * now above zero.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class StateBuildTutorial : StateProcess
{
	public GameObject go_Bandeau;
	int previousNbLevels = -1;

	public override void Init()
	{
		PW_ListLevels res = Data.instance.FindListLevels (LIST_LEVEL_TYPE.LOCAL);
		if (res != null) 
			previousNbLevels = res.GetNumberOfLevels ();
		else
			previousNbLevels = 0;
		go_Bandeau.transform.localScale = Vector3.one;
		// The banner starts from a scale of (0,1,0) and widens to full size over one second.
		iTween.ScaleFrom (go_Bandeau, Vector3.up, 1f);
	}

	// Update is called once per frame
	public void Update() 
	{
		if (Input.GetKeyDown (KeyCode.Escape)) 
			OnClickClose (); 
	}

	public override void Exit()
	{
	}

	public void OnClickClose()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		Process.SetState (typeof(StateMainMenu));
	}

	public void OnClickOK()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Process.SetState(typeof(StateBuildSelectSource));
	}

	public void OnClickTutorial()
	{
		// Passing true makes the slides go on to photo-source selection after the last one.
		Process.SetState (typeof(StateBuildSlides), true);
	}

	public void OnGetParseListLevelsResult(PWEvent evt)
	{

		if (evt.success) 
		{
			PW_ListLevels res = Data.instance.FindListLevels (LIST_LEVEL_TYPE.LOCAL);
			if ((res != null) && (previousNbLevels == 0) && (res.GetNumberOfLevels () > 0))
				Process.SetState (typeof(StateListLevelsLocal));
		} 
		else 
			Debug.LogError ("OnGetParseListLevelsResult Failed"); 
	}
}
