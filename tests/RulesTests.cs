// The rules the jobs rest on (issue 3): a campaign stage's season, episode and stars; the wallet
// string of GameFlow with its CHECK; a server level's JSON read into a PW_Level. They need the
// scene's services (NativeInterface's device id, GameFlowService, PlayerPrefs), so each runs in a Session.
// Then the refusals the menu jobs rest on: a failed login, a name too short, too few diamonds, an
// unpaid purchase.
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

public class RulesTests
{
	[Fact]
	public void ACampaignStageGivesItsSeasonAndEpisodeAndKeepsItsBestStars()
	{
		using (Session s = new Session())
		{
			int season, episode;
			Assert.True(Campaign.GetSeasonEpisode("S03E05", out season, out episode));
			Assert.Equal((3, 5), (season, episode));
			Assert.Equal((12, 8), (Campaign.GetSeason("S12E08"), Campaign.GetEpisode("S12E08")));
			foreach (string bad in new[] { null, "S03E" })
			{
				Assert.False(Campaign.GetSeasonEpisode(bad, out season, out episode), bad);
				Assert.Equal((0, 0), (season, episode));
				Assert.Equal((0, 0), (Campaign.GetSeason(bad), Campaign.GetEpisode(bad)));
			}

			// The stars stay under the stage's name, where StateListLevelsCampaign reads them.
			Assert.True(s.OnScreen<StateMainMenu>());
			Campaign campaign = Game.instance.gameData.user.campaign;
			campaign.SetNewScore("S01E02", 2);
			campaign.SetNewScore("S01E02", 1);
			Assert.Equal(2f, PlayerPrefs.GetFloat("S01E02", -1f));
			campaign.SetNewScore("S01E02", 3);
			Assert.Equal(3f, PlayerPrefs.GetFloat("S01E02", -1f));
			// -1, as a campaign list that changed the stage's level asks through UnityInterface, clears them.
			UnityInterface.instance.SetNewScore("S01E02", -1);
			s.Do("wait 0.1");
			Assert.False(PlayerPrefs.HasKey("S01E02"));
		}
	}

	[Fact]
	public void TheWalletIsReadBackWithItsCheckAndResetWhenTheCheckOrTheDiamondsAreWrong()
	{
		using (Session s = new Session())
		{
			GameFlowService.instance.AddDiamonds(7);
			GameFlowService.instance.Unlock(FLOW.EASY, -1);
			GameFlowService.instance.SetProgress(2, 4);
			s.Do("wait 0.1");
			string saved = PlayerPrefs.GetString("save");
			Assert.Equal(GameFlowService.instance.ToString(), saved);

			GameFlow read = new GameFlow();
			Assert.True(read.Load(saved));
			Assert.Equal((7, 2, 4, true), (read.diamonds, read.season, read.episode, read.IsUnlocked("EASY")));
			Assert.Equal(saved, read.ToString());

			// A changed count of diamonds no longer meets its CHECK; too many diamonds are refused too.
			GameFlow more = new GameFlow { diamonds = 10000, season = 5 };
			foreach (string wrong in new[] { saved.Replace("diamonds:7", "diamonds:70"), more.ToString() })
			{
				GameFlow reset = new GameFlow();
				Assert.False(reset.Load(wrong));
				Assert.Equal((1, 0, 1, 1, 2, 0), (reset.diamonds, reset.consumedDiamonds, reset.season, reset.episode, reset.createSlot, reset.unlocks.Count));
			}
			Assert.False(GameFlowService.instance.Load(more.ToString()));
			Assert.Equal(1, GameFlowService.instance.GetDiamonds());
			Assert.False(GameFlowService.instance.IsUnlocked(FLOW.EASY));
		}
	}

	[Fact]
	public void AServerLevelIsReadIntoALevelWithItsPages()
	{
		using (Session s = new Session())
		{
			string json = "{\"_id\":\"5f2a\",\"name\":\"Cliffs\",\"description\":\"Jump!\",\"author\":{\"name\":\"Ada\",\"ID\":\"u1\",\"country\":\"FR\",\"year\":1990},"
				+ "\"status\":\"CAMPAIGN\",\"difficulty\":\"HARD\",\"mode\":\"KILL_BLUE\",\"color\":\"#FF0000\",\"campaign\":\"S02E03\","
				+ "\"createdAt\":\"2024-05-01T10:00:00\",\"likes\":4,\"runs\":9,\"version\":2,\"bestScore\":20.5,\"zoom\":1.5,\"startX\":10,\"startY\":-5,"
				+ "\"thumb_url\":\"https://game-backend.example/files/5f2a/thumb.png\",\"pages\":["
				+ "{\"x\":0,\"y\":0,\"block\":9,\"backscreenType\":\"PAPER\",\"backscreenColor\":\"#00FF00\",\"dataUrl\":\"https://game-backend.example/files/5f2a/0.dat\",\"backgroundUrl\":\"https://game-backend.example/files/5f2a/0.png\",\"backscreenUrl\":\"\"},"
				+ "{\"x\":195,\"y\":0,\"block\":0,\"backscreenType\":\"BOGUS\",\"backscreenColor\":\"#FFFFFF\",\"dataUrl\":\"https://game-backend.example/files/5f2a/1.dat\"}]}";
			PW_Level level = JSON_Level.CreateFromJSON(json).GetLevel(LIST_LEVEL_TYPE.CAMPAIGN, true);

			Assert.Equal(("5f2a", "Cliffs", "Ada", "S02E03"), (level._id, level.name, level.author.name, level.campaign));
			Assert.Equal((PW_Level.STATUS.CAMPAIGN, Level.DIFFICULTY.HARD, PW_Level.MODE.KILL_BLUE), (level.status, level.difficulty, level.mode));
			Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), level.createdAt);
			Assert.Equal(("#FF0000", "#00FF00"), (level.color.ToHex(), level.GetPage(0).backscreenColor.ToHex()));
			Assert.Equal((4, 9, 20.5f, 10f, -5f, true), (level.likes, level.runs, level.bestScore, level.startPosition.x, level.startPosition.y, level.myLike));
			Assert.Equal(2, level.GetNumberOfPages());
			PW_Page first = level.GetPage(0), second = level.GetPage(1);
			Assert.Same(level, first.level);
			Assert.Equal((PW_Page.BLOCK.TOP | PW_Page.BLOCK.LEFT, PW_Page.BACKSCREEN_TYPE.PAPER), (first.block, first.backscreenType));
			Assert.Equal("https://game-backend.example/files/5f2a/0.dat", first.dataUrl);
			Assert.Equal((195f, PW_Page.BACKSCREEN_TYPE.NONE), (second.position.x, second.backscreenType));

			// A reply without an id (the server's refusal) gives no level.
			JSON_Level refused = JSON_Level.CreateFromJSON("{\"error_code\":\"TOKEN_EXPIRED\"}");
			Assert.Equal("TOKEN_EXPIRED", refused.error_code);
			Assert.Null(refused.GetLevel(LIST_LEVEL_TYPE.CAMPAIGN, false));
		}
	}

	[Fact]
	public void ALoginWithTheServerDownShowsFailedAndATapRetriesIt()
	{
		using (Server server = new Server())
		{
			server.server.Stop();
			using (Session s = new Session(server))
			{
				Assert.True(s.Until(() => AuthenticateInterface.status == AuthenticateInterface.STATUS.FAILED));
				s.Do("wait 2");
				Assert.Contains("text: FAILED", s.Do("screen"));
				Assert.Contains(AndroidDevice.calls, c => c.StartsWith("toast(No internet detected"));

				// Back up: the user button retries instead of opening the settings.
				server.server.Start(server.port, server.dataPath);
				s.Do("click OnClickUser");
				Assert.Contains("toast(Retry Login)", AndroidDevice.calls);
				Assert.True(s.SignedIn());
				Assert.Contains("text: LOGGED", s.Do("wait 1", "screen"));
			}
		}
	}

	[Fact]
	public void ANameOfFewerThanThreeLettersIsNotTaken()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			s.Do("wait 2", "click OnClickUser", "input inputField_Login Al", "click OnClickClose", "wait 1");
			Assert.Equal(string.Empty, Game.instance.gameData.user.name);

			// Building asks for a name first, and keeps asking while it is too short.
			StateMainMenu menu = (StateMainMenu)Process.stateProcess;
			s.Do("click OnClickSkipTutorial", "click OnClickBuild");
			Assert.True(menu.gameObject_MessageBoxName.activeSelf);
			s.Do("input inputField_Login Al", "click OnClickChangePseudo");
			Assert.True(menu.gameObject_MessageBoxName.activeSelf);
			Assert.True(s.OnScreen<StateMainMenu>(1));
			// A name of three letters or more: the build goes on, to the first builder's slides.
			s.Do("input inputField_Login Alan", "click OnClickChangePseudo", "wait 1");
			Assert.True(s.OnScreen<StateBuildSlides>(1));
			Assert.Equal("Alan", Game.instance.gameData.user.name);
			Assert.Contains("\"fullname\": \"Alan\"", System.IO.File.ReadAllText(System.IO.Path.Combine(s.server.dataPath, "db.json")));
		}
	}

	[Fact]
	public void TooFewDiamondsBuyNothingAndOpenTheStore()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			// Season 4 done with 5 diamonds: the next season costs 20, drawing 21. A level the server's keeper
			// filed in the campaign lets its list open.
			s.server.AddLevel("srv0000001", "keeper", "Kites", "S01E01");
			Assert.True(GameFlowService.instance.Load(new GameFlow { season = 4, episode = 8, diamonds = 5 }.ToString()));
			s.Do("wait 2", "click OnClickPlay", "click OnClickPlayCampaign");
			Assert.True(s.Until(() => GameFlowService.instance.unlock_dialogSeason.activeSelf));
			s.Do("click BuyDialog_OK");
			Assert.Equal((4, 5), (GameFlowService.instance.GetUnlockedSeason(), GameFlowService.instance.GetDiamonds()));
			Assert.True(GameFlowService.instance.unlock_dialogSeason.activeSelf);
			Assert.True(IAPInterface.instance.gameObject_PurchaseDialog.activeSelf);

			s.Do("click OnClickCloseUnlockDialog", "click OnClickClose", "click OnClickBuild", "input inputField_Login Ada", "click OnClickChangePseudo");
			for (int i = 0; i < 20 && Process.stateProcess is StateBuildSlides; i++)
				s.Do("click OnClickNext");
			s.Do("click OnClickDraw", "click BuyDialog_OK");
			Assert.True(GameFlowService.instance.unlock_dialog.activeSelf);
			Assert.False(GameFlowService.instance.IsUnlocked(FLOW.DRAW));
			Assert.Equal(5, GameFlowService.instance.GetDiamonds());
		}
	}

	[Fact]
	public void AnUnpaidPurchaseASkippedVideoOrAnInvalidReceiptGrantsNothing()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			// The store's video, skipped, gives no diamond; nor do the callbacks of billing and ads, which no button reaches.
			try
			{
				Advertisement.testResult = ShowResult.Skipped;
				s.Do("wait 2", "click ShowPurchasePage", "click OnClick_Purchase video", "wait 16");
			}
			finally
			{
				Advertisement.testResult = ShowResult.Finished;
			}
			Assert.Contains("Advertisement.Show rewardedVideo -> Skipped", s.log);
			Assert.Contains("click: no PurchaseConfirmed(full_version)", s.Do("click PurchaseConfirmed full_version", "click AddDiamonds 500", "click PurchaseOK", "click CheckVideoToWin"));
			s.Do("click OnClick_Purchase diamonds_100", "click OnClick_Purchase full_version");
			Assert.Contains("InitiatePurchase diamonds_100", s.log);
			try
			{
				// Paid, but the receipt does not validate: the licence check keeps it out.
				UnityPurchasing.testPurchaseSucceeds = true;
				s.Do("click OnClick_Purchase diamonds_200", "click OnClick_Purchase full_version");
			}
			finally
			{
				UnityPurchasing.testPurchaseSucceeds = false;
			}
			s.Do("wait 1");
			Assert.Equal(0, GameFlowService.instance.GetDiamonds());
			Assert.False(GameFlowService.instance.IsUnlocked(FLOW.FULL_VERSION));
			Assert.Equal(USER_ROLE.USER_FREE, Game.instance.gameData.user.role);
		}
	}
}
