/*
 * Shows tutorial slides one page at a time, refreshing the visible slide, the buttons, a localized
 * tip and a page counter from the page index on every frame. Init reads two optional flags from
 * the state's extra arguments. Next and Previous move the index, and stepping past either end
 * leaves the state. Past the last slide it records that the tutorial was seen, then goes to
 * photo-source selection or the local level list. Before the first slide it returns to the main
 * menu. With the second flag set, each frame checks for local levels and switches to the local
 * list once any exist.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

public class StateBuildSlides : StateProcess
{
	int page;
	public GameObject[] Slides;
	public Text text_tip;
	public Text text_page;
	public GameObject GameObject_button_Next;
	public GameObject GameObject_button_Previous;
	public GameObject GameObject_button_Back;

	bool takePictureNow;
	bool checkLocalLevel;
	public override void Init()
	{
		page = 0; 
		// A missing extra counts as false; an extra that is not a bool throws on the unboxing
		// cast.
		takePictureNow = (extra != null) && ((bool)extra);
		checkLocalLevel = (extra2 != null) && ((bool)extra2);
	}

	// Update is called once per frame
	public void Update() 
	{
		if (Input.GetKeyDown (KeyCode.Escape)) 
			OnClickPrevious (); 

		for (int i = 0; i < Slides.Length; i++) 
		{
			GameObject slide = Slides [i];
			if (slide == null) continue;
			slide.SetActive (i == page);
		}

		// Back shows only on the first slide and Previous only on the others, so exactly one of
		// the two is visible; Next hides on the last slide.
		GameObject_button_Back.SetActive (page == 0);
		GameObject_button_Previous.SetActive (page != 0);
		GameObject_button_Next.SetActive (page != Slides.Length - 1);
		// Tips exist for pages 0 to 8 only; a higher page keeps whatever tip was set before.
		switch (page) 
		{
		case 0: text_tip.text = Local.Get("PREPARE 4 MARKERS AND A SHEET OF PAPER"); break;
		case 1: text_tip.text = Local.Get("DRAW GROUNDS AND WALLS IN BLACK"); break; 
		case 2: text_tip.text = Local.Get("DRAW PHYSIC OBJECTS IN BLUE"); break;
		case 3: text_tip.text = Local.Get("DRAW TRAMPOLINES IN GREEN"); break;
		case 4: text_tip.text = Local.Get("DRAW DANGEROUS OBJECTS IN RED"); break;
		case 5: text_tip.text = Local.Get("CAPTURE"); break;
		case 6: text_tip.text = Local.Get("PLACE PLAYER"); break;
		case 7: text_tip.text = Local.Get("PLAY"); break;
		case 8: text_tip.text = Local.Get("SHARE"); break;
		}

		// The counter is one-based: page index 2 of 9 slides reads "3/9".
		text_page.text = (page + 1) + "/" + Slides.Length;

		if (checkLocalLevel) 
		{
			PW_ListLevels res = Data.instance.FindListLevels (LIST_LEVEL_TYPE.LOCAL);
			if ((res != null) && (res.GetNumberOfLevels () > 0)) 
				Process.SetState (typeof(StateListLevelsLocal)); 
		}

		GameFlowService.instance.HideStats ();
	}

	public override void Exit()
	{
	}

	public void OnClickNext()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		page++;
		if (page == Slides.Length) 
		{
			PlayerPrefs.SetInt ("seeTuto", 1); 
			if (takePictureNow) 
				Process.SetState (typeof(StateBuildSelectSource));
			else
				Process.SetState(typeof(StateListLevelsLocal), LIST_LEVEL_TYPE.LOCAL);
		}
	}

	public void OnClickPrevious()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		page--;
		if (page < 0) 
			OnClickClose ();
	}

	public void OnClickClose()
	{
		Process.SetState (typeof(StateMainMenu));
	}
}
