/*
 * Runs the screen that publishes a built level, driven by the uploadingLevel state. Init takes the
 * level from extra, resets the dialogs and starts in READY_TO_PUBLISH. FixedUpdate re-applies
 * widget visibility and texts for the current state on every fixed step, so the handlers only need
 * to change the state value. The publish path goes from OnClickPublish to the confirmation dialog,
 * then OnClickPublishYES and DoPublish, which starts the upload coroutine and sets
 * PUBLISH_IN_PROGRESS. OnSaveLevelOnParseResult then sets PUBLISH_OK or PUBLISH_FAILED. A level
 * with no recorded runs is first sent to StatePlayLevel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using UnityEngine.Networking;

public class StateBuildPublish : StateProcess
{
	/// <summary>
	/// Set only in Init; FixedUpdate and every handler dereference it, so they rely on Init having
	/// found a PW_Level.
	/// </summary>
	private PW_Level level = null;
	public GameObject gameObject_publishDialog = null;
	public GameObject gameObject_shareDialog = null;
	public GameObject gameObject_greyed = null;
	public GameObject button_publish = null;
	public GameObject button_OK = null;
	public GameObject tips_needFinished = null;
	public GameObject gameObject_thumb = null;
	public Transform iconLoading = null;
	public Text text_Share = null;
	public Text text_Publish = null;
	public enum State
	{
		READY_TO_PUBLISH,
		PUBLISH_IN_PROGRESS,
		PUBLISH_OK ,
		PUBLISH_FAILED
	};
	/// <summary>
	/// Current publish phase, read by FixedUpdate every fixed step; assigning it is enough to
	/// switch the visible UI.
	/// </summary>
	public State uploadingLevel = State.READY_TO_PUBLISH;
	public RawImage rawImage_thumb = null;
	public Text text_tip = null;
	public GameObject go_Bandeau = null;

	public override void Init()
	{   
		
		// The as cast yields null for a null extra or any other type, and the screen then leaves
		// for the main menu before touching any widget.
		level = extra as PW_Level;
		if (level == null)
		{
			Process.SetState (typeof(StateMainMenu));
			return;
		}

		level.ClearMeshes ();
		level.LoadThumb (rawImage_thumb);
		foreach (PW_Page page in level.pages) {
			page.getLevelBackscreenData ();
		}
		uploadingLevel = State.READY_TO_PUBLISH;
		gameObject_publishDialog.SetActive (false);
		gameObject_shareDialog.SetActive (false);
		gameObject_greyed.SetActive (false);
		// Scale is reset first so ScaleFrom always animates from Vector3.up (x and z at zero) back
		// to full size over one second.
		go_Bandeau.transform.localScale = Vector3.one;
		iTween.ScaleFrom(go_Bandeau, Vector3.up, 1.0f);


		text_Share.text = Local.Get("Share with my buddy");
		text_Publish.text = Local.Get("PUBLISH YOUR WORLD?");
	}
	public void FixedUpdate()
	{
		switch(uploadingLevel)
		{
		case State.READY_TO_PUBLISH:
			gameObject_thumb.SetActive (true);
			button_OK.gameObject.SetActive (true);
			// The warning shows only for a level with no runs when the user is not an admin.
			tips_needFinished.SetActive ((level.runs <= 0) && (Game.instance.gameData.user.role != USER_ROLE.ADMIN));
			// Publishing needs an authenticated user and at least one shape of any type in the
			// level.
			button_publish.SetActive ((AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED) && (level.GetNumberOfShape(PW_Shape.SHAPE_TYPE.ALL) > 0));
			text_tip.text = Local.Get("PUBLISH YOUR WORLD?");
			iconLoading.gameObject.SetActive (false);
			gameObject_shareDialog.SetActive (false);
			break;
		case State.PUBLISH_IN_PROGRESS:
			gameObject_thumb.SetActive (true);
			text_tip.text = Local.Get("PUBLISH");
			button_OK.gameObject.SetActive (false);
			tips_needFinished.SetActive (false);
			button_publish.SetActive (false);
			iconLoading.gameObject.SetActive (true);
			// Turns the spinner 2 degrees about z per fixed step; at 50 fixed steps per second
			// that is 100 degrees per second.
			iconLoading.Rotate(Vector3.forward, 2f);
			gameObject_shareDialog.SetActive (false);
			break;
		case State.PUBLISH_OK:
			gameObject_thumb.SetActive (false);
			text_tip.text = Local.Get("UPLOAD SUCCEDED!") + "\n\n" + Local.Get("Your world has been successfully uploaded to the servers.");
			button_OK.gameObject.SetActive (true);
			button_publish.SetActive (false);
			tips_needFinished.SetActive (false);
			iconLoading.gameObject.SetActive (false);
			gameObject_shareDialog.SetActive (true);
			gameObject_greyed.SetActive (true);
			break;
		// Unlike the other states, this one leaves the share dialog, the greyed overlay and the
		// needFinished tip as they were.
		case State.PUBLISH_FAILED:
			gameObject_thumb.SetActive (true);
			text_tip.text = Local.Get ("Upload Failed");
			button_OK.gameObject.SetActive (true);
			button_publish.SetActive ((AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED) && (level.GetNumberOfShape(PW_Shape.SHAPE_TYPE.ALL) > 0));
			iconLoading.gameObject.SetActive (false);
			break;
		}
	}
	public override void Exit()
	{
		
	}
	/// <summary>
	/// On success the level is marked UNTESTED, the local list is saved and the level data is
	/// cleared. On failure the level returns to LOCAL, and FixedUpdate re-offers the publish
	/// button.
	/// </summary>
	public void OnSaveLevelOnParseResult(PWEvent evt)
	{
		if (evt.success) {
			level.status = PW_Level.STATUS.UNTESTED;
			Data.instance.Save (LIST_LEVEL_TYPE.LOCAL);
			level.ClearData ();
			uploadingLevel = State.PUBLISH_OK;
		} else {
			level.status = PW_Level.STATUS.LOCAL;
			uploadingLevel = State.PUBLISH_FAILED;
		}
	}
	public void OnClickPublish()
	{	
		// A level must have been played at least once; otherwise it goes to play mode with this
		// state's type passed along.
		if (level.runs > 0)
		{
			gameObject_greyed.SetActive (true);
			gameObject_publishDialog.SetActive (true);
			Game.Punch(gameObject_publishDialog);
		}
		else {
			Process.SetState (typeof(StatePlayLevel), level, typeof(StateBuildPublish));
		}
	}
	public void OnClickPublishYES()
	{
		// Without the FULL_VERSION unlock, both overlays close and the unlock dialog opens for
		// PUBLISH instead.
		if (GameFlowService.instance.IsUnlocked(FLOW.FULL_VERSION)) {
			DoPublish ();
		} else {
			gameObject_publishDialog.SetActive (false);
			gameObject_greyed.SetActive (false);
			GameFlowService.instance.OpenUnlockDialog (FLOW.PUBLISH);
		}
	}
	public void DoPublish()
	{
		gameObject_publishDialog.SetActive (false);
		// The guard blocks a second upload while one is in progress or after a success. The
		// coroutine runs on Game.instance, not on this component.
		if ((uploadingLevel == State.READY_TO_PUBLISH) || (uploadingLevel == State.PUBLISH_FAILED))  
		{
			uploadingLevel = State.PUBLISH_IN_PROGRESS;
			Game.instance.StartCoroutine(GoogleCloudInterface.instance.PublishLevel(level, true));
			gameObject_greyed.SetActive (false);
		}
	}
	public void OnClickPublishNO()
	{
		gameObject_publishDialog.SetActive (false);
		gameObject_greyed.SetActive (false);
	}
	/// <summary>
	/// The success flag is ignored; both outcomes go to the local levels list.
	/// </summary>
	public void OnActionShareCallback(bool success)
	{
		Process.SetState (typeof(StateListLevelsLocal));
	}
	public void OnClickShareNO()
	{
		OnClickOK ();
	}
	public void OnClickClose()
	{		
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		Process.SetState (typeof(StateBuildSetup), level);
	}
	public void OnClickOK()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);

		level.ClearData ();
		Process.SetState (typeof(StateListLevelsLocal));
	}
	public void OnClickShareOK()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		NativeInterface.instance.Share (level, true);
		level.ClearData ();
		Process.SetState (typeof(StateListLevelsLocal));
	}
	/// <summary>
	/// Closing the overlays does not change uploadingLevel, so in PUBLISH_OK the next FixedUpdate
	/// shows the share dialog and greyed overlay again.
	/// </summary>
	public void OnClickGreyed()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		gameObject_publishDialog.SetActive (false);
		gameObject_shareDialog.SetActive (false);
		gameObject_greyed.SetActive (false);
	}
}
