using Xunit;

// Start as a new player, with auto-login success and failure; the menu with or without Continue.
public class StartTests
{
	[Fact]
	public void NewPlayerGetsTheMenuWithoutContinue()
	{
		using (var game = new TestGame().Start())
		{
			var screen = game.Screen();
			Assert.Contains("] Chapters", screen);
			Assert.DoesNotContain("Continue", screen);
			Assert.Contains("telemetry: start_has_never_logged_in", game.Output.ToString());
			Pops.instance.BuildRoutes(true);
			new UnityEngine.GameObject("Pops").AddComponent<Pops>();
			Assert.Contains("/sandbox/", Pops.routes[Route.LOGIN]);
		}
	}

	[Fact]
	public void SavedSessionLogsInAutomaticallyAndTheMenuOffersContinue()
	{
		using (var game = new TestGame().Start())
		{
			game.Register("ann@example.com", "secret1");
			game.LogIn("ann@example.com", "secret1");
			game.Click("Chapters");
			game.Click("Chapter 1");
			game.Restart();
			Assert.Contains("telemetry: login", game.Output.ToString());
			Assert.True(Pops.instance.IsLoggedIn());
			Assert.Contains("] Continue", game.Screen());
		}
	}

	[Fact]
	public void RefusedSavedSessionStillReachesTheMenu()
	{
		using (var game = new TestGame().Start())
		{
			game.Register("ann@example.com", "secret1");
			game.LogIn("ann@example.com", "secret1");
			game.Server.Dispose();
			game.StartServer();
			game.Restart();
			Assert.Contains("telemetry: start_auto_login_fail", game.Output.ToString());
			Assert.Contains("] Chapters", game.Screen());
		}
	}
}
