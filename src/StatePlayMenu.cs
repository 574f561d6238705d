/*
 * Shows the play menu. Init pops in the buttons with random-length scale tweens and shows the
 * catalog entry locked or unlocked, with a progress percent and a new badge. The buttons and
 * Escape switch to other states.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatePlayMenu : StateProcess
{
	public GameObject catalogButton = null;
	public GameObject aventureButton = null;
	public GameObject buttonFavorites = null;
	public GameObject go_Bandeau = null;
	
	public Image flowBuildImage0 = null;
	public Image flowBuildImage1 = null;
	public Text flowBuildTitle = null;
	public GameObject flowBuildLock = null;
	public GameObject flowBuildLockNew = null;
	public Text flowBuildText = null;

	public override void Init()
	{
		catalogButton.transform.localScale = Vector3.one;
		iTween.ScaleFrom(catalogButton, Vector3.zero, Random.Range(0.2f, 1.5f));

		aventureButton.transform.localScale = Vector3.one;
		iTween.ScaleFrom(aventureButton, Vector3.zero, Random.Range(0.2f, 1.5f));

		buttonFavorites.transform.localScale = Vector3.one;
		iTween.ScaleFrom(buttonFavorites, Vector3.zero, Random.Range(0.2f, 1.5f));

		go_Bandeau.transform.localScale = Vector3.one;
		iTween.ScaleFrom(go_Bandeau, Vector3.up, 1);
		
		bool unlock = GameFlowService.instance.IsUnlocked(FLOW.EASY);

		bool firstTimeUnlock = false;
		// The badge shows while the catalog is unlocked but its PlayerPrefs key was never written;
		// OnClickPlayCatalog writes it, so the badge lasts until the first catalog visit.
		if (unlock && (!PlayerPrefs.HasKey(FLOW.EASY.ToString())))
		{
			firstTimeUnlock = true;
		}

		Color currentColor = Game.instance.PW_Green;
		currentColor.a = 0.33f;
		flowBuildImage0.color = unlock ? Color.white : currentColor;
		flowBuildImage1.color = unlock ? Game.instance.PW_Green : currentColor;
		flowBuildTitle.color = unlock ? Game.instance.PW_Green : currentColor;
		flowBuildLock.SetActive(!unlock);
		buttonFavorites.SetActive(unlock);

		// The progress ratio is shown as a percent, so 0.42 becomes "42%"; above 1 the unlock
		// season is restored first.
		float percent = GameFlowService.instance.PercentTo(3, 1, 1, 1);
		if (percent > 1.0f)
		{
			GameFlowService.instance.RestoreUnlockSeason();
		}
		flowBuildText.text = percent.ToString("0%");

		flowBuildLockNew.SetActive(firstTimeUnlock);

        Data.instance.CleanMemory();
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

	public void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		Process.SetState(typeof(StateMainMenu));
	}

	public void OnClickPlayCampaign()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Process.SetState(typeof(StateListLevelsCampaign));
	}
	
	public void OnClickPlayCatalog()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		if (!GameFlowService.instance.IsUnlocked(FLOW.EASY))
		{
			Game.Shake(flowBuildLock);
			GameFlowService.instance.OpenUnlockDialog(FLOW.EASY);
			return;
		}

		// Only the key's presence is read in this file, through HasKey in Init.
		PlayerPrefs.SetInt(FLOW.EASY.ToString(), Random.Range(1, 200));
		Process.SetState(typeof(StatePlayCatalog));
	}

	public void OnClickFavorites()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Process.SetState(typeof(StateListLevelsCloud), LIST_LEVEL_TYPE.CLOUD_FAVORITES, 0);
	}
}
