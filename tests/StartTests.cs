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
			Assert.True(s.Until(() => AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED));
			Assert.True(s.OnScreen<StateMainMenu>());
			s.Do("wait 1");
			string screen = s.Do("screen");
			Assert.Contains("text: LOGGED", screen);
			Assert.Contains("login: AUTHENTICATED", screen);
		}
	}
}
