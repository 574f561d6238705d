// Jobs 7, 8, 13 and 18 through the player: browse online levels, rate untested levels, publish, the
// invitation link; and the rules they rest on.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineTests
{
	// ---------------------------------------------------------------- helpers

	/// <summary>White paper, a black floor bar under the page's middle (the start) and a blue square up left.</summary>
	static string Picture(string folder)
	{
		return Pictures.Save(Pictures.Picture(200, (Pictures.Black, 20, 80, 160, 10), (Pictures.Blue, 20, 160, 20, 20)), folder, "page.png");
	}

	/// <summary>The catalogue opens at season 3: the player's save has reached it (the seasons' unlock is the campaign's and the wallet's tests' own).</summary>
	static void ReachSeason3(Session s)
	{
		Assert.True(GameFlowService.instance.Load(new GameFlow { season = 3 }.ToString()));
		s.Do("wait 2");
	}

	/// <summary>Hears the replies GoogleCloudInterface sends, as Process hands them to its children.</summary>
	class Replies : MonoBehaviour
	{
		public readonly List<PWEvent> heard = new List<PWEvent>();
		void SetVoteResult(PWEvent e) { heard.Add(e); }
		void OnSaveLikeResult(PWEvent e) { heard.Add(e); }
		void OnSaveLevelOnParseResult(PWEvent e) { heard.Add(e); }
		void OnGetListLevelsCloudResult(PWEvent e) { heard.Add(e); }
	}

	/// <summary>Runs one of GoogleCloudInterface's calls to its end; gives the reply it sent (null: none awaited).</summary>
	static PWEvent Call(Session s, IEnumerator call, string reply = null)
	{
		Replies replies = Process.instance.GetComponentInChildren<Replies>();
		if (replies == null)
		{
			GameObject go = new GameObject("replies");
			go.transform.SetParent(Process.instance.transform, false);
			replies = go.AddComponent<Replies>();
		}
		replies.heard.Clear();
		Assert.True(s.Run(call));
		if (reply == null)
			return null;
		Assert.True(s.Until(() => replies.heard.Any(e => e.method == reply), 1));
		return replies.heard.Last(e => e.method == reply);
	}

	/// <summary>
	/// A player makes levels from the picture (the editor's compute, as BuildTests covers) and
	/// publishes them; unless the vote is UNTESTED the same player then votes, likes and runs each
	/// once through the game's calls. Returns the ids.
	/// </summary>
	static string[] Published(Server server, Level.DIFFICULTY vote, params string[] names)
	{
		using (Session maker = new Session(server))
		{
			Assert.True(maker.SignedIn());
			string picture = Picture(maker.dataPath);
			List<string> ids = new List<string>();
			foreach (string name in names)
			{
				Process.SetState(typeof(StateBuildCompute), new Scenario { filename = picture });
				Assert.True(maker.OnScreen<StateBuildSetup>());
				PW_ListLevels local = Data.instance.FindListLevels(LIST_LEVEL_TYPE.LOCAL);
				PW_Level level = local.GetLevel(local.GetNumberOfLevels() - 1);
				level.name = name;
				Assert.True(Call(maker, GoogleCloudInterface.instance.PublishLevel(level, true), "OnSaveLevelOnParseResult").success);
				ids.Add(level._id);
			}
			if (vote != Level.DIFFICULTY.UNTESTED)
			{
				Call(maker, GoogleCloudInterface.instance.GetListLevelsTop(LIST_LEVEL_TYPE.CLOUD_TOP, GoogleCloudInterface.BEST_OF_DELAY.ALL_TIME, true), "OnGetListLevelsCloudResult");
				PW_ListLevels all = Data.instance.FindListLevels(LIST_LEVEL_TYPE.CLOUD_TOP);
				for (int i = 0; i < all.GetNumberOfLevels(); i++)
				{
					PW_Level level = all.GetLevel(i);
					Call(maker, GoogleCloudInterface.instance.SetVote(level, vote), "SetVoteResult");
					Call(maker, GoogleCloudInterface.instance.SetLike(level, true), "OnSaveLikeResult");
					Call(maker, GoogleCloudInterface.instance.IncrementRunOnLevel(level));
				}
			}
			return ids.ToArray();
		}
	}

	/// <summary>The text of a list cell's child (a path below the cell), or null when it is not shown.</summary>
	static string CellText(StateListLevelsCloud list, int box, string path)
	{
		Transform t = list.levelBox[box].transform.Find(path);
		return list.levelBox[box].activeInHierarchy && t != null && t.gameObject.activeInHierarchy ? t.GetComponentInChildren<Text>().text : null;
	}

	// ---------------------------------------------------------------- jobs

	[Fact]
	public void PublishTakesATestRunAndFourDiamondsThenTheLevelIsUntestedOnTheServer()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			// A new player: the editor (its tutorial skipped), a name, then a picture from the gallery.
			s.Do("wait 1", "click OnClickSkipTutorial", "click OnClickBuild", "input inputField_Login Ada", "click OnClickChangePseudo", "wait 1");
			for (int i = 0; i < 20 && Process.stateProcess is StateBuildSlides; i++)
				s.Do("click OnClickNext");
			s.Do("pick " + Picture(s.dataPath), "click OnClickGalery", "wait 1");
			s.Crop();
			Assert.True(s.OnScreen<StateBuildSetup>());

			s.Do("input inputFieldTitle Kites", "click OnClickPublish", "click OnClickPublish");
			Assert.True(s.OnScreen<StatePlayLevel>(1));
			s.Do("touch 280 90", "wait 3", "release");
			Assert.True(s.OnScreen<StateBuildPublish>(1));
			// Only the paid unlock dialog's OK publishes: no button reaches DoPublish.
			Assert.Contains("click: no DoPublish()", s.Do("click DoPublish"));
			s.Do("click OnClickPublish", "click OnClickPublishYES");
			Assert.True(GameFlowService.instance.unlock_dialog.activeSelf);
			Assert.Equal("4", GameFlowService.instance.unlock_price.text);

			// No diamonds: the store opens; each rewarded video watched to the end gives one.
			for (int i = 0; i < 4; i++)
				s.Do("click BuyDialog_OK", "click OnClick_Purchase video", "wait 16");
			s.Do("click BuyDialog_OK", "wait 3");
			StateBuildPublish publish = (StateBuildPublish)Process.stateProcess;
			Assert.Equal(StateBuildPublish.State.PUBLISH_OK, publish.uploadingLevel);
			Assert.True(publish.gameObject_shareDialog.activeSelf);
			Assert.Equal(0, GameFlowService.instance.GetDiamonds());

			PW_Level level = Data.instance.FindListLevels(LIST_LEVEL_TYPE.LOCAL).GetLevel(0);
			Assert.Equal(PW_Level.STATUS.UNTESTED, level.status);
			GameServer.Db db = s.server.Stored();
			GameServer.Level stored = db.levels.Single();
			Assert.Equal(new[] { level._id, "Kites", "PUBLISHED", "UNTESTED" }, new[] { stored._id, stored.name, stored.status, stored.difficulty });
			Assert.True(File.Exists(Path.Combine(s.server.dataPath, "files", stored._id, "0.dat")));
			Assert.Contains("consumedDiamonds:4", db.users.Values.Single().wallet);

			s.Do("click OnClickShareOK");
			Assert.Contains(AndroidDevice.calls, c => c.StartsWith("share(dyg://" + level._id + "/Ada"));
			Assert.True(s.OnScreen<StateListLevelsLocal>(1));

			// My levels opened again (synced with the server): the level still awaits its votes.
			s.Do("click OnClickClose", "click OnClickBuild", "wait 1");
			Assert.Contains("text: Cancel publish?", s.Do("click OnClickUnpublishOrDeleteLevel 0", "screen"));
			// Rejected by the voters, it is deleted from the device.
			s.Do("click CancelDeleteLevel");
			// Confirmed with a token the server no longer takes: refused there, it still awaits its votes here.
			s.server.Restart(db => db.users.Values.Single().token = "expired");
			s.Do("click OnClickUnpublishOrDeleteLevel 0", "click DeleteLevel", "wait 1");
			Assert.Equal("PUBLISHED", s.server.Stored(level._id).status);
			Assert.Equal(PW_Level.STATUS.UNTESTED, PW_ListLevels.LoadFile(LIST_LEVEL_TYPE.LOCAL).FindLevel(level._id).status);
			s.server.Restart(db => db.levels.Single().status = db.levels.Single().difficulty = "REJECTED");
			s.Do("click OnClickClose", "click OnClickBuild", "wait 1");
			Assert.Contains("text: Delete Level?", s.Do("click OnClickUnpublishOrDeleteLevel 0", "screen"));
			s.Do("click DeleteLevel", "wait 1");
			Assert.Null(PW_ListLevels.LoadFile(LIST_LEVEL_TYPE.LOCAL).FindLevel(level._id));
			Assert.Empty(Directory.GetFiles(Path.Combine(s.dataPath, "LOCAL"), level._id + "*"));
		}
	}

	[Fact]
	public void AnotherPlayerPlaysAnUntestedLevelAndVotesItsDifficulty()
	{
		using (Server server = new Server())
		{
			string id = Published(server, Level.DIFFICULTY.UNTESTED, "Kites")[0];
			using (Session s = new Session(server))
			{
				Assert.True(s.SignedIn());
				ReachSeason3(s);
				s.Do("click OnClickPlay", "click OnClickPlayCatalog", "click OnClickUnrated", "wait 2");
				Assert.True(s.OnScreen<StateUnratedLevel>(1));
				StateUnratedLevel unrated = (StateUnratedLevel)Process.stateProcess;
				Assert.Equal("Kites", unrated.text_Title.text);

				s.Do("click OnClickFirstDialogOK", "click OnClickPlay", "wait 1", "touch 280 90", "wait 3", "release");
				Assert.True(s.OnScreen<StateUnratedLevel>(1));
				unrated = (StateUnratedLevel)Process.stateProcess;
				Assert.True(unrated.gameObject_dialogSelectDifficulty.activeSelf);
				Assert.Equal(PW_Level.STATUS.UNTESTED, ((PW_Level)typeof(StateUnratedLevel).GetField("level", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(unrated)).status);
				s.Do("click OnClickSetDifficultyHard", "wait 2");

				GameServer.Level stored = server.Stored().levels.Single();
				Assert.Equal(new[] { "PUBLISHED", "HARD" }, new[] { stored.status, stored.difficulty });
				Assert.Equal(1, stored.runs);
				// Nothing else to test: the screen says so.
				Assert.True(unrated.gameObject_dialogNoLevelToTest.activeSelf);
			}
		}
	}

	[Fact]
	public void OnlineLevelsAreListedNewestBestOfTopSearchedLikedAndPlayedAtRandom()
	{
		using (Server server = new Server())
		{
			string[] ids = Published(server, Level.DIFFICULTY.EASY, "Kites 1", "Kites 2", "Kites 3", "Kites 4", "Kites 5", "Kites 6");
			using (Session s = new Session(server, "device-of-bob"))
			{
				Assert.True(s.SignedIn());
				ReachSeason3(s);
				s.Do("click OnClickPlay", "click OnClickPlayCatalog", "click OnClickEasy", "wait 2");
				StateListLevelsCloud list = (StateListLevelsCloud)Process.stateProcess;
				// Page 1: the Random cell, then the five newest; boxes 6 to 11 are the page shown.
				Assert.Equal("EASY 1", list.textPager.text);
				Assert.Equal("Random", CellText(list, 6, "mask/title"));
				List<string> titles = Enumerable.Range(7, 5).Select(n => CellText(list, n, "mask/title")).ToList();
				Assert.Equal(new[] { "1", "1" }, new[] { CellText(list, 7, "mask/Runs"), CellText(list, 7, "mask/Likes") });
				Texture2D thumb = new Texture2D(1, 1);
				thumb.LoadImage(File.ReadAllBytes(Path.Combine(server.dataPath, "files", ids[0], "thumb.png")));
				Assert.Equal(new[] { thumb.width, thumb.height }, new[] { list.levelBox[7].GetComponentInChildren<RawImage>().texture.width, list.levelBox[7].GetComponentInChildren<RawImage>().texture.height });
				s.Do("click OnClickNext", "wait 1");
				Assert.Equal("EASY 2", list.textPager.text);
				titles.Add(CellText(list, 6, "mask/title"));
				Assert.Null(CellText(list, 7, "mask/title"));
				Assert.Equal(new[] { "Kites 1", "Kites 2", "Kites 3", "Kites 4", "Kites 5", "Kites 6" }, titles.OrderBy(t => t));
				// Reloaded with a token the server no longer takes: the list hears of the failure.
				server.Restart(db => db.users["device-of-bob"].token = "expired");
				s.Do("click OnClickForceReload", "wait 1");
				Assert.Contains(s.log, l => l.Contains("OnGetParseListLevelsResult Failed"));

				// Kites 2 now has four pages: opened and left while they download, its own cell shows the bar.
				server.Restart(db => { var pages = db.levels.First(l => l._id == ids[1]).pages; pages.AddRange(Enumerable.Repeat(pages[0], 3)); });
				s.Do("click OnClickSelectBest", "click OnClickBestOfDelay 1", "wait 2");
				Assert.Equal("♥ EASY 1", list.textPager.text);
				Assert.Equal(6, Enumerable.Range(6, 6).Count(n => CellText(list, n, "mask/title") != null));
				int box = Enumerable.Range(6, 6).Single(n => CellText(list, n, "mask/title") == "Kites 2");
				s.Do("click OnClickLevel " + (box - 6), "click OnClickClose");
				Assert.True(list.levelBox[box].transform.Find("progress").localScale.x > 0);
				server.Restart(db => db.levels.First(l => l._id == ids[1]).pages.RemoveRange(1, 3));
				s.Do("click OnClickClose", "click OnClickTop", "wait 2");
				list = (StateListLevelsCloud)Process.stateProcess;
				Assert.Equal("TOP 1", list.textPager.text);
				Assert.StartsWith("Kites", CellText(list, 6, "mask/title"));

				s.Do("click OnClickClose", "click OnClickOpenSearch", "input input_levelName kites 4", "click OnClickSearch", "wait 2");
				list = (StateListLevelsCloud)Process.stateProcess;
				Assert.Equal("Kites 4", CellText(list, 6, "mask/title"));
				Assert.Null(CellText(list, 7, "mask/title"));
				s.Do("click OnClickLevel 0");
				Assert.True(s.OnScreen<StateDetailLevel>(1));
				s.Do("click OnClickLike", "wait 1");
				Assert.Equal(new[] { ids[3] }, server.Stored().users["device-of-bob"].favorites);

				// The Random cell plays one of the level list's difficulty; a win marks its cell.
				s.Do("click OnClickClose", "click OnClickClose", "click OnClickEasy", "wait 1", "click OnClickLevel 0");
				Assert.True(s.OnScreen<StatePlayLevel>(5));
				s.Do("wait 1", "touch 280 90", "wait 3", "release");
				Assert.True(s.OnScreen<StateVictory>(1));
				s.Do("click OnClickClose", "wait 2");
				list = (StateListLevelsCloud)Process.stateProcess;
				Assert.Equal(1, Enumerable.Range(7, 6).Count(n => list.levelBox[n].transform.Find("check").gameObject.activeSelf));

				s.Do("click OnClickClose", "click OnClickClose", "click OnClickFavorites", "wait 2");
				list = (StateListLevelsCloud)Process.stateProcess;
				Assert.Equal("FAVORITES 1", list.textPager.text);
				Assert.Equal("Kites 4", CellText(list, 6, "mask/title"));
				Assert.Equal("2", CellText(list, 6, "mask/Likes"));
			}
		}
	}

	[Fact]
	public void AnInvitationLinkFindsTheLevelLikesItAndPlaysIt()
	{
		using (Server server = new Server())
		{
			string id = Published(server, Level.DIFFICULTY.UNTESTED, "Kites")[0];
			using (Session s = new Session(server, "device-of-bob"))
			{
				// A returning player (signed in before) launches the game with the link.
				Assert.True(s.SignedIn());
				s.Restart("dyg://" + id + "/Ada");
				Assert.True(s.SignedIn());
				s.Do("wait 2");
				Assert.Contains("text: Accept invitation of Ada?", s.Do("screen"));
				Assert.Equal(new[] { id }, server.Stored().users["device-of-bob"].favorites);

				s.Do("click PlayInvite");
				Assert.True(s.OnScreen<StatePlayLevel>(5));
				s.Do("wait 1", "touch 280 90", "wait 3", "release");
				Assert.True(s.OnScreen<StateVictory>(1));
				Assert.Equal(1, server.Stored().levels.Single().runs);
				// The level has no list of its own, so its best time is kept with the level alone.
				Assert.DoesNotContain(s.log, l => l.Contains("Cannot find listLevels"));
			}
		}
	}

	// ---------------------------------------------------------------- rules

	[Fact]
	public void PublishingIsRefusedWithoutAWonRunOrWithTooFewDiamonds()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			Process.SetState(typeof(StateBuildCompute), new Scenario { filename = Picture(s.dataPath) });
			Assert.True(s.OnScreen<StateBuildSetup>());
			s.Do("click OnClickPublish", "wait 1");
			StateBuildPublish publish = (StateBuildPublish)Process.stateProcess;
			Assert.True(publish.tips_needFinished.activeSelf);

			// A test run left before the end does not count: the publish button asks for one again.
			s.Do("click OnClickPublish");
			Assert.True(s.OnScreen<StatePlayLevel>(1));
			s.Do("click OnClickClose");
			Assert.True(s.OnScreen<StateBuildPublish>(1));
			s.Do("click OnClickPublish");
			Assert.True(s.OnScreen<StatePlayLevel>(1));
			s.Do("touch 280 90", "wait 3", "release");
			Assert.True(s.OnScreen<StateBuildPublish>(1));
			publish = (StateBuildPublish)Process.stateProcess;
			Assert.False(publish.tips_needFinished.activeSelf);

			// Won, but without the full version or 4 diamonds: nothing is sent.
			s.Do("click OnClickPublish", "click OnClickPublishYES", "click BuyDialog_OK", "wait 2");
			Assert.Equal(StateBuildPublish.State.READY_TO_PUBLISH, publish.uploadingLevel);
			Assert.Empty(s.server.Stored().levels);
		}
	}

	[Fact]
	public void APlayersRejectionCarriesNoReasonAModeratorsGivesOne()
	{
		using (Server server = new Server())
		{
			Published(server, Level.DIFFICULTY.UNTESTED, "Kites", "Clouds");
			using (Session s = new Session(server, "device-of-mod"))
			{
				Assert.True(s.SignedIn());
				ReachSeason3(s);
				s.Do("click OnClickPlay", "click OnClickPlayCatalog", "click OnClickUnrated", "wait 2", "click OnClickFirstDialogOK", "click OnClickRefuse", "wait 2");
			}
			GameServer.Level first = server.Stored().levels.Single(l => l.status == "REJECTED");
			Assert.Equal("REJECTED", first.votes["device-of-mod"].vote);
			Assert.Null(first.votes["device-of-mod"].reason);

			server.Restart(db => db.users["device-of-mod"].role = "MODERATOR");

			// Signed in again: the stored role, and the season reached with the stored wallet.
			using (Session s = new Session(server, "device-of-mod"))
			{
				Assert.True(s.SignedIn());
				s.Do("wait 2", "click OnClickPlay", "click OnClickPlayCatalog", "click OnClickUnrated", "wait 2", "click OnClickFirstDialogOK", "click OnClickRefuse");
				StateUnratedLevel unrated = (StateUnratedLevel)Process.stateProcess;
				Assert.True(unrated.gameObject_dialogSelectRejectReason.activeSelf);
				s.Do("click reasonList[2]", "wait 2");
				GameServer.Level second = server.Stored().levels.Single(l => l._id != first._id);
				Assert.Equal(new[] { "REJECTED", "COPYRIGHTED_CONTENT", "COPYRIGHTED_CONTENT" }, new[] { second.status, second.votes["device-of-mod"].reason, second.description });
				// The screen goes on to the next level: none is left.
				Assert.True(unrated.gameObject_dialogNoLevelToTest.activeSelf);
			}
		}
	}

	[Fact]
	public void ASearchThatFindsNothingAndALinkToAMissingLevelLeaveThePlayerWhereTheyAre()
	{
		using (Server server = new Server())
		{
			Published(server, Level.DIFFICULTY.EASY, "Kites");
			using (Session s = new Session(server, null, "dyg://0123456789ab/Ada"))
			{
				Assert.True(s.SignedIn());
				s.Do("wait 2", "click PlayInvite", "wait 1");
				Assert.True(s.OnScreen<StateMainMenu>(1));
				Assert.All(server.Stored().users.Values, u => Assert.DoesNotContain("0123456789ab", u.favorites));

				ReachSeason3(s);
				s.Do("click OnClickPlay", "click OnClickPlayCatalog", "click OnClickOpenSearch", "input input_levelName ki", "click OnClickSearch");
				Assert.True(s.OnScreen<StatePlayCatalog>(1));
				s.Do("input input_levelName dragons", "click OnClickSearch", "wait 2");
				StateListLevelsCloud list = (StateListLevelsCloud)Process.stateProcess;
				Assert.True(list.levelBox.All(box => !box.activeSelf));
				Assert.Equal("PAGE 1", list.textPager.text);
			}
		}
	}
}
