/*
 * Lets the player choose where a scenario's image comes from: a native photo, the in-app camera
 * state, drawing, or the gallery. Init uses the Scenario passed in extra, or creates a new one
 * when extra is null. RefreshLock sets the lock and draw widgets and runs again whenever
 * GameFlowService raises refreshRequest. The native pickers show a black overlay until OnGetImage,
 * which on success stores the filename and moves to the cropper.
 */
using UnityEngine;

public class StateBuildSelectSource : StateProcess
{
	private Scenario scenario = null;

	public GameObject go_Bandeau = null;
	public GameObject go_Locked = null;
	public GameObject go_Draw = null;
	public GameObject go_BlackOverlay = null;
	private string[] filePaths;

	public override void Init()
	{   
		if (extra == null) {			
			scenario = new Scenario ();
		}
		else {
			scenario = extra as Scenario;
		}
		go_Bandeau.transform.localScale = Vector3.one;
		iTween.ScaleFrom(go_Bandeau, Vector3.up, 1.0f);
		RefreshLock ();
		go_BlackOverlay.SetActive (false);
		GameFlowService.instance.ShowStats (-1);
	}
	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnClickClose ();
		}
		if (GameFlowService.instance.refreshRequest) {
			// The flag is cleared before refreshing, so each request causes one refresh.
			GameFlowService.instance.refreshRequest = false;
			RefreshLock ();
		}
	}

	private void RefreshLock() {
		if (GameFlowService.instance.IsUnlocked (FLOW.DRAW)) {
			go_Locked.SetActive (false);
		} else {
			go_Locked.SetActive (true);
		}
		// Drawing is hidden for BACKSCREEN scenarios. Otherwise it shows when unlocked or with
		// more than 2 diamonds; for example, 2 diamonds while locked hides it.
		if (scenario.status == Scenario.STATUS.BACKSCREEN) {
			go_Draw.SetActive (false);
		} else if (GameFlowService.instance.IsUnlocked(FLOW.DRAW) || (GameFlowService.instance.GetDiamonds () > 2)) {
			go_Draw.SetActive (true);
		} else {
			go_Draw.SetActive (false);
		}
	}
	public override void Exit()
	{
		
		go_BlackOverlay.SetActive (false);
	}
	/// <summary>
	/// The overlay is hidden whatever the result; on failure the player stays on this screen.
	/// </summary>
	void OnGetImage(bool success, string filename)
	{
		if (success) {
			scenario.filename = filename;
			Process.SetState (typeof(StateBuildCropper), scenario);
		}
		go_BlackOverlay.SetActive (false);
	}
		

	public void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		// With no level attached, the local list is loaded to choose a destination: the levels
		// list if it holds at least one level, otherwise the main menu.
		if (scenario.level == null) {
			PW_ListLevels listLevels = Data.instance.LoadListLevels (LIST_LEVEL_TYPE.LOCAL, false);
			if ((listLevels != null) && (listLevels.GetNumberOfLevels () > 0)) {
				Process.SetState (typeof(StateListLevelsLocal), LIST_LEVEL_TYPE.LOCAL);	
			} else {
				Process.SetState (typeof(StateMainMenu));
			}
		} else {
			Debug.Log ("scenario.level != null");
			Process.SetState (typeof(StateBuildSetup), scenario.level);
		}

	}
	public void OnClickPhoto()
	{		
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		go_BlackOverlay.SetActive (true);
		NativeInterface.instance.TakePhoto (OnGetImage);
	}
	public void OnClickPhotoUnity()
	{		
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		// The state changes only when the permission call returns true.
		if (NativeInterface.instance.AutorizeCameraPermissions(true)) {
			Process.SetState (typeof(StateBuildTakePicture), scenario);
		}
	}
	public void OnClickDraw()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		// Draw can be visible while locked (more than 2 diamonds), in which case the click opens
		// the unlock dialog instead.
		if (GameFlowService.instance.IsUnlocked (FLOW.DRAW)) {
			Process.SetState (typeof(StateDraw), scenario);
		} else {
			GameFlowService.instance.OpenUnlockDialog (FLOW.DRAW);
		}
	}
	public void OnClickGalery()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		go_BlackOverlay.SetActive (true);
		NativeInterface.instance.PickImage (OnGetImage);
	}

}
