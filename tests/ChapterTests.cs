/*
 * Builds small Twine stories with Chapter and plays them through TestGame to check the chapter
 * list, save files, the login and full-version gates, checkpoints, endings, Continue and Restart.
 * Choose wraps the two-step choice used by the ending links. Three makes a three-chapter game so
 * the gates on chapters 2 and 3 can be reached.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Stories, saves, the chapter list and its gates, following links, continue and restart.
public class ChapterTests
{
	// A chapter: P -(Go)-> Q (optionally a checkpoint) with a victory and a game over link.
	static string Chapter(string name, int chapter, string tag = "")
	{
		// The start passage is P, and tag is appended to Q's name, so " #checkpoint" makes Q a
		// checkpoint.
		return Twine.Story(name, chapter, "P", "P", name + " starts.\n[[Go|Q]]", "Q" + tag, name + " goes on.\n[[Win|victory]]\n[[Lose|gameover]]");
	}

	// Two links are choices: pick one, then Confirm.
	static string Choose(TestGame game, string link)
	{
		game.Click(link);
		return game.Click("Confirm");
	}

	static TestGame Three()
	{
		return new TestGame(Chapter("One", 1), Chapter("Two", 2), Chapter("Three", 3)).Start();
	}

	[Fact]
	public void StoriesLoadFromResourcesAndSavesMoveToTheUserAfterLogin()
	{
		using (var game = new TestGame(Chapter("Alpha", 1, " #checkpoint"), Chapter("Beta", 4)))
		{
			// The save used before login holds no valid save data. It must still exist after
			// playing, and must be gone once login moves it to the user's file.
			string defaultSave = Path.Combine(game.DataPath, "game_1234_30.dat");
			File.WriteAllText(defaultSave, "not a save");
			var list = game.Start().Click("Chapters");
			Assert.Contains("] Chapter 1 - Alpha title", list);
			Assert.Contains("] Chapter 4 - Beta title", list);
			game.Click("Chapter 1");
			game.Click("Go");
			Assert.True(File.Exists(defaultSave));
			game.Click("Menu");
			game.Register("ann@example.com", "secret1");
			game.LogIn("ann@example.com", "secret1");
			Assert.True(File.Exists(Path.Combine(game.DataPath, "game_" + Pops.instance.GetUserId() + "_30.dat")));
			Assert.False(File.Exists(defaultSave));
			game.Restart();
			// After the restart, Continue resumes at checkpoint passage Q from the moved save.
			Assert.Contains("Alpha goes on.", game.Click("Continue"));
		}
	}

	[Fact]
	public void ChapterTwoAsksToLogInOnceAndChapterThreeNeedsTheFullVersion()
	{
		using (var game = Three())
		{
			game.Click("Chapters");
			game.Click("Chapter 1");
			game.Click("Go");
			Choose(game, "Win");
			game.Click("Chapters");
			// Reopening an already-played chapter warns before starting it over.
			Assert.Contains("Warning!", game.Click("Chapter 1"));
			game.Click("Close");
			// The first click on Chapter 2 offers the optional login. After closing it, the next
			// click opens the chapter directly.
			Assert.Contains("Login to your Nimbrel account (optional)", game.Click("Chapter 2"));
			game.Click("Close");
			Assert.Contains("Two starts.", game.Click("Chapter 2"));
			game.Click("Menu");
			game.Click("Chapters");
			Assert.Contains("Full Version", game.Click("Chapter 3"));
			// Without the full version, Get Now must not open chapter 3.
			Assert.DoesNotContain("Three starts.", game.Click("Get Now"));
			Assert.Contains("Warning!", game.Click("Chapter 1"));
			var output = game.Output.ToString();
			foreach (var e in new[] { "register_chapter_dialog_displayed", "register_chapter_skipped", "buy_full_version_failed" })
				Assert.Contains("telemetry: " + e, output);
		}
	}

	[Fact]
	public void CheckpointIsSavedAndEndingsGoToTheEndScreen()
	{
		using (var game = new TestGame(Chapter("One", 1, " #checkpoint")).Start())
		{
			game.Click("Chapters");
			game.Click("Chapter 1");
			game.Click("Go");
			// Reaching a checkpoint passage fires the checkpoint trigger on its animator.
			Assert.Equal("checkpoint", GameObject.Find("Checkpoint").GetComponent<Animator>().lastTrigger);
			game.Restart();
			Assert.Contains("One goes on.", game.Click("Continue"));
			var end = Choose(game, "Lose");
			Assert.Contains("Game Over", end);
			Assert.Contains("Chapter 1 - One title", end);
			// The counts come from Q's two links: one to victory and one to gameover.
			Assert.Contains("This chapter has 1 victory and 1 game over endings.", end);
			game.Click("Menu");
			game.Click("Continue");
			Assert.Contains("Victory!", Choose(game, "Win"));
			var output = game.Output.ToString();
			Assert.Contains("telemetry: chapter_gameover", output);
			Assert.Contains("telemetry: chapter_victory", output);
		}
	}

	[Fact]
	public void ContinueReturnsToThePassageAndAfterACompletedChapterToTheList()
	{
		using (var game = new TestGame(Chapter("One", 1)).Start())
		{
			game.Click("Chapters");
			game.Click("Chapter 1");
			game.Click("Go");
			game.Click("Menu");
			Assert.Contains("One goes on.", game.Click("Continue"));
			Choose(game, "Win");
			game.Click("Menu");
			// Once the chapter has ended in victory, Continue leads to the chapter list instead of
			// a passage.
			Assert.Contains("] Chapter 1 - One title", game.Click("Continue"));
		}
	}

	[Fact]
	public void RestartingAnEarlierChapterStartsItOverAndResetsLaterChapters()
	{
		using (var game = Three())
		{
			game.Click("Chapters");
			game.Click("Chapter 2");
			game.Click("Close");
			game.Click("Chapter 2");
			game.Click("Menu");
			game.Click("Chapters");
			game.Click("Chapter 1");
			// Restarting chapter 1 puts chapter 2 back to AVAILABLE and logs chapter_reset.
			Assert.Contains("One starts.", game.Click("Restart"));
			Assert.Equal(StoryStatus.AVAILABLE, GameController.instance.GetCheckPoint("Two").status);
			Assert.Contains("telemetry: chapter_reset", game.Output.ToString());
		}
	}
}
