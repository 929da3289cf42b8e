/*
 * Checks app-wide behaviour through the same TestGame helpers: focus telemetry, options kept
 * across a restart and applied to passage text, the sound controller's music and effect-loop
 * sources, the back history and Escape, the loading screen, and outbound links read from
 * "OpenURL:" lines in game.Output. StandIn sends focus events, advances simulated time and records
 * whether quit was called.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Telemetry and focus, settings, sound, back/Escape/loading screen and links; going back with a view twice in the history, the birth month sent and the register button on a second visit.
public class AppTests
{
	[Fact]
	public void FocusLostAndRegainedPostsExitAndHotStart()
	{
		using (var game = new TestGame().Start())
		{
			// Losing focus must log exit_game with a session length, and regaining it must log a
			// hot start after the cold start at launch. The pattern requires that order.
			StandIn.SendFocus(false);
			StandIn.SendFocus(true);
			Assert.Matches(@"start_game loadtype=cold[\s\S]*exit_game session_length=\d+ exit_type=exit[\s\S]*start_game loadtype=hot", game.Output.ToString());
		}
	}

	[Fact]
	public void SettingsAreKeptAfterRestartAndUsedByThePassage()
	{
		using (var game = new TestGame().Start())
		{
			game.Click("Options");
			// Font size and Font take indices; they read back as 1 and Sans after the restart.
			foreach (var (field, value) in new[] { ("Master volume", "0.5"), ("Music volume", "0.25"), ("Effect volume", "0.75"), ("Font size", "1"), ("Font", "1"), ("Quality", "1") })
				game.Type(field, value);
			game.Restart();
			var screen = game.Click("Options");
			foreach (var shown in new[] { "Master volume: 0.5 ", "Music volume: 0.25 ", "Effect volume: 0.75 ", "Font size: 1 ", "Font: Sans ", "Quality: 1 " })
				Assert.Contains(shown, screen);
			Assert.Equal(1, QualitySettings.GetQualityLevel());
			game.Click("Back");
			game.Click("Chapters");
			var culture = CultureInfo.CurrentCulture;
			// Under Swedish culture the decimal separator is a comma, so opening the passage here
			// checks that the settings telemetry still writes 0.5 with a dot.
			CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
			game.Click("Chapter 1");
			CultureInfo.CurrentCulture = culture;
			// Font size index 1 becomes font_size=60, the same size asserted on the passage text
			// below.
			Assert.Contains("telemetry: settings font_size=60 font_family=Sans master_volume=0.5 music_volume=0.25 effect_volume=0.75", game.Output.ToString());
			var text = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.text.Contains("Dawn over the field"));
			Assert.Equal("Sans", text.font.fontInfo.Name);
			Assert.Equal(60f, text.fontSize);
		}
	}

	[Fact]
	public void SoundsPlayAndStopByKind()
	{
		using (var game = new TestGame().Start())
		{
			Directory.CreateDirectory(Path.Combine(game.ResourcesPath, "Sounds"));
			foreach (var name in new[] { "theme_music", "wind" })
				File.WriteAllBytes(Path.Combine(game.ResourcesPath, "Sounds", name + ".wav"), Convert.FromBase64String("UklGRiQAAABXQVZFZm10IBAAAAABAAEAQB8AAEAfAAABAAgAZGF0YQAAAAA="));
			var sound = SoundController.instance;
			Action play = () => { sound.Play("theme_music", true); sound.Play("wind", true); };
			play();
			Assert.True(sound.music.isPlaying && sound.effectLoop.isPlaying);
			Assert.Equal("wind", sound.effectLoop.clip.name);
			// Compared to three decimal places to allow for float rounding.
			Assert.Equal(0.8f * 0.6f, sound.music.volume, 3);
			sound.StopMusic();
			Assert.False(sound.music.isPlaying);
			Assert.True(sound.effectLoop.isPlaying);
			sound.StopEffects();
			Assert.False(sound.effectLoop.isPlaying);
			play();
			// Stopping by name halts only the matching loop, and the music keeps playing.
			sound.Stop("wind");
			Assert.True(sound.music.isPlaying && !sound.effectLoop.isPlaying);
			play();
			// An empty name stops both the music and the effect loop.
			sound.Stop("");
			Assert.False(sound.music.isPlaying || sound.effectLoop.isPlaying);
		}
	}

	[Fact]
	public void BackAndEscapeGoBackAndTheLoadingScreenHides()
	{
		using (var game = new TestGame().Start())
		{
			game.Register("ann@example.com", "secret1");
			game.Click("Login");
			game.Type("Email", "ann@example.com");
			game.Type("Password", "secret1");
			// The Log in control goes straight to HostScreen.Apply instead of game.Click, and the
			// screen read just after still shows the checkpoint loading message.
			HostScreen.Apply(game.Control("Log in").ToString());
			Assert.Contains("Loading Checkpoints ...", game.Screen());
			LoadingScreenController.instance.Show();
			// Show and Hide take effect over time, so simulated seconds are run before each check.
			StandIn.RunSeconds(2);
			Assert.Contains("Loading...", game.Screen());
			LoadingScreenController.instance.Hide();
			StandIn.RunSeconds(2);
			Assert.DoesNotContain("Loading", game.Screen());
			game.Click("Options");
			Assert.Contains("] Chapters", game.Click("Back"));
			game.Click("Chapters");
			// From Chapters, Escape goes back to the main menu without quitting; a second Escape
			// from the main menu quits.
			Assert.Contains("] Options", game.Input("esc"));
			Assert.False(StandIn.QuitCalled);
			game.Input("esc");
			Assert.True(StandIn.QuitCalled);
		}
	}

	[Fact]
	public void OptionLinksOpenTheirAddresses()
	{
		using (var game = new TestGame().Start())
		{
			game.Click("Options");
			foreach (var (label, url) in new[] { ("Support", "http://support.example"), ("Facebook", "http://www.facebook.com/examplegame/"),
				("Twitter", "http://twitter.com/ExampleGame"), ("Forum", "http://forum.example/forum/index.php?forums/example-game.1/"), ("Google", "http://support.example") })
			{
				// Only output written after this click is searched, so each link is checked on its
				// own. Google opens the same address as Support.
				int before = game.Output.ToString().Length;
				game.Click(label);
				Assert.Contains("OpenURL: " + url + Environment.NewLine, game.Output.ToString().Substring(before));
			}
		}
	}

	[Fact]
	public void BackWithAViewTwiceInTheHistoryGoesToTheLastOne()
	{
		using (var game = new TestGame().Start())
		{
			// The history gets the passage view twice here: once from Chapter 1 and once from
			// Continue.
			game.Click("Chapters");
			game.Click("Chapter 1");
			game.Click("Menu");
			game.Click("Continue");
			game.Click("Skills");
			// Back from Skills returns to the passage. Escape from there must then skip the
			// earlier passage entry and land on the menu.
			Assert.Contains("Dawn over the field", game.Click("Back"));
			var screen = game.Input("esc");
			Assert.Contains("] Continue", screen);
			Assert.DoesNotContain("Dawn over the field", screen);
		}
	}

	[Fact]
	public void RegisterSendsTheChosenBirthMonth()
	{
		using (var game = new TestGame().Start())
		{
			game.Click("Login");
			game.Click("Register");
			foreach (var (field, value) in new[] { ("Email", "ann@example.com"), ("Password", "secret1"), ("Confirm password", "secret1"),
				("Country", "1"), ("Language", "1"), ("Year", "80"), ("Month", "2"), ("Day", "30") })
				game.Type(field, value);
			// These values, month included, must be accepted by the server, so the registration
			// ends logged in.
			game.Click("Register");
			Assert.True(Pops.instance.IsLoggedIn());
		}
	}

	[Fact]
	public void RegisterButtonWorksOnASecondVisit()
	{
		using (var game = new TestGame().Start())
		{
			game.Click("Login");
			game.Click("Register");
			// Leaving and reopening the Register view must leave its button working, so the next
			// click shows the first validation error.
			game.Click("Back");
			game.Click("Register");
			Assert.Contains("Email is invalid.", game.Click("Register"));
		}
	}
}
