/*
 * Checks how passages appear to the player by building small stories, starting a TestGame and
 * reading its rendered screen text or the scene objects under ViewController.instance. Each test
 * opens the first chapter through the "Chapters" and "Chapter 1" buttons before checking anything.
 * The tests cover macros and style tags, images, smudges, animations and sounds, skill, damage and
 * relation notices, and link choices with their Confirm button. They also cover the skills,
 * relations and plane screens.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A passage as the player sees it, and the skills, relations and plane screens.
public class PassageTests
{
	static GameObject Page => ((ViewPassage)ViewController.instance.viewPassage).page1;

	/// <summary>
	/// Passages are given as name, text pairs. An "End" passage linking to victory is appended so
	/// every story can link to End. The first name is also passed on its own to Twine.Story.
	/// </summary>
	static TestGame Game(params string[] passages)
	{
		return new TestGame(Twine.Story("Test", 1, passages[0], passages.Concat(new[] { "End", "Fin.\n[[Done|victory]]" }).ToArray()));
	}

	static void Begin(TestGame game)
	{
		game.Click("Chapters");
		game.Click("Chapter 1");
	}

	[Fact]
	public void MacrosAndStyleTagsBecomeTheShownText()
	{
		// Traced: $hp goes 3, then it - 1 gives 2, so the first if fails and else-if ($hp > 1)
		// shows "Two". $none is never set and prints as 0.
		using (var game = Game("Start", "(set: $n to \"Anna\")(set: $hp to 3)(set: $hp to it - 1)[tap left](set: $m to -1)(if: $hp is 3)[Three](else-if: $hp > 1)[Two](else:)[None] (if: $n is \"Anna\")[Hi]"
			+ " (print: $n) ''bold'' //it// (#990100)[red] (size:120%)[big] (print: $m) (print: $none) \"Go & see\"\n[[Go|End]]").Start())
		{
			Begin(game);
			// Markup becomes rich-text tags: '' to <b>, // to <i>, a colour hook to a colour tag
			// and size: to a size tag. The quotes and the ampersand stay as written.
			Assert.Contains("Two Hi Anna <b>bold</b> <i>it</i> <#990100>red</color> <size=120%>big</size> -1 0 \"Go & see\"\n", game.Screen());
		}
	}

	[Fact]
	public void ImageSmudgeAnimationAndSoundAreAdded()
	{
		using (var game = Game("Start", "Look.\n[image placeholder]\n[effect smudge balloon]\n[animation play takeoff]\n[sound engine]\n[sound missing]\n"
			+ "[effect smudge \"the balloon\" 2]\n[[Go|End]]\nHold on."))
		{
			// The 44-byte file is written before Start so that "[sound engine]" finds a clip while
			// "[sound missing]" finds none. That is why exactly one AudioSource is expected.
			File.WriteAllBytes(Directory.CreateDirectory(Path.Combine(game.ResourcesPath, "Sounds")).FullName + "/engine.wav", new byte[44]);
			game.Start();
			Begin(game);
			Assert.NotNull(Page.GetComponentInChildren<PassagePhotoHelper>().photo.sprite);
			Assert.Equal("takeoff", Page.GetComponentInChildren<Animator>().lastTrigger);
			Assert.Equal("engine", Assert.Single(Page.GetComponentsInChildren<AudioSource>()).clip.name);
			Assert.DoesNotContain("(revealed)", game.Screen());
			// Both smudge lines render as a control ending in "(smudged ink)", one with a quoted
			// name and a number. Clicking the first reveals its text and drops its Image alpha to
			// 0.3 or below.
			Assert.Equal(2, Regex.Matches(game.Screen(), @"\] \(smudged ink\)\n").Count);
			Assert.Contains("\nHold on.\n", game.Screen());
			Assert.Contains("(revealed)", game.Click("(smudged ink)"));
			Assert.True(Page.GetComponentInChildren<RemoveInkSmudge>().GetComponent<Image>().color.a <= 0.3f);
		}
	}

	[Fact]
	public void SkillDamageAndRelationNoticesAreShown()
	{
		using (var game = Game("Start", "(set: $skill_flying to 3)(set: $skill_flying_name to \"Flying\")(set: $planehp_engine to 5)(set: $relation_anna to 5)\n"
			+ "[skill flying 1]\n[skill flying -2]\n[damage engine 1]\n[relation anna 1 \"Don't crash\"]\n[[Go|End]]").Start())
		{
			Begin(game);
			var screen = game.Screen();
			foreach (var notice in new[] { "] +1 Flying\n", "] -2 Flying\n", "] Engine -1\n", "] “Don't crash”\n" })
				Assert.Contains(notice, screen);
		}
	}

	[Fact]
	public void LinksGiveOneButtonOrChoicesWithConfirm()
	{
		// $skill_flying is 4, so the "> 3" targets are enabled and the "> 8" target (Wave) is
		// disabled. The entity-encoded link still shows as "Don't roll". Confirm stays disabled
		// until a choice is clicked.
		using (var game = Game("Start", "(set: $skill_flying to 4)\n[[Take off->Sky]]",
			"Sky", "Where?\n[[End]]\n[[Loop|Loop: &skill_flying > 3]]\n[[Wave|Wave: &skill_flying > 8]]\n[[Dive (risky)|End]]\n[[Don't roll-&gt;Roll: &amp;skill_flying &gt; 3]]",
			"Loop: &skill_flying > 3", "Looped.\n[[Go|End]]", "Roll: &amp;skill_flying &gt; 3", "Rolled.\n[[Go|End]]", "Wave: &skill_flying > 8", "Waved.\n[[Go|End]]").Start())
		{
			Begin(game);
			// A passage with a single link gives one plain button and no Confirm.
			Assert.DoesNotContain("Confirm", game.Screen());
			var screen = game.Click("Take off");
			Assert.Contains("] End\n", screen);
			Assert.Contains("] Loop\n", screen);
			Assert.Contains("] Wave (disabled)", screen);
			Assert.Contains("] Don't roll\n", screen);
			Assert.Matches(@"\] Dive\s+RISKY\n", screen);
			Assert.Contains("] Confirm (disabled)", screen);
			Assert.Contains("] Confirm\n", game.Click("Loop"));
			Assert.Contains("Looped.", game.Click("Confirm"));
		}
	}

	[Fact]
	public void SkillsScreenCountsANoticeOnceSighted()
	{
		using (var game = Game("Start", "(set: $skill_flying to 3)(set: $skill_flying_name to \"Flying\")\n[[Train|Train]]", "Train", "[skill flying 1]\n[[Go|End]]").Start())
		{
			Begin(game);
			// The page is moved far out of view so the Train passage's notice is not sighted. The
			// skills screen then keeps the old value 3 and shows a single skill line.
			Page.transform.localPosition = new Vector3(0, 5000, 0);
			game.Click("Train");
			var screen = game.Click("Skills");
			Assert.Contains("3 - Flying", screen);
			Assert.Single(screen.Split('\n'), l => l.Contains(" - "));
			// Once the page is back in view and the player returns, the notice counts and the
			// skill reads 4.
			Page.transform.localPosition = Vector3.zero;
			game.Click("Back");
			Assert.Contains("4 - Flying", game.Click("Skills"));
		}
	}

	[Fact]
	public void RelationsScreenListsOnlySightedRelations()
	{
		// Only Anna gets a relation notice in a passage. Bob is set but never sighted, so he must
		// not be listed.
		using (var game = Game("Start", "(set: $relation_anna to 5)(set: $relation_anna_name to \"Anna\")(set: $relation_bob to 5)(set: $relation_bob_name to \"Bob\")\n"
			+ "[relation anna 1 \"Thanks\"]\n[[Go|End]]").Start())
		{
			Begin(game);
			var screen = game.Click("Relations");
			Assert.Contains("Anna", screen);
			Assert.DoesNotContain("Bob", screen);
		}
	}

	[Fact]
	public void PlaneScreenShowsThePlaneAndColoursPartsByHealth()
	{
		// Health after damage is engine 5 - 2 = 3, tail 5 - 8 = -3 and cockpit 1, while the wings
		// (9 and 5) are untouched. The asserts map these to dmgColors[2], [0] and [1], and to
		// alpha 0 for the wings.
		using (var game = Game("Start", "(set: $plane to \"camel\")(set: $plane_name to \"Camel\")(set: $plane_description to \"Small.\")(set: $planehp_leftwing to 9)"
			+ "(set: $planehp_rightwing to 5)(set: $planehp_engine to 5)(set: $planehp_tail to 5)(set: $planehp_cockpit to 1)\n[damage engine 2]\n[damage tail 8]\n[[Go|End]]").Start())
		{
			Begin(game);
			var screen = game.Click("Plane");
			Assert.Contains("Camel\nSmall.\n", screen);
			var plane = (ViewPlane)ViewController.instance.viewPlane;
			Assert.Equal(0f, plane.dmgLeftWing.color.a);
			Assert.Equal(0f, plane.dmgRightWing.color.a);
			Assert.Equal(plane.dmgColors[2], plane.dmgEngine.color);
			Assert.Equal(plane.dmgColors[0], plane.dmgTail.color);
			Assert.Equal(plane.dmgColors[1], plane.dmgCockpit.color);
		}
	}
}
