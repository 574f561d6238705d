// Jobs 3-6 (campaign, level details, play, victory) and issue 7's download, through the player.
// Levels are made as players make them: a page picture (made here) is computed into a level and
// published; the server's keeper then files some of them in the campaign (db.json edited while
// the server is stopped, as test data).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayTests
{
	// ---------------------------------------------------------------- pictures

	// Touch zones of the play controls and the save button (screen pixels, y up).
	const string Left = "touch 90 90", Right = "touch 280 90", SaveButton = "touch 938 1806";

	// The pictures: rectangles on white paper (picture pixels, y = 0 the bottom row). The start
	// point is the page's middle, (100, 100); the page is 195 units for 200 pixels.

	/// <summary>A black floor under the start point; the character runs off either end.</summary>
	static Texture2D Floor() { return Pictures.Picture(200, (Pictures.Black, 20, 70, 160, 10)); }

	/// <summary>Nothing under the start point (a black and a blue mark in the bottom corners): the character falls off the sheet.</summary>
	static Texture2D Fall() { return Pictures.Picture(200, (Pictures.Black, 0, 0, 20, 10), (Pictures.Blue, 180, 0, 20, 10)); }

	/// <summary>A red bar under the start point.</summary>
	static Texture2D RedFloor() { return Pictures.Picture(200, (Pictures.Red, 20, 70, 160, 10)); }

	/// <summary>The floor, with a red block standing on its right end.</summary>
	static Texture2D RedWall() { return Pictures.Picture(200, (Pictures.Black, 20, 70, 160, 10), (Pictures.Red, 165, 80, 15, 20)); }

	/// <summary>The floor ends under a blue block that hangs in the air at the character's height.</summary>
	static Texture2D BlueAhead() { return Pictures.Picture(200, (Pictures.Black, 20, 70, 130, 10), (Pictures.Blue, 152, 82, 18, 18)); }

	/// <summary>The floor with a blue block standing on it, right of the start point.</summary>
	static Texture2D BlueOnFloor() { return Pictures.Picture(200, (Pictures.Black, 20, 70, 160, 10), (Pictures.Blue, 125, 80, 15, 15)); }

	/// <summary>BlueAhead with a red bar under the blue block.</summary>
	static Texture2D BlueOverRed() { return Pictures.Picture(200, (Pictures.Black, 20, 70, 130, 10), (Pictures.Blue, 152, 82, 18, 18), (Pictures.Red, 145, 20, 40, 10)); }

	// ---------------------------------------------------------------- levels on the server

	class Made
	{
		public string id, stage, mode = "ESCAPE", description = "";
		public float bestScore;
		public Func<Texture2D> page;
	}

	/// <summary>
	/// One player computes each picture into a level and publishes it under the id given; the
	/// server's keeper then files the levels with a stage in the campaign (with their reference
	/// time), rates the others EASY, and sets the ad delay in seconds (0: an ad is ready at once).
	/// </summary>
	static void MakeLevels(Server server, Made[] levels, int adDelay = 300)
	{
		using (Session maker = new Session(server))
		{
			Assert.True(maker.Until(() => AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED));
			foreach (Made made in levels)
			{
				string file = Pictures.Save(made.page(), maker.dataPath, made.id + ".png");
				Scenario scenario = new Scenario { filename = file };
				Process.SetState(typeof(StateBuildCompute), scenario);
				Assert.True(maker.Until(() => Process.stateProcess is StateBuildSetup && scenario.level != null));
				scenario.level._id = made.id;
				scenario.level.name = made.stage ?? made.id;
				scenario.level.mode = made.mode == "KILL_BLUE" ? PW_Level.MODE.KILL_BLUE : PW_Level.MODE.ESCAPE;
				Assert.True(maker.Run(GoogleCloudInterface.instance.PublishLevel(scenario.level, true)));
				Assert.Equal(made.id, scenario.level._id);
			}
		}
		server.Restart(db =>
		{
			foreach (Made made in levels)
			{
				GameServer.Level stored = db.levels.First(l => l._id == made.id);
				stored.status = made.stage != null ? "CAMPAIGN" : "PUBLISHED";
				stored.campaign = made.stage ?? "";
				stored.bestScore = made.bestScore;
				stored.difficulty = "EASY";
				stored.description = made.description;
			}
			db.settings.videoDelay = adDelay;
		});
	}

	// ---------------------------------------------------------------- the player's ways

	/// <summary>The main menu's play button: a new player goes to the campaign, shown once the server's list is in.</summary>
	static void OpenCampaign(Session s, string season)
	{
		Assert.True(s.OnScreen<StateMainMenu>());
		s.Do("wait 2", "click OnClickPlay");
		Assert.True(s.OnScreen<StateListLevelsCampaign>());
		Assert.True(s.Until(() => Screen<StateListLevelsCampaign>().bandeauRouge.text == "SEASON " + season));
	}

	static Transform Box(int box)
	{
		return Screen<StateListLevelsCampaign>().campaignDef[1].levelPanelList[box];
	}

	/// <summary>A level's box on the season's page (the campaign opened first if need be).</summary>
	static void OpenCampaignLevel(Session s, int box)
	{
		if (!(Process.stateProcess is StateListLevelsCampaign))
			OpenCampaign(s, "1/1");
		s.Do("click campaignDef[1].levelPanelList[" + box + "]");
		Assert.True(s.OnScreen<StateDetailLevel>());
	}

	/// <summary>The game (re)started on this device with an invitation link to the level; the
	/// player accepts it and the level loads.</summary>
	static void OpenLink(Session s, string id)
	{
		s.Restart("dyg://" + id + "/Ada");
		Assert.True(s.OnScreen<StateMainMenu>());
		Assert.True(s.Until(() => Field<PW_Level>(Process.stateProcess, "levelInvitation") != null));
		s.Do("click PlayInvite");
		Assert.True(s.OnScreen<StatePlayLevel>());
	}

	static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);
	}

	static T Screen<T>() where T : StateProcess
	{
		return (T)Process.stateProcess;
	}

	/// <summary>Holds a control until the screen changes (at most the time given).</summary>
	static bool HoldUntil<T>(Session s, string touch, float seconds = 15) where T : StateProcess
	{
		s.Do(touch);
		bool reached = s.OnScreen<T>(seconds);
		s.Do("release");
		return reached;
	}

	static Vector3 Character()
	{
		return PlayerControl.instance.transform.position;
	}

	static bool Dead()
	{
		return PlayerControl.instance != null && PlayerControl.instance.dead;
	}

	// ---------------------------------------------------------------- jobs

	[Fact]
	public void CampaignListsSeasonsLocksEpisodesShowsStarsAndUnlocksTheNextSeason()
	{
		using (Server server = new Server())
		{
			MakeLevels(server, new[] { new Made { id = "s1e1", stage = "S01E01", page = Fall }, new Made { id = "s2e1", stage = "S02E01", page = Fall } });
			using (Session s = new Session(server))
			{
				OpenCampaign(s, "1/2");
				Transform box = Box(0);
				Assert.False(box.Find("locked").gameObject.activeSelf);
				Assert.False(box.Find("score/Star0").gameObject.activeSelf);

				OpenCampaignLevel(s, 0);
				s.Do("click OnClickPlay");
				Assert.True(s.OnScreen<StateVictory>());
				s.Do("click OnClickClose");
				Assert.True(s.OnScreen<StateListLevelsCampaign>());
				Assert.True(box.Find("score/Star2").gameObject.activeSelf);
				Assert.Equal(StateVictory.STAR_SIZE, box.Find("score/Star2/ImageFull").GetComponent<Image>().rectTransform.sizeDelta.x);

				// Season 2: its episode is locked until the season is bought (the diamond just won pays it).
				Assert.Contains("text: SEASON 2/2", s.Do("click OnClickNext", "screen"));
				Assert.True(box.Find("locked").gameObject.activeSelf);
				Assert.Equal(Local.Get("UNLOCK NEXT SEASON"), GameFlowService.instance.unlock_titleSeason.text);
				s.Do("click BuyDialog_OK", "wait 1");
				Assert.Equal(2, GameFlowService.instance.GetUnlockedSeason());
				Assert.Equal(0, GameFlowService.instance.GetDiamonds());
				Assert.False(box.Find("locked").gameObject.activeSelf);
			}
		}
	}

	[Fact]
	public void LevelDetailsLikeShareCharacterAndHelpVideo()
	{
		using (Server server = new Server())
		{
			MakeLevels(server, new[] { new Made { id = "invited", page = Floor, description = "youtube=vid42" } });
			using (Session s = new Session(server))
			{
				OpenLink(s, "invited");
				s.Do("click OnClickClose");
				Assert.True(s.OnScreen<StateDetailLevel>());
				StateDetailLevel detail = Screen<StateDetailLevel>();
				Assert.Contains("text: invited", s.Do("screen"));

				// The heart takes back the like that accepting the invitation gave, then gives it again.
				Text heart = detail.gameObject_ButtonHeart.GetComponentInChildren<Text>();
				s.Do("click OnClickLike");
				Assert.True(s.Until(() => heart.text == "0"));
				Assert.All(server.Stored().users.Values, user => Assert.Empty(user.favorites));
				s.Do("click OnClickLike");
				Assert.True(s.Until(() => heart.text == "1"));
				Assert.Single(server.Stored().users.Values, user => user.favorites.Any());

				s.Do("click OnClickShare");
				Assert.Contains(AndroidDevice.calls, c => c.Contains("dyg://invited/"));

				// The help video is unlocked by a rewarded ad, watched to its end.
				s.Do("click OnClickHelp", "click OnClick_Unlock", "wait 16", "click OnClickHelp");
				Assert.Contains(AndroidDevice.calls, c => c.StartsWith("PlayFullScreenMovie(") && c.Contains("vid42"));
				s.Do("wait 2");
				lock (server.server.hits)
				{
					Assert.Contains(server.server.hits, h => h.Contains("t=appview") && h.Contains("cd=StateDetailLevel"));
					Assert.Contains(server.server.hits, h => h.Contains("ec=Invites&ea=Send"));
					Assert.Contains(server.server.hits, h => h.Contains("ec=Pub&ea=VideoAds+completed"));
					Assert.Contains(server.server.hits, h => h.Contains("ec=Video&ea=vid42"));
				}

				// A new player cannot choose a character; one who has it unlocked (season 15) picks one and plays with it.
				Assert.False(detail.gameObject_ButtonChoicePlayer.activeSelf);
				GameFlowService.instance.Unlock(FLOW.CHOOSE_CHARACTER);
				PLAYER_TYPE before = Game.instance.gameData.playerType;
				s.Do("click OnClickChangePlayer", "click OnClickChangePlayerRight");
				PLAYER_TYPE chosen = Game.instance.gameData.playerType;
				Assert.NotEqual(before, chosen);
				Assert.False(detail.gameObject_dialogChoicePlayer.activeSelf);
				s.Do("click OnClickPlay");
				Assert.True(s.OnScreen<StatePlayLevel>());
				Assert.Equal(chosen, ((PlayerControlMario)PlayerControl.instance).type);
			}
		}
	}

	[Fact]
	public void PlayRunsTheLevelWithTouchCameraAndCheckpointAndCountsTheRun()
	{
		using (Server server = new Server())
		{
			MakeLevels(server, new[] { new Made { id = "wall", stage = "S01E01", page = RedWall }, new Made { id = "kick", page = BlueOnFloor, mode = "KILL_BLUE" }, new Made { id = "onred", page = BlueOverRed, mode = "KILL_BLUE" } });
			using (Session s = new Session(server))
			{
				// The debug button opening the play screen with no level: it closes, to my levels (empty: the slides).
				s.Do("wait 2", "click SetNextState StatePlayLevel");
				Assert.IsType<StateBuildSlides>(Process.stateProcess);
				s.Do("click OnClickClose");

				OpenCampaignLevel(s, 0);
				s.Do("click OnClickPlay");
				Assert.True(s.OnScreen<StatePlayLevel>());
				// The pages came down and became shapes: the floor and the red wall.
				PW_Level level = Field<PW_Level>(Process.stateProcess, "level");
				Assert.Equal(1, level.CountShapeRecon(PW_Shape.SHAPE_TYPE.BLACK));
				Assert.Equal(1, level.CountShapeRecon(PW_Shape.SHAPE_TYPE.RED));

				// A few steps right, then a checkpoint there; the camera has followed.
				s.Do("wait 1", Right, "wait 0.2", "release", "wait 4", SaveButton, "release");
				Vector3 checkpoint = Character();
				Assert.InRange(checkpoint.x, 310f, 350f);
				Assert.InRange(CameraZoom.instance.transform.position.x, checkpoint.x - 1, checkpoint.x + 1);

				// Into the red wall (a win is not a button's): death, then the character is back at the checkpoint.
				Assert.Contains("click: no SetVictory()", s.Do("click SetVictory"));
				s.Do(Right);
				Assert.True(s.Until(Dead, 5));
				s.Do("release");
				Assert.True(s.Until(() => PlayerControl.instance != null && !PlayerControl.instance.dead, 5));
				Assert.InRange(Character().x, checkpoint.x - 1, checkpoint.x + 1);

				// Out by the left end: a win, and one run counted on the server.
				Assert.True(HoldUntil<StateVictory>(s, Left));
				Assert.True(s.Until(() => server.Stored("wall").runs == 1));

				// Where every blue must go, a blue woken by a touch is knocked away by the next one, and falls off the sheet.
				OpenLink(s, "kick");
				ShapeAction blue = Field<PW_Level>(Process.stateProcess, "level").GetShapeRecon(PW_Shape.SHAPE_TYPE.BLUE, 0).gameObject.GetComponent<ShapeAction>();
				s.Do("wait 1", Right);
				Assert.True(s.Until(() => blue.awakeAlarm > 0, 5));
				s.Do("release", Left, "wait 0.3", "release", "wait 0.5", Right);
				Assert.True(s.Until(() => blue != null && blue.GetComponent<Rigidbody2D>().velocity.x > 100, 3));
				s.Do("release");
				Assert.True(s.OnScreen<StateVictory>(10));

				// A blue killed by the red it falls on stops colliding at once.
				OpenLink(s, "onred");
				s.Do(Right);
				Assert.True(s.Until(() => UnityEngine.Object.FindObjectsOfType(typeof(ShapeAction)).Cast<ShapeAction>().Any(a => a.killed), 10));
				s.Do("release");
				Assert.Null(UnityEngine.Object.FindObjectsOfType(typeof(ShapeAction)).Cast<ShapeAction>().Single(a => a.killed).GetComponent<Collider2D>());
				Assert.DoesNotContain(s.log, l => l.StartsWith("Exception: "));
			}
		}
	}

	[Fact]
	public void VictoryShowsTimesStarsProgressDiamondNextRedoAndTheAdOffer()
	{
		using (Server server = new Server())
		{
			MakeLevels(server, new[] { new Made { id = "e1", stage = "S01E01", page = Floor, bestScore = 10 }, new Made { id = "e2", stage = "S01E02", page = Fall }, new Made { id = "pub", page = Fall } }, 0);
			using (Session s = new Session(server))
			{
				OpenCampaignLevel(s, 0);
				s.Do("click OnClickPlay");
				Assert.True(s.OnScreen<StatePlayLevel>());
				Assert.True(HoldUntil<StateVictory>(s, Right));
				StateVictory victory = Screen<StateVictory>();
				// Meanwhile the game loads the next episode in the background (10 s after the network is idle).
				Assert.True(s.Until(() => Data.instance.FindListLevels(LIST_LEVEL_TYPE.CAMPAIGN).FindLevelByStage("S01E02").IsInCache()));
				string screen = s.Do("screen");
				Assert.Matches("text: ([0-9]\\.[0-9][0-9]s)\ntext: \\1", screen.Replace("\r", ""));
				string best = victory.text_yourBestScore.text;
				Assert.Equal(3, Stars());
				Assert.Contains("season: 1 episode: 2", screen);
				Assert.Contains("diamonds: 1", screen);
				Assert.False(victory.gameObject_showAdvert.activeSelf);
				Assert.True(victory.buttonNextWorld.activeSelf);
				Assert.True(victory.buttonRedo.activeSelf);

				s.Do("click OnClickNext");
				Assert.True(s.OnScreen<StatePlayLevel>());
				Assert.Equal("S01E02", Field<PW_Level>(Process.stateProcess, "level").campaign);
				Assert.True(s.OnScreen<StateVictory>());
				s.Do("click OnClickRedo");
				Assert.True(s.OnScreen<StatePlayLevel>());
				Assert.Equal("S01E02", Field<PW_Level>(Process.stateProcess, "level").campaign);

				// Outside the first season an ad is offered (the buttons wait for it) when one is ready.
				OpenLink(s, "pub");
				Assert.True(s.OnScreen<StateVictory>());
				victory = Screen<StateVictory>();
				Assert.True(victory.gameObject_showAdvert.activeSelf);
				Assert.False(victory.buttonRedo.activeSelf);
				s.Do("click OnClickShowAdvert", "wait 16");
				Assert.Contains("Advertisement.Show video -> Finished", s.log);

				// Restarted, a slower win of the first episode keeps the first run's time as the best.
				s.Restart();
				OpenCampaignLevel(s, 0);
				s.Do("click OnClickPlay", "wait 1");
				Assert.True(HoldUntil<StateVictory>(s, Right));
				Assert.NotEqual(best, Screen<StateVictory>().text_yourScore.text);
				Assert.Equal(best, Screen<StateVictory>().text_yourBestScore.text);
				Assert.DoesNotContain(s.log, l => l.StartsWith("Exception: "));
			}
		}
	}

	[Fact]
	public void DownloadServiceBringsALevelsFilesWherePW_LevelReadsThem()
	{
		using (Server server = new Server())
		{
			MakeLevels(server, new[] { new Made { id = "shared", page = Floor }, new Made { id = "lost", page = Floor } });
			File.Delete(Path.Combine(server.dataPath, "files", "lost", "0.dat"));
			using (Session s = new Session(server))
			{
				OpenLink(s, "shared");
				PW_Level level = Field<PW_Level>(Process.stateProcess, "level");
				string files = Path.Combine(server.dataPath, "files", "shared");
				Assert.Equal(File.ReadAllBytes(Path.Combine(files, "0.dat")), File.ReadAllBytes(level.GetFileName(PW_Level.FILETYPE.PAGE_DATA, 0)));
				Assert.Equal(File.ReadAllBytes(Path.Combine(files, "0.png")), File.ReadAllBytes(level.GetFileName(PW_Level.FILETYPE.PAGE_BACKGROUND, 0)));
				Assert.True(s.Until(() => GoogleCloudInterface.working == 0));
				Assert.True(HoldUntil<StateVictory>(s, Right));

				// A level whose page the server no longer has: the download says it failed.
				s.Restart("dyg://lost/Ada");
				Assert.True(s.Until(() => Field<PW_Level>(Process.stateProcess, "levelInvitation") != null));
				s.Do("click PlayInvite");
				Assert.True(s.Until(() => s.log.Any(l => l.Contains("Download Failed lost"))));
			}
		}
	}

	// ---------------------------------------------------------------- rules

	[Fact]
	public void LockedEpisodesAndSeasonsOpenInOrderAndTheNextSeasonAfterItsWait()
	{
		using (Server server = new Server())
		{
			MakeLevels(server, new[] { new Made { id = "a", stage = "S01E01", page = Fall }, new Made { id = "b", stage = "S01E02", page = Fall }, new Made { id = "c", stage = "S02E01", page = Fall } });
			using (Session s = new Session(server))
			{
				// The second episode is locked: its box does not open.
				OpenCampaign(s, "1/2");
				s.Do("click campaignDef[1].levelPanelList[1]", "wait 1");
				Assert.IsType<StateListLevelsCampaign>(Process.stateProcess);
				// Season 2 is shown locked, with no offer to unlock it before season 1 is done.
				s.Do("click OnClickNext");
				Assert.True(Box(0).Find("locked").gameObject.activeSelf);
				Assert.Equal("", GameFlowService.instance.unlock_titleSeason.text);
				s.Do("click OnClickPrevious");

				for (int box = 0; box < 2; box++)
				{
					OpenCampaignLevel(s, box);
					s.Do("click OnClickPlay");
					Assert.True(s.OnScreen<StateVictory>());
					s.Do("click OnClickClose");
				}
				Assert.Equal("S01E03", GameFlowService.instance.GetUnlockedStage());

				// The next stage is in a season not reached: the season's page, and its unlock, instead of the level.
				OpenCampaignLevel(s, 1);
				s.Do("click OnClickPlay");
				Assert.True(s.OnScreen<StateVictory>());
				s.Do("click OnClickNext");
				Assert.True(s.OnScreen<StateListLevelsCampaign>());
				Assert.Contains("text: SEASON 2/2", s.Do("screen"));
				Assert.Equal(Local.Get("UNLOCK NEXT SEASON"), GameFlowService.instance.unlock_titleSeason.text);
				Assert.False(GameFlowService.instance.unlock_buttonOKSeason.activeSelf);
				Assert.Contains("click: OnClick_UnlockNextSeason is not shown", s.Do("click OnClick_UnlockNextSeason"));

				// After the wait (5 s of the clock in the first seasons) it is free.
				System.Threading.Thread.Sleep(5100);
				s.Do("wait 0.1");
				Assert.True(GameFlowService.instance.unlock_buttonOKSeason.activeSelf);
				int diamonds = GameFlowService.instance.GetDiamonds();
				s.Do("click OnClick_UnlockNextSeason", "wait 1");
				Assert.Equal("S02E01", GameFlowService.instance.GetUnlockedStage());
				Assert.Equal(diamonds, GameFlowService.instance.GetDiamonds());
				Assert.False(Box(0).Find("locked").gameObject.activeSelf);
			}
		}
	}

	static int Stars()
	{
		return Screen<StateVictory>().imageRate.Take(3).Count(star => star.rectTransform.sizeDelta.x == StateVictory.STAR_SIZE);
	}

	[Fact]
	public void StarsComeFromTheTimeAgainstTheReferenceAndTheCampaignDiamondOnce()
	{
		using (Server server = new Server())
		{
			// The run off the floor takes about 1.2 s; against 2 s: 3 stars under 2 s, 2 under 4.3 s, 1 under 7.6 s.
			MakeLevels(server, new[] { new Made { id = "timed", stage = "S01E01", page = Floor, bestScore = 2 } });
			using (Session s = new Session(server))
			{
				OpenCampaignLevel(s, 0);
				s.Do("click OnClickPlay");
				int[] stars = new int[4];
				float[] waits = { 0, 1.5f, 3.5f, 7 };
				for (int run = 0; run < 4; run++)
				{
					Assert.True(s.OnScreen<StatePlayLevel>());
					s.Do("wait " + waits[run]);
					Assert.True(HoldUntil<StateVictory>(s, Right));
					stars[run] = Stars();
					s.Do("wait 3");
					Assert.Equal(1, GameFlowService.instance.GetDiamonds());
					s.Do("click OnClickRedo");
				}
				Assert.Equal(new[] { 3, 2, 1, 0 }, stars);

				// The season's page keeps the best.
				Assert.True(s.OnScreen<StatePlayLevel>());
				s.Do("click OnClickClose", "key Escape");
				Assert.True(s.OnScreen<StateListLevelsCampaign>());
				Assert.Equal(StateVictory.STAR_SIZE, Box(0).Find("score/Star2/ImageFull").GetComponent<Image>().rectTransform.sizeDelta.x);
			}
		}
	}

	[Fact]
	public void OtherWinsGiveADiamondTheFirstTimeAndFiveADay()
	{
		using (Server server = new Server())
		{
			MakeLevels(server, Enumerable.Range(1, 6).Select(i => new Made { id = "p" + i, page = Fall }).ToArray());
			using (Session s = new Session(server))
			{
				for (int i = 1; i <= 6; i++)
				{
					OpenLink(s, "p" + i);
					Assert.True(s.OnScreen<StateVictory>());
					StateVictory victory = Screen<StateVictory>();
					Assert.Equal(i <= 5, victory.text_remainWinByDay.gameObject.activeSelf);
					if (i <= 5)
						Assert.Equal("(" + (5 - i) + "/5)", victory.text_remainWinByDay.text);
					s.Do("wait 3");
					Assert.Equal(Math.Min(i, 5), GameFlowService.instance.GetDiamonds());
				}

				// A second win of the same level gives nothing; random plays another of the same difficulty.
				s.Do("click OnClickRedo");
				Assert.True(s.OnScreen<StateVictory>());
				Assert.False(Screen<StateVictory>().rectTransform_sourceDiamond.activeSelf);
				Assert.True(Screen<StateVictory>().buttonRandomWorld.activeSelf);
				s.Do("click OnClickRandom");
				Assert.True(s.OnScreen<StatePlayLevel>());
			}
		}
	}

	[Fact]
	public void DeathByRedOrByFallingWinByEscapingOrDestroyingEveryBlue()
	{
		using (Server server = new Server())
		{
			MakeLevels(server, new[]
			{
				new Made { id = "red", page = RedFloor }, new Made { id = "fall", page = Fall },
				new Made { id = "drop", page = Fall, mode = "KILL_BLUE" }, new Made { id = "blue", page = BlueAhead, mode = "KILL_BLUE" }
			});
			using (Session s = new Session(server))
			{
				// Landing on red kills on the page; the level starts again.
				OpenLink(s, "red");
				Assert.True(s.Until(Dead, 5));
				Assert.InRange(Character().y, 50f, 80f);
				Assert.True(s.Until(() => PlayerControl.instance != null && !PlayerControl.instance.dead && Character().y > 70f, 5));
				Assert.IsType<StatePlayLevel>(Process.stateProcess);

				// Falling off the sheet escapes it...
				OpenLink(s, "fall");
				Assert.True(s.OnScreen<StateVictory>(5));

				// ...but where every blue must go, it kills, 50 units under the lowest page.
				OpenLink(s, "drop");
				Assert.True(s.Until(Dead, 5));
				Assert.True(Character().y < -19.5f - 50f);

				// Pushed, the blue ahead wakes up and falls off the sheet: none left, a win.
				OpenLink(s, "blue");
				s.Do(Right);
				Assert.True(s.Until(() => Field<PW_Level>(Process.stateProcess, "level").GetShapeRecon(PW_Shape.SHAPE_TYPE.BLUE, 0).gameObject.GetComponent<Rigidbody2D>() != null, 5));
				s.Do("release");
				Assert.True(s.OnScreen<StateVictory>(10));
			}
		}
	}
}
