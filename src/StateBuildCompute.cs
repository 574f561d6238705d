using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns the scenario's picture into a page of its level, one processing step per frame, then
/// saves the level and opens the editor on it.
/// </summary>
public class StateBuildCompute : StateProcess
{
	public Text text_Progress;
	public Slider slider_Progress;
	public Text text_Message;

	private bool debug = false;

	Scenario scenario;
	PW_Level level;
	PW_Page page;
	PW_LevelProcessing levelProcessing;

	/// <summary>
	/// The level and the page are remembered as made here, so leaving before DONE takes back only
	/// what this screen added.
	/// </summary>
	bool newLevel;
	bool newPage;

	/// <summary>
	/// Time.time when the error was shown, or -1. The message stays for ERROR_TIME seconds before
	/// the source screen comes back.
	/// </summary>
	float errorTime;
	const float ERROR_TIME = 2f;

	public override void Init()
	{
		scenario = extra as Scenario;
		levelProcessing = null;
		errorTime = -1;

		if(scenario == null)
		{
			Debug.LogError("No extra scenario");
			Process.SetState(typeof(StateMainMenu));
			return;
		}
		if(debug)
			Debug.Log("Compute " + scenario.filename);

		// A backscreen picture is not computed: it goes on the scenario's page as it is, the same
		// way the cropper sets it, and the editor comes back.
		if(scenario.status == Scenario.STATUS.BACKSCREEN)
		{
			Texture2D texture = new Texture2D(4, 4);
			texture.LoadImage(System.IO.File.ReadAllBytes(scenario.filename));
			scenario.page.backscreenUrl = scenario.filename;
			scenario.page.backscreenType = PW_Page.BACKSCREEN_TYPE._CUSTOM;
			scenario.page.backscreenColor = PW_Color.white;
			scenario.page.SetBackscreen(texture);
			scenario.status = Scenario.STATUS.NONE;
			Process.SetState(typeof(StateBuildSetup), scenario.level);
			return;
		}

		// Without a level a new local one is started; without a page one is added after the
		// level's last page. A given page that was never computed (a new drawing's) counts as
		// added here.
		level = scenario.level;
		newLevel = (level == null);
		if(newLevel)
			level = new PW_Level(LIST_LEVEL_TYPE.LOCAL);
		page = scenario.page;
		newPage = (page == null || page.backgroundUrl == null);
		if(page == null)
			page = level.NewPage();

		levelProcessing = new PW_LevelProcessing(level, page, scenario.filename);
		levelProcessing.Start();

		slider_Progress.value = 0;
		text_Progress.text = "0%";
		text_Message.text = Local.Get("LOADING IN PROGRESS");
	}

	public void Update()
	{
		if(errorTime >= 0)
		{
			if(Time.time - errorTime > ERROR_TIME)
				Process.SetState(typeof(StateBuildSelectSource), scenario);
			return;
		}

		if(levelProcessing == null)
			return;

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Process.SetState(typeof(StateBuildSelectSource), scenario);
			return;
		}

		levelProcessing.Compute();
		slider_Progress.value = levelProcessing.progress;
		text_Progress.text = ((int)(100 * levelProcessing.progress)) + "%";
		if(Game.IsDebugMode)
			text_Message.text = levelProcessing.step.ToString().ToLower();

		switch(levelProcessing.step)
		{
		// The processor waits here for its caller; the shapes found are taken as they are.
		case PW_LevelProcessing.STEP.PARSE_COLOR_DONE:
			levelProcessing.step = PW_LevelProcessing.STEP.COMPUTE_MESHES;
			break;

		case PW_LevelProcessing.STEP.DONE:
			Done();
			break;

		case PW_LevelProcessing.STEP.ERROR:
			Debug.LogError("Compute failed: " + levelProcessing.error);
			text_Message.text = Local.Get("Cannot compute this picture");
			errorTime = Time.time;
			break;
		}
	}

	/// <summary>
	/// The processor's meshes are cleared before the editor opens, since the editor builds its own
	/// with 3D colliders. The level is then saved and added to the local list.
	/// </summary>
	void Done()
	{
		levelProcessing = null;
		scenario.level = level;

		level.ClearMeshes();
		level.createdAt = System.DateTime.Now;
		level.updatedAt = System.DateTime.Now;
		level.SaveAll();
		Data.instance.AddNewLevel(level, LIST_LEVEL_TYPE.LOCAL);
		Data.instance.Save(LIST_LEVEL_TYPE.LOCAL);

		Process.SetState(typeof(StateBuildSetup), level);
	}

	/// <summary>
	/// Exit runs before the next screen's Init, so a screen left before DONE gets the scenario
	/// back as it came in: a page added here is removed, a page given in loses the half-computed
	/// data so its saved files are read again, and a level started here is dropped.
	/// </summary>
	public override void Exit()
	{
		if(levelProcessing != null)
		{
			if(newPage)
			{
				level.RemovePage(page);
				scenario.page = null;
			}
			else
			{
				page.ClearData();
			}
			if(newLevel)
				scenario.level = null;
		}
		levelProcessing = null;
		errorTime = -1;
		scenario = null;
		level = null;
		page = null;
	}
}
