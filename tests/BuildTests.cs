// Jobs 9-12 and 20 through the player: my levels, a new level from a picture, the editor, drawing
// and the debug batch; and the picture processing (issues 4 and 5) as the game runs it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit tests that drive the game through a Session with typed commands ("click", "touch",
/// "input", "pick", "wait", "screen"). They assert on the shared statics Process.stateProcess,
/// Data.instance and GameFlowService.instance, and on the files written under s.dataPath, so each
/// Fact relies on its Session having set these up.
/// </summary>
public class BuildTests
{
	// ---------------------------------------------------------------- test data and helpers

	static readonly PW_Shape.SHAPE_TYPE[] OneOfEachColour = { PW_Shape.SHAPE_TYPE.BLUE, PW_Shape.SHAPE_TYPE.RED, PW_Shape.SHAPE_TYPE.GREEN, PW_Shape.SHAPE_TYPE.BLACK };

	/// <summary>White paper with a black bar, a blue disc, a green blob and a red blob (or nothing).</summary>
	static string Picture(string folder, string name = "page.png", bool drawn = true)
	{
		// Returns whatever Pictures.Save returns, which the tests pass straight to "pick" as the
		// picture's path; drawn false saves the 256-pixel picture with no Ink.
		return Pictures.Save(drawn ? Pictures.Picture(256, Ink) : Pictures.Picture(256), folder, name);
	}

	/// <summary>
	/// The tests run in order and return on the first match, so an overlapping pixel would take the
	/// earlier colour; with these centres and radii the four regions do not overlap. Green is an
	/// ellipse with half-widths 30 (sqrt 900) in x and 15 (sqrt 225) in y around (140,110).
	/// </summary>
	static Color32 Ink(int x, int y)
	{
		// The bar is 216 pixels wide and 20 high, a ratio of 10.8, which the rotation check
		// further down relies on.
		if (x >= 20 && x < 236 && y >= 30 && y < 50)
			return new Color32(0, 0, 0, 255);
		if ((x - 70) * (x - 70) + (y - 150) * (y - 150) < 25 * 25)
			return new Color32(0, 0, 255, 255);
		if ((x - 140) * (x - 140) / 900f + (y - 110) * (y - 110) / 225f < 1)
			return new Color32(0, 200, 0, 255);
		if ((x - 200) * (x - 200) / 225f + (y - 190) * (y - 190) / 600f < 1)
			return new Color32(255, 0, 0, 255);
		return new Color32(255, 255, 255, 255);
	}

	/// <summary>The typed touch on the screen point where the main camera shows a world point.</summary>
	static string Touch(Vector3 world)
	{
		// Screen points have a bottom-left origin; invariant culture keeps '.' as the decimal
		// separator whatever the machine's locale.
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		return "touch " + p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>A new player, signed in, named, asks to build: through the slides (or the list) to the sources.</summary>
	static void ToSources(Session s)
	{
		Assert.True(s.SignedIn());
		// The name typed here, Ada, is what later shows as "World Ada #1". OnClickBuild is clicked
		// again once the pseudonym is changed.
		s.Do("wait 1", "click OnClickSkipTutorial", "click OnClickBuild", "input inputField_Login Ada", "click OnClickChangePseudo", "click OnClickBuild");
		// Capped at 20 clicks so a slide deck that never advances cannot loop forever.
		for (int i = 0; i < 20 && Process.stateProcess is StateBuildSlides; i++)
			s.Do("click OnClickNext");
		// A player who already has levels lands on the list instead, and must add a level and
		// confirm to reach the sources.
		if (Process.stateProcess is StateListLevelsLocal)
			s.Do("click OnClickAddLevel", "click OnClickOK");
		// Every caller relies on starting from the source selection.
		Assert.IsType<StateBuildSelectSource>(Process.stateProcess);
	}

	/// <summary>From the sources: the gallery hands back the picture, cropped by two handles, which computes.</summary>
	static void FromGallery(Session s, string picture)
	{
		// The wait lets the picked picture arrive before the crop handles are dragged.
		s.Do("click OnClickGalery", "pick " + picture, "wait 1");
		s.Crop();
	}

	static PW_ListLevels Local()
	{
		// Reads the live in-memory list on each call, so lookups see deletions and status changes
		// at once.
		return Data.instance.FindListLevels(LIST_LEVEL_TYPE.LOCAL);
	}

	static IEnumerable<PW_Shape.SHAPE_TYPE> Types(PW_Page page)
	{
		// Sorted so comparisons ignore the order the shapes were found in.
		return page.pageData.shapes.Select(x => x.type).OrderBy(t => t);
	}

	/// <summary>
	/// Returns the first match's position, or -1 if absent; this position is the index the list's
	/// click commands take, so it is recomputed after every change.
	/// </summary>
	static int IndexOf(string name)
	{
		for (int i = 0; i < Local().GetNumberOfLevels(); i++)
			if (Local().GetLevel(i).name == name)
				return i;
		return -1;
	}

	// ---------------------------------------------------------------- the jobs

	[Fact]
	public void MyLevelsListsSyncsSharesUnpublishesAndPlays()
	{
		using (Server server = new Server())
		{
			// Owned by the same device id as the Session, so syncing brings it into this player's
			// list beside the new level.
			server.AddLevel("srv0000001", "device-of-ada", "Harbour");
			using (Session s = new Session(server, "device-of-ada"))
			{
				ToSources(s);
				FromGallery(s, Picture(s.dataPath));
				Assert.True(s.OnScreen<StateBuildSetup>(30));
				s.Do("click OnClickClose", "wait 1");

				string screen = s.Do("screen");
				Assert.Contains("screen: StateListLevelsLocal", screen);
				Assert.Contains("text: World Ada #1", screen);
				Assert.Contains("text: Harbour", screen);
				// A level synced from the server arrives as PUBLISHED.
				Assert.Equal(PW_Level.STATUS.PUBLISHED, Local().GetLevel(IndexOf("Harbour")).status);

				s.Do("click OnClickShareLevel " + IndexOf("Harbour"));
				// The shared link carries the server id.
				Assert.Contains(AndroidDevice.calls, c => c.StartsWith("share(dyg://srv0000001/"));

				// For a published level the button offers to unpublish; for a local one it offers
				// to delete (see the slot test).
				Assert.Contains("text: Unpublish?", s.Do("click OnClickUnpublishOrDeleteLevel " + IndexOf("Harbour"), "screen"));
				s.Do("click DeleteLevel", "wait 1");
				// Unpublishing marks the server copy DELETED but keeps the level locally, now
				// LOCAL.
				Assert.Equal("DELETED", server.Stored("srv0000001").status);
				Assert.Equal(PW_Level.STATUS.LOCAL, Local().GetLevel(IndexOf("Harbour")).status);

				s.Do("click OnClickPlayLevel " + IndexOf("World Ada #1"));
				Assert.True(s.OnScreen<StatePlayLevel>(10));
			}
		}
	}

	[Fact]
	public void NewLevelsFromTheGalleryAndTheInGameCameraOpenTheEditorWithThePicturesShapes()
	{
		using (Session s = new Session())
		{
			string picture = Picture(s.dataPath);
			ToSources(s);
			FromGallery(s, picture);
			Assert.True(s.OnScreen<StateBuildSetup>(30));
			PW_Level level = Local().GetLevel(0);
			// The cropped result is written beside the picked page.png with a "_crop" suffix.
			Assert.True(File.Exists(Path.Combine(s.dataPath, "page_crop.png")));
			Assert.Equal(OneOfEachColour.OrderBy(t => t), Types(level.pages[0]));
			Assert.All(level.pages[0].pageData.shapes, x => Assert.NotNull(x.gameObject));
			// The level's files keep its shapes.
			PW_Level loaded = PW_ListLevels.LoadFile(LIST_LEVEL_TYPE.LOCAL).GetLevel(0);
			Assert.Equal(level._id, loaded._id);
			// Reloading from the list file alone gives no shapes until LoadData reads the level's
			// own data.
			Assert.True(loaded.LoadData());
			// Type and point count are compared pairwise in order, so the saved shapes must come
			// back in the same sequence.
			Assert.Equal(level.pages[0].pageData.shapes.Select(x => (x.type, x.surfacePt.Count)), loaded.pages[0].pageData.shapes.Select(x => (x.type, x.surfacePt.Count)));

			// The camera's picture a quarter turn off, turned back in the cropper, the handles (where the
			// first crop left them) dragged out to the frame's corners.
			Environment.SetEnvironmentVariable("UNITY_WEBCAM_IMAGE", Pictures.Save(Pictures.Picture(256, (x, y) => Ink(y, 255 - x)), s.dataPath, "turned.png"));
			// The variable is set just before this try and cleared in finally, so later tests
			// never get this picture from the camera. Ink(y, 255 - x) turns the picture a quarter
			// turn, leaving the bar 20 wide and 216 high.
			try
			{
				s.Do("click OnClickClose", "click OnClickAddLevel", "click OnClickOK", "click OnClickPhotoUnity");
				Assert.IsType<StateBuildTakePicture>(Process.stateProcess);
				// Two handle drags, each a touch-move-release, then the crop.
				s.Do("click OnClickPhoto", "click Rotate true", "wait 1",
					"touch 252 1314", "touch 200 1400", "release", "touch 828 606", "touch 1000 300", "release", "click OnClickCrop");
				Assert.True(s.OnScreen<StateBuildSetup>(30));
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_WEBCAM_IMAGE", null);
			}
			Assert.Equal(2, Local().GetNumberOfLevels());
			PW_Level second = Local().FindLevelByName("World Ada #2");
			Assert.Equal(OneOfEachColour.OrderBy(t => t), Types(second.pages[0]));
			List<Vector2Serializer> bar = second.pages[0].pageData.shapes.Single(x => x.type == PW_Shape.SHAPE_TYPE.BLACK).surfacePt;
			// Passes only if the cropper turned the picture back: a horizontal bar spans about 216
			// in x against 20 in y, while an unturned one fails the threefold test.
			Assert.True(bar.Max(p => p.x) - bar.Min(p => p.x) > 3 * (bar.Max(p => p.y) - bar.Min(p => p.y)));
			lock (s.log)
				Assert.DoesNotContain(s.log, line => line.StartsWith("Exception"));
		}
	}

	[Fact]
	public void TheEditorChangesPagesStartZoomModeActionsBackgroundColourAndNameThenTestPlaysAndSaves()
	{
		using (Session s = new Session())
		{
			// The translate action, colour picker and paper backscreen used below need these flows
			// unlocked.
			foreach (FLOW flow in new[] { FLOW.TRANSLATE, FLOW.COLOR, FLOW.BS_PAPER })
				GameFlowService.instance.Unlock(flow, -1);
			string picture = Picture(s.dataPath);
			ToSources(s);
			FromGallery(s, picture);
			Assert.True(s.OnScreen<StateBuildSetup>(30));
			StateBuildSetup editor = (StateBuildSetup)Process.stateProcess;
			PW_Level level = Local().GetLevel(0);

			// OnClickNextMode yields MARIO_KILL_ALL_BLUE and zoom 1.5 gives the saved zoom above
			// 1.2, both checked after saving.
			s.Do("wait 2", "input inputFieldTitle Red Sea", "click OnClickNextMode", "click OnModeDestroy", "input sliderZoom 1.5", "click OnClickColorPicker true");
			// R 1, G 0.5, B 0 must come back as Color(1, 0.5, 0) both in the saved level and on
			// the camera after a restart.
			s.Do("input colorPickerSliderR 1", "input colorPickerSliderG 0.5", "input colorPickerSliderB 0", "click OnClickOverlayClose", "wait 2");

			Vector3 start = GameObject.Find("MoveButton").transform.position;
			// Dragging the move button sets the start position, saved with an x of 330 to zero
			// decimals.
			s.Do(Touch(start), Touch(start + new Vector3(30, 10, 0)), "release");

			PW_Shape blue = level.pages[0].pageData.shapes.First(x => x.type == PW_Shape.SHAPE_TYPE.BLUE);
			Vector3 rest = blue.gameObject.transform.position;
			// Tapping the blue disc selects it; the translate action moves it while previewing,
			// and closing the action must put it back exactly.
			s.Do(Touch(rest), "release", "click OnClickSetAction_Translate", "wait 1");
			Assert.NotEqual(rest, blue.gameObject.transform.position);
			s.Do("click OnClickSetAction_Close");
			Assert.Equal(rest, blue.gameObject.transform.position);
			// The fourth selector entry is the one saved as the PAPER backscreen.
			s.Do("click OnClickBacksreen", "click selectorList[3]", "click OnClickOverlayClose");

			// A page cropped on its left side only: the left middle handle dragged in cuts the blue disc away.
			s.Do("click OnClickAddPage", "click OnClickGalery", "pick " + picture, "wait 1",
				"touch 28 960", "touch 128 960", "touch 228 960", "touch 328 960", "touch 428 960", "release", "click OnClickCrop");
			Assert.True(s.OnScreen<StateBuildSetup>(30));
			Assert.Equal(2, level.GetNumberOfPages());
			// Dragging the left middle handle inward cuts off the left part of the picture, where
			// the blue disc sits (x 45 to 95).
			Assert.DoesNotContain(PW_Shape.SHAPE_TYPE.BLUE, Types(level.pages[1]));
			s.Do("wait 2");
			Vector3 page = level.pages[1].gameObject.transform.position;
			// Drags the page 40 world units to the right from a point up and left of its centre;
			// its stored x must follow to one decimal.
			s.Do(Touch(page + new Vector3(-80, 80, 0)), Touch(page + new Vector3(-40, 80, 0)), "release");
			Assert.Equal(page.x + 40, level.pages[1].position.x, 1);
			// The page's "close" child, once confirmed, removes the second page again.
			s.Do(Touch(level.pages[1].gameObject.transform.Find("close").position), "release", "click OnClickYes");
			Assert.Equal(1, level.GetNumberOfPages());

			s.Do("click OnClickPlay");
			Assert.True(s.OnScreen<StatePlayLevel>(5));
			s.Do("click OnClickClose");
			Assert.True(s.OnScreen<StateBuildSetup>(10));
			s.Do("click OnClickClose");
			Assert.True(s.OnScreen<StateListLevelsLocal>(5));

			// Loaded back from disk so the checks below see what was saved, not the objects in
			// memory.
			PW_Level saved = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.LOCAL, true).FindLevel(level._id);
			Assert.Equal("Red Sea", saved.name);
			Assert.Equal(LEVEL_MODE.MARIO_KILL_ALL_BLUE, saved.config.mode);
			Assert.Equal(330, saved.startPosition.x, 0);
			Assert.True(saved.zoom > 1.2f);
			Assert.Equal(new Color(1, 0.5f, 0), saved.color.GetColor());
			Assert.Equal(1, saved.GetNumberOfPages());
			Assert.Equal(PW_Page.BACKSCREEN_TYPE.PAPER, saved.pages[0].backscreenType);
			Assert.True(saved.LoadData());
			Assert.Equal(PW_Shape.SHAPE_ACTION.TRANSLATE, saved.pages[0].pageData.shapes.First(x => x.type == PW_Shape.SHAPE_TYPE.BLUE).action);

			// After a restart, the level's cell in my levels opens it in the editor with its zoom and colour.
			s.Restart();
			Assert.True(s.SignedIn());
			s.Do("wait 1", "click OnClickBuild", "click scrollableGameObject.0.Button_Edit");
			Assert.True(s.OnScreen<StateBuildSetup>(5));
			editor = (StateBuildSetup)Process.stateProcess;
			Assert.Equal(saved.zoom, editor.sliderZoom.value);
			Assert.Equal(new Color(1, 0.5f, 0), Game.instance.mainCamera3D.backgroundColor);
			Assert.DoesNotContain(s.log, l => l.StartsWith("Exception: "));
		}
	}

	[Fact]
	public void DrawingWithBrushesUndoZoomAndSaveComputesIntoTheEditor()
	{
		using (Session s = new Session())
		{
			GameFlowService.instance.Unlock(FLOW.DRAW, -1);
			ToSources(s);
			s.Do("click OnClickDraw");
			StateDraw draw = (StateDraw)Process.stateProcess;
			// Blank toolbar buttons cover the sheet, so each stroke starts just right of it.
			s.Do("input sizeSlider 8", "touch 60 -30", "touch -45 -30", "release");
			// The label mirrors the slider value.
			Assert.Equal("8", draw.textSlider.text);
			s.Do("click OnClickColorBlue", "touch 60 30", "touch 10 30", "release");
			// The red stroke is undone, so only the first (black) and the blue strokes remain to
			// be computed.
			s.Do("click OnClickColorRed", "touch 60 0", "touch 0 0", "release", "click OnClickUndo");
			s.Do("click OnClickMove", "click OnClickZoomIn");
			Assert.True(draw.sheet.transform.localScale.x > 1);
			s.Do("click OnClickZoomOut", "click OnClickSave", "click OnClickSaveYES");
			Assert.IsType<StateBuildSelectSource>(Process.stateProcess);
			// the saved drawing comes back on the sheet
			s.Do("click OnClickDraw", "click OnClickCompute", "click OnClickComputeYES");
			Assert.True(s.OnScreen<StateBuildSetup>(30));
			// The expected array is written in the order Types sorts them.
			Assert.Equal(new[] { PW_Shape.SHAPE_TYPE.BLUE, PW_Shape.SHAPE_TYPE.BLACK }, Types(Local().GetLevel(0).pages[0]));
		}
	}

	[Fact]
	public void TheDebugBatchTurnsEveryPngOfTheDataFolderIntoPages()
	{
		using (Session s = new Session())
		{
			Assert.True(s.OnScreen<StateMainMenu>());
			// Both files go straight into the game's data folder, which the debug batch scans for
			// PNGs.
			Picture(Game.instance.path, "first.png");
			Picture(Game.instance.path, "second.png");
			// The scene's debug button; the screen's own buttons are on-screen GUI buttons.
			s.Do("click SetNextState StateDebug");
			Rect button = Game.MyRect(0, 80, 200, 40);
			// MyRect's rectangle has a top-left origin while touches are bottom-left. If it
			// returns the rect unscaled, the centre is x 100 and y Screen.height - 100.
			s.Do("touch " + (int)(button.x + button.width / 2) + " " + (int)(Screen.height - button.y - button.height / 2), "release");

			// First waits for progress between 30% and 99%, then (next line) for the percentage to
			// disappear, up to 30.
			Assert.True(s.Until(() => System.Text.RegularExpressions.Regex.IsMatch(s.Do("screen"), "text: [3-9][0-9]%")));
			Assert.True(s.Until(() => !s.Do("screen").Contains("%"), 30));
			// The batch's result is only held in StateDebug's private "level" field, so it is read
			// by reflection.
			PW_Level level = (PW_Level)typeof(StateDebug).GetField("level", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Process.stateProcess);
			Assert.Equal(2, level.GetNumberOfPages());
			Assert.All(level.pages, page => Assert.Equal(OneOfEachColour.OrderBy(t => t), Types(page)));
		}
	}

	// ---------------------------------------------------------------- the rules they rest on

	[Fact]
	public void FullCreateSlotsStopANewLevelUntilOneIsDeletedWithItsFiles()
	{
		using (Server server = new Server())
		{
			server.AddLevel("srv0000001", "device-of-bo", "Harbour");
			using (Session s = new Session(server, "device-of-bo"))
			{
				ToSources(s);
				FromGallery(s, Picture(s.dataPath));
				Assert.True(s.OnScreen<StateBuildSetup>(30));
				s.Do("click OnClickClose", "wait 1");
				StateListLevelsLocal list = (StateListLevelsLocal)Process.stateProcess;
				// The synced level and the new one together fill the default number of create
				// slots.
				Assert.Equal(GameFlowService.CREATE_SLOT_DEFAULT, Local().GetNumberOfLevels());
				Assert.True(list.image_Locked.activeSelf);
				s.Do("click OnClickAddLevel");
				// With slots full, adding a level shows the unlock dialog and stays on the list.
				Assert.True(GameFlowService.instance.unlock_dialog.activeSelf);
				Assert.IsType<StateListLevelsLocal>(Process.stateProcess);
				s.Do("click OnClickCloseUnlockDialog");

				string id = Local().GetLevel(IndexOf("World Ada #1"))._id;
				string folder = Path.Combine(s.dataPath, "LOCAL");
				// A level owns three files in LOCAL, each named starting with its id.
				Assert.Equal(3, Directory.GetFiles(folder, id + "*").Length);
				Assert.Contains("text: Delete Level?", s.Do("click OnClickUnpublishOrDeleteLevel " + IndexOf("World Ada #1"), "screen"));
				s.Do("click DeleteLevel");
				// Deleting a local level removes all its files and its entry in the saved list,
				// which frees a slot and hides the lock.
				Assert.Empty(Directory.GetFiles(folder, id + "*"));
				Assert.Null(PW_ListLevels.LoadFile(LIST_LEVEL_TYPE.LOCAL).FindLevel(id));
				Assert.False(list.image_Locked.activeSelf);
				s.Do("click OnClickAddLevel");
				// With a slot free, adding a level goes on to the build tutorial.
				Assert.IsType<StateBuildTutorial>(Process.stateProcess);
			}
		}
	}

	[Fact]
	public void APictureWithNothingDrawnIsRefusedAndTheLevelKeepsItsPages()
	{
		using (Session s = new Session())
		{
			GameFlowService.instance.Unlock(FLOW.DRAW, -1);
			ToSources(s);
			FromGallery(s, Picture(s.dataPath));
			Assert.True(s.OnScreen<StateBuildSetup>(30));
			PW_Level level = Local().GetLevel(0);

			// a photo of a blank sheet
			s.Do("click OnClickAddPage");
			FromGallery(s, Picture(s.dataPath, "blank.png", false));
			// A blank picture gives this message and returns to the sources without adding a page.
			Assert.True(s.Until(() => s.Do("screen").Contains("text: Cannot compute this picture"), 10));
			Assert.True(s.OnScreen<StateBuildSelectSource>(5));
			Assert.Equal(1, level.GetNumberOfPages());

			// a drawing wiped clean
			s.Do("click OnClickDraw", "touch 60 -30", "touch -45 -30", "release", "click OnClickClear", "click OnClickClearYES");
			// A cleared drawing is refused the same way.
			s.Do("click OnClickCompute", "click OnClickComputeYES");
			Assert.True(s.Until(() => s.Do("screen").Contains("text: Cannot compute this picture"), 10));
			Assert.True(s.OnScreen<StateBuildSelectSource>(5));
			Assert.Equal(1, level.GetNumberOfPages());

			s.Do("click OnClickClose");
			Assert.True(s.OnScreen<StateBuildSetup>(5));
			Assert.Equal(1, Local().GetNumberOfLevels());
			// Read back from disk: the refused pictures never reached the saved level either.
			Assert.Equal(1, Data.instance.LoadListLevels(LIST_LEVEL_TYPE.LOCAL, true).GetLevel(0).GetNumberOfPages());
		}
	}
}
