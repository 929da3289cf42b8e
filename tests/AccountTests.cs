/*
 * Drives the game through TestGame's screen helpers (Click, Type, LogIn, Register) against a local
 * account server, then checks screen text, the telemetry lines in game.Output and files under
 * game.DataPath. Each test starts its own game and disposes it at the end. Within a test, Register
 * and LogIn change the Pops session that later steps read. Store and inventory state are reached
 * through StoreController, PopsInventory and the Prime31.GoogleIAB purchase hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Register, log in (also offline), reset password, full version, news feed, offers; the inventory's products rule.
public class AccountTests
{
	[Fact]
	public void RegisterShowsEachMessageThenLogsIn()
	{
		using (var game = new TestGame().Start())
		{
			game.Click("Login");
			game.Click("Register");
			// Each tuple gives the error expected on the next Register click, then the field and
			// value typed to clear it. The order matters because validation reports one error per
			// click. The last four pairs show that day, month and year are checked together, so a
			// date can still be refused after every date field has a value.
			foreach (var (message, field, value) in new[] { ("Email is invalid.", "Email", "ann@example.com"), ("Password is invalid.", "Password", "passw"),
				("Password is invalid.", "Password", "secret1"), ("Password doesn't match.", "Confirm password", "secret1"),
				("Please select a country.", "Country", "1"), ("Please select a language.", "Language", "1"),
				("Please select year.", "Year", (DateTime.Today.Year - 1901).ToString()), ("Birth date is invalid.", "Day", "30"),
				("Birth date is invalid.", "Month", "3"), ("Please select day.", "Day", "29"), ("Birth date is invalid.", "Year", "80") })
			{
				// The assertion runs before typing, so it checks the error left by the previous
				// tuple's value.
				Assert.Contains(message, game.Click("Register"));
				game.Type(field, value);
			}
			var screen = game.Click("Register");
			// Both events must appear in this order on consecutive lines; \r?\n accepts either
			// newline style.
			Assert.Matches(@"telemetry: create_account\r?\ntelemetry: create_account_login", game.Output.ToString());
			// A successful registration also logs in and writes this session file.
			Assert.True(File.Exists(Path.Combine(game.DataPath, "session2.dat")));
			Assert.Contains("] Chapters", screen);
		}
	}

	[Fact]
	public void LogInRefusesAWrongPasswordAndRemembersTheEmail()
	{
		using (var game = new TestGame().Start())
		{
			// With the server disposed, the login attempt reaches no server and the screen reports
			// being offline. StartServer brings the server back for the rest of the test.
			game.Server.Dispose();
			Assert.Contains("offline", game.LogIn("ann@example.com", "wrong1"));
			game.StartServer();
			game.Register("ann@example.com", "secret1");
			// The password field still holds the wrong value typed by LogIn, so this attempt fails
			// against the running server.
			Assert.Contains("Failure", game.Click("Log in"));
			Assert.False(Pops.instance.IsLoggedIn());
			game.Type("Password", "secret1");
			Assert.Contains("] Chapters", game.Click("Log in"));
			Assert.True(Pops.instance.IsLoggedIn());
			// After a restart, the login screen fills in the last email used.
			game.Restart();
			Assert.Contains("Email: ann@example.com", game.Click("Login"));
		}
	}

	[Fact]
	public void LogInAsAnotherAccountShowsOnlyItsOwnProgress()
	{
		// Start links to Hangar, a checkpoint passage that leads to victory, so walking once
		// leaves saved progress for the logged-in account.
		using (var game = new TestGame(Twine.Story("Chapter 1", 1, "Start", "Start", "Dawn.\n[[Walk|Hangar]]", "Hangar #checkpoint", "Anna waves.\n[[Land|victory]]")).Start())
		{
			game.Register("ann@example.com", "secret1");
			game.Register("bob@example.com", "secret2");
			game.LogIn("ann@example.com", "secret1");
			game.Click("Chapters");
			game.Click("Chapter 1");
			game.Click("Walk");
			game.Click("Menu");
			// Switching to the second account must drop the first account's progress: there is no
			// Continue entry, and Chapter 1 opens at its first passage.
			Assert.DoesNotContain("] Continue", game.LogIn("bob@example.com", "secret2"));
			game.Click("Chapters");
			Assert.Contains("Dawn.", game.Click("Chapter 1"));
		}
	}

	[Fact]
	public void ResetPasswordSendsMailOnlyForAKnownEmail()
	{
		using (var game = new TestGame().Start())
		{
			game.Register("ann@example.com", "secret1");
			game.Click("Login");
			game.Click("Forgot password");
			// Typing the email submits the reset request, and the reply is shown at once.
			Assert.Contains("Email Sent", game.Type("Email", "ann@example.com"));
			Assert.Contains("] Log in", game.Click("ok"));
			game.Click("Forgot password");
			// An email with no account gets the error reply instead.
			Assert.Contains("Oooops", game.Type("Email", "bob@example.com"));
		}
	}

	[Fact]
	public void UnpaidPurchaseFailsAndRestoreFindsTheStorePurchase()
	{
		using (var game = new TestGame().Start())
		{
			game.Click("Chapters");
			Assert.Contains("Full Version", game.Click("Chapter 3"));
			// No store purchase is recorded yet, so buying fails and writes the failure telemetry.
			game.Click("Get Now");
			Assert.Contains("telemetry: buy_full_version_failed", game.Output.ToString());
			Assert.False(StoreController.instance.OwnsFullVersion());
			// Records a purchase with the store so that Restore purchases finds it, and the full
			// version type becomes "store".
			Prime31.GoogleIAB.RecordPurchaseForTest("full_version");
			game.Click("Back");
			game.Click("Options");
			game.Click("Restore purchases");
			Assert.True(StoreController.instance.OwnsFullVersion());
			Assert.Equal("store", StoreController.instance.GetFullVersionType());
		}
	}

	[Fact]
	public void InventoryOwnsTheParadoxProductsOfTheAccount()
	{
		using (var game = new TestGame().Start())
		{
			int calls = 0;
			// This load happens before any login but still runs its callback. calls ends at 2, one
			// per LoadInventory.
			PopsInventory.instance.LoadInventory(() => calls++);
			game.Register("ann@example.com", "secret1");
			game.LogIn("ann@example.com", "secret1");
			Assert.False(PopsInventory.instance.OwnsProduct("sku1"));
			game.Server.AddProduct("ann@example.com", "sku1");
			game.Server.AddProduct("ann@example.com", "sku2");
			PopsInventory.instance.LoadInventory(() => calls++);
			Assert.Equal(2, calls);
			Assert.True(PopsInventory.instance.OwnsProduct("sku1") && PopsInventory.instance.OwnsProduct("sku2"));
			// 445630 was never added to this account, so ownership follows exactly the server's
			// product list.
			Assert.False(PopsInventory.instance.OwnsProduct("445630"));
		}
	}

	[Fact]
	public void NewsFeedRotatesTitlesAndOpensTheShownOne()
	{
		using (var game = new TestGame().Start())
		{
			Assert.Contains("] News Feed Offline", game.Screen());
			var feed = Path.Combine(game.ServerFiles, "head", "feeds", "alloallo");
			Directory.CreateDirectory(feed);
			File.WriteAllText(Path.Combine(feed, "feed.json"), "{\"entries\":[{\"title\":\"Spring update\",\"url\":\"https://news.example/1\"},{\"title\":\"New chapter\",\"url\":\"https://news.example/2\"}]}");
			game.Restart();
			StandIn.RunSeconds(4);
			Assert.Contains("] New chapter", game.Screen());
			StandIn.RunSeconds(5);
			game.Click("Spring update");
			Assert.Contains("OpenURL: https://news.example/1", game.Output.ToString());
		}
	}

	[Fact]
	public void OffersParseAndOnlyAKnownOneIsClaimedWhenLoggedIn()
	{
		using (var game = new TestGame().Start())
		{
			var dir = Path.Combine(game.ServerFiles, "bertil", "offers");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "alloallo_stage"), "[{\"id\":7,\"key\":\"alloallo.product.gift\",\"metadata\":{\"title\":\"Gift\"},\"items\":[\"alloallo.product.chapter4\"]}]");
			var offers = new List<PopsOffer>();
			Pops.instance.LoadOffers(r => r.list.ForEach(o => offers.Add(new PopsOffer(o))));
			Assert.Equal((7, "Gift", "gift", "chapter4"), (offers[0].id, offers[0].title, offers[0].StoreKey, offers[0].items[0]));
			var results = new List<string>();
			JSONCallback result = r => results.Add(r.GetField("result").str);
			Pops.instance.OrderGratisOffer(7, result, result);
			game.Register("ann@example.com", "secret1");
			game.LogIn("ann@example.com", "secret1");
			Pops.instance.OrderGratisOffer(7, result, result);
			Pops.instance.OrderGratisOffer(8, result, result);
			Assert.Equal(new[] { "offline", "Success", "Failure" }, results);
		}
	}
}
