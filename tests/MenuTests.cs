// Jobs 2, 14-17 and 19 through the player: sign-in, settings, credits and progress, unlocks and
// diamonds, store and ads, and the calls that reach the device and the servers.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void SignInAppliesTheServerSettingsAndBringsBackProfileAndWallet()
	{
		using (Server server = new Server())
		{
			server.Restart(db =>
			{
				db.settings.minVersionAndroid = "9.0";
				db.settings.globalMessage = "Maintenance<br>tonight";
				db.settings.videoDelay = 42;
				db.settings.cacheLifetime = 12;
			});
			using (Session s = new Session(server, "device-of-ada"))
			{
				Assert.True(s.SignedIn());
				s.Do("wait 0.5");
				Assert.True(Game.instance.dialog_UpdateRequired.activeSelf);
				Assert.Contains("text: Maintenance tonight", s.Do("screen"));
				Assert.Equal(42, UnityAdsInterface.videoDelay);
				Assert.Equal(12, GoogleCloudInterface.cacheTime);

				s.Do("wait 2", "click OnClickUser", "input inputField_Login Ada", "click OnClickClose", "wait 1");
				// Progress as a campaign win gives it (StateVictory), then a diamond pack's worth.
				GameFlowService.instance.SetProgress(2, 3);
				GameFlowService.instance.AddDiamonds(5);
				s.Do("wait 1");
			}
			// The same device id on a fresh install: the server's profile and wallet are ahead.
			using (Session s = new Session(server, "device-of-ada"))
			{
				Assert.True(s.SignedIn());
				s.Do("wait 1");
				string screen = s.Do("screen");
				Assert.Contains("text: LOGGED AS Ada", screen);
				Assert.Contains("diamonds: 5", screen);
				Assert.Contains("season: 2 episode: 3", screen);
			}
		}
	}

	[Fact]
	public void SettingsSaveTheProfileToTheServer()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			s.Do("wait 2", "click OnClickUser");
			Assert.True(s.OnScreen<StateConfig>(1));
			// Refresh (after a video size) shows the stored profile again, so the choices come first.
			s.Do("click OnClickVideoSize 720", "click OnClickAudio", "click OnClickPush", "click OnClick_ClearCache",
				"input inputField_Login Grace", "input inputField_Mail grace@example.org", "input inputField_Year 1990",
				"click OnClickPays");
			// The country list's cells, "Not set" first: France's cell is pressed.
			List<string> cells = s.Do("screen").Split('\n').Select(l => l.Trim()).SkipWhile(l => l != "text: Not set").ToList();
			s.Do("click gameObject_paysScrollRect.Scrolling[" + cells.IndexOf("text: France") + "]");
			Assert.Contains("text: France", s.Do("screen"));
			s.Do("click OnClickClose", "wait 1");

			Assert.True(s.OnScreen<StateMainMenu>(1));
			GameServer.User user = s.server.Stored().users.Values.Single();
			Assert.Equal(new object[] { "Grace", "grace@example.org", 1990, "FR" }, new object[] { user.fullname, user.email, user.year, user.country });
			Assert.Equal(0, PlayerPrefs.GetInt("audioEnable", 1));
			Assert.False(PushInterface.instance.pushEnable);
			Assert.Equal(720, PlayerPrefs.GetInt("videoSize"));
			Assert.False(File.Exists(Path.Combine(s.dataPath, "CAMPAIGN", "CAMPAIGN.llv")));
			Assert.Contains("LOGGED AS Grace", s.Do("screen"));

			// Push switched on again: the permission is asked (the device grants it) and push is on.
			s.Do("click OnClickUser", "click OnClickPush", "wait 1");
			Assert.True(PushInterface.instance.pushEnable);
		}
	}

	[Fact]
	public void CreditsShowTermsMailAndTheHiddenDebugSwitchAndProgressShowsRank()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			s.Do("wait 2", "click OnClickScore");
			Assert.True(s.OnScreen<StateGameFlow>(1));
			Assert.Equal("Season 1", GameFlowService.instance.textRankSeason.text);
			Assert.Equal("0", GameFlowService.instance.textDiamonds.text);
			s.Do("key Escape", "click OnClickCredits");
			Assert.True(s.OnScreen<StateCredits>(1));
			StateCredits credits = (StateCredits)Process.stateProcess;
			s.Do("click OnClickTOS");
			Assert.True(credits.TOS.activeSelf);
			s.Do("key Escape", "click OnClickMail");
			Assert.False(credits.TOS.activeSelf);
			Assert.Contains(AndroidDevice.calls, c => c.StartsWith("OpenURL(mailto:") && c.Contains(Game.instance.gameData.user.ID));

			// The hidden switch: the studio's logo and the title, one after the other, six times.
			for (int i = 0; i < 6; i++)
				s.Do("click OnClickLandador", "click OnClickTitle");
			Assert.True(Game.IsDebugMode);
			Assert.Contains("toast(Debug Mode)", AndroidDevice.calls);
			s.Do("key Escape", "wait 2", "click OnClickUser");
			Assert.True(s.OnScreen<StateConfig>(1));
			Assert.True((bool)typeof(StateConfig).GetField("showPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Process.stateProcess));
		}
	}

	[Fact]
	public void DiamondsFromRewardedVideosBuyACreateSlotAndTheNextSeasonUnlocksCreate()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			s.Do("wait 2", "click OnClickBuild");
			Assert.True(GameFlowService.instance.unlockAuto_dialog.activeSelf);
			Assert.Equal("UNLOCK AT SEASON 2", GameFlowService.instance.unlockAuto_title.text);
			Assert.Contains("BuyDialog_OK is not shown", s.Do("click BuyDialog_OK"));
			// Only the store sells the full version: no button opens its unlock.
			Assert.Contains("click: no OpenUnlockDialog(FULL_VERSION)", s.Do("click OpenUnlockDialog FULL_VERSION"));

			// Two levels of the player's, from another device; the server's keeper filed the first in the campaign.
			string player = s.server.Stored().users.Keys.Single();
			s.server.AddLevel("srv0000001", player, "Kites", "S01E01");
			s.server.AddLevel("srv0000002", player, "Clouds");

			// Season 1 done (a save past its last episode): the campaign offers the next season, without
			// waiting, free while the player has fewer diamonds than its price.
			Assert.True(GameFlowService.instance.Load(new GameFlow { episode = 8 }.ToString()));
			s.Do("click Onclick_UnlockAuto", "click OnClickPlay");
			Assert.True(s.Until(() => GameFlowService.instance.unlock_dialogSeason.activeSelf));
			s.Do("click BuyDialog_OK", "wait 1");
			Assert.Equal(2, GameFlowService.instance.GetUnlockedSeason());
			Assert.Contains("removeAlarm(0)", AndroidDevice.calls);
			Assert.True(GameFlowService.instance.IsUnlocked(FLOW.CREATE));
			Assert.Same(GameFlowService.instance.icon_createSlot, GameFlowService.instance.image_NotifIcon.sprite);
			s.Do("click OnClickClose", "wait 1");
			Assert.False(((StateMainMenu)Process.stateProcess).flowBuildLock.activeSelf);

			// Both create slots taken: too few diamonds opens the store; its video, watched to the end, gives one.
			s.Do("click OnClickBuild", "input inputField_Login Eve", "click OnClickChangePseudo");
			Assert.True(s.OnScreen<StateListLevelsLocal>(5));
			s.Do("click OnClickAddLevel");
			for (int i = 0; i < 3; i++)
				s.Do("click BuyDialog_OK", "click OnClick_Purchase video", "wait 16");
			Assert.Equal(3, GameFlowService.instance.GetDiamonds());
			s.Do("click BuyDialog_OK");
			Assert.Equal(3, GameFlowService.instance.GetUnlockedCreateSlot());
			Assert.Equal(0, GameFlowService.instance.GetDiamonds());
			Assert.False(GameFlowService.instance.IsUnlocked(FLOW.FULL_VERSION));

			string wallet = GameFlowService.instance.ToString();
			Assert.Contains("CREATE:True", wallet);
			Assert.Equal(wallet, PlayerPrefs.GetString("save"));
			Assert.Equal(wallet, s.server.Stored().users.Values.Single().wallet);
		}
	}

	[Fact]
	public void TheStoreListsItsProducts()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			s.Do("wait 2", "click ShowPurchasePage");
			IAPInterface iap = IAPInterface.instance;
			Assert.True(iap.gameObject_PurchaseDialog.activeSelf);
			Assert.Equal(new[] { "10", "200", "Full Version" }, new[] { iap.text_TitleDiamonds_10.text, iap.text_TitleDiamonds_200.text, iap.text_TitleFullVersion.text });
		}
	}

	[Fact]
	public void AlarmsAndAnalyticsReachTheDeviceAndTheServer()
	{
		using (Session s = new Session())
		{
			Assert.True(s.SignedIn());
			Assert.Contains("setAlarm(1, New levels are waiting for you, Click to play, 604800)", AndroidDevice.calls);
			s.Do("wait 2");
			lock (s.server.server.hits)
				Assert.Contains(s.server.server.hits, h => h.Contains("t=appview") && h.Contains("cd=StateInit") && h.Contains("&cid="));
		}
	}
}
