/*
 * Calls GameController and StoreController directly on a three-chapter game whose passages link
 * straight to victory. The first test checks neighbours by chapter number, that ResetToChapter
 * clears only later chapters, and that beginning a chapter copies the previous chapter's
 * variables. The second checks that a full version from either source survives a server restart
 * and a game restart.
 */
using System.Collections;
using Xunit;

// Rules the chapters rest on: GameController's checkpoints by chapter, and the store's transaction file.
public class CheckpointRulesTests
{
	static TestGame Three()
	{
		string[] stories = new string[3];
		for (int i = 1; i <= 3; i++)
			stories[i - 1] = Twine.Story("C" + i, i, "P", "P", "C" + i + " starts.\n[[victory]]");
		return new TestGame(stories).Start();
	}

	[Fact]
	public void CheckpointsFollowChapterOrderResetOnlyLaterChaptersAndCarryVariables()
	{
		using (var game = Three())
		{
			var gc = GameController.instance;
			Assert.Equal("C1", gc.GetPreviousCheckPoint("C2").story.Name);
			Assert.Equal("C3", gc.GetNextCheckPoint("C2").story.Name);
			Assert.Null(gc.GetPreviousCheckPoint("C1"));
			Assert.Null(gc.GetNextCheckPoint("C3"));
			// An unknown name has no neighbour, just as the first chapter has no previous one and
			// the last has no next one.
			Assert.Null(gc.GetPreviousCheckPoint("Nope"));

			foreach (var name in new[] { "C1", "C2", "C3" })
				gc.SaveCheckPoint(gc.GetCheckPoint(name).story, 1, new Hashtable { { "gold", name } }, StoryStatus.READING);
			// Chapter 2 keeps its saved state, while chapter 3 goes back to AVAILABLE with node 0
			// and no variables.
			gc.ResetToChapter(2);
			Assert.Equal(StoryStatus.READING, gc.GetCheckPoint("C2").status);
			var c3 = gc.GetCheckPoint("C3");
			Assert.Equal(new object[] { StoryStatus.AVAILABLE, 0, 0 }, new object[] { c3.status, c3.node, c3.variables.Count });

			var c1 = gc.GetCheckPoint("C1");
			// Beginning C2 starts from a copy of C1's saved variables, so changes made in C2 leave
			// C1's checkpoint unchanged.
			StoryController.instance.BeginStory(gc.GetCheckPoint("C2").story);
			var carried = StoryController.instance.GetCurrentVariables();
			Assert.Equal("C1", carried["gold"]);
			Assert.NotSame(c1.variables, carried);
			// C1 has no earlier chapter, so it begins with no variables.
			StoryController.instance.BeginStory(c1.story);
			Assert.Empty(StoryController.instance.GetCurrentVariables());
		}
	}

	[Theory]
	[InlineData(true, "pre-order")]
	[InlineData(false, "store")]
	public void FullVersionIsKeptInTheTransactionFileAndOpensChapterThree(bool preorder, string type)
	{
		using (var game = Three())
		{
			if (preorder)
			{
				game.Register("ann@example.com", "secret1");
				// Product 445630 on the account makes the full version count as a pre-order.
				game.Server.AddProduct("ann@example.com", "445630");
				game.LogIn("ann@example.com", "secret1");
			}
			else
			{
				Prime31.GoogleIAB.RecordPurchaseForTest("full_version");
				StoreController.instance.Restore();
			}
			Assert.Equal(type, StoreController.instance.GetFullVersionType());
			// The server and then the game are restarted, so the type must be read back from the
			// local transaction file.
			game.Server.Dispose();
			game.StartServer();
			game.Restart();
			Assert.True(StoreController.instance.OwnsFullVersion());
			Assert.Equal(type, StoreController.instance.GetFullVersionType());
			game.Click("Chapters");
			Assert.Contains("C3 starts.", game.Click("Chapter 3"));
		}
	}
}
