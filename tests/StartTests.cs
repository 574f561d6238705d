using System.IO;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartCopiesTheCampaignAndOpensTheMainMenu()
	{
		using (Session s = new Session())
		{
			Assert.True(s.OnScreen<StateMainMenu>());
			Assert.True(File.Exists(Path.Combine(s.dataPath, "CAMPAIGN", "CAMPAIGN.llv")));
			Assert.Contains("screen: StateMainMenu", s.Do("screen"));
			Assert.DoesNotContain(s.log, l => l.Contains("Failed to initialize Unity Ads"));
		}
	}

	[Fact]
	public void SignInCreatesTheAccountAndShowsLoggedAs()
	{
		using (Session s = new Session())
		{
			// The server goes away between the login's answer (no such account) and the account's creation:
			// the sign-in fails, and the user button signs in again once the server is back.
			Assert.True(s.Until(() => AuthenticateInterface.status == AuthenticateInterface.STATUS.CREATE_REQUEST));
			s.server.server.Stop();
			Assert.True(s.Until(() => AuthenticateInterface.status == AuthenticateInterface.STATUS.FAILED, 5));
			s.server.server.Start(s.server.port, s.server.dataPath);
			Assert.True(s.OnScreen<StateMainMenu>());
			s.Do("wait 2", "click OnClickUser");
			Assert.True(s.Until(() => AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED));
			Assert.True(s.OnScreen<StateMainMenu>());
			s.Do("wait 1");
			string screen = s.Do("screen");
			Assert.Contains("text: LOGGED", screen);
			Assert.Contains("login: AUTHENTICATED", screen);
		}
	}
}
