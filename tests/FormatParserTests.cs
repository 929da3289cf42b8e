/*
 * Calls FormatParser, PassageLink, StoryData and the skill, relation and damage controllers
 * directly with small texts and variable tables. Parse keeps only the text returned by
 * ParsePassageText, so effects on variables are checked by reading the Hashtable afterwards. Vars
 * builds a fresh table on each call. The last test needs a running game because the controllers
 * read StoryController's current variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The rules a passage rests on: FormatParser macros, markup and tags, links, StoryData and the temp/sighted controllers.
public class FormatParserTests
{
	static Hashtable Vars() => new Hashtable { { "$a", 2 }, { "$flag", true }, { "$name", "Anna" } };

	static string Parse(string text, Hashtable vars) => FormatParser.ParsePassageText(text, 0, vars).text;

	/// <summary>
	/// The cases cover is, &gt; and &lt;, their HTML-escaped forms, negation, an unset variable as
	/// false, string comparison, nesting, and two separate if chains. The last case shows that a
	/// branch not taken runs no set:, so $a is still printed as 2.
	/// </summary>
	[Theory]
	[InlineData("(if: $a is 2)[yes](else:)[no]", "yes")]
	[InlineData("(if: $a is 3)[yes](else:)[no]", "no")]
	[InlineData("(if: $a > 2)[big](else-if: $a < 2)[small](else:)[two]", "two")]
	[InlineData("(if: $a &gt; 1)[big](else:)[small]", "big")]
	[InlineData("(if: $a &lt; 1)[small]!", "!")]
	[InlineData("(if: !$flag)[off](else:)[on]", "on")]
	[InlineData("(if: $flag)[on]", "on")]
	[InlineData("(if: $missing)[set]", "")]
	[InlineData("(if: $name is \"Anna\")[hi]", "hi")]
	[InlineData("A(if: $a is 2)[x(if: $flag)[y]](else:)[z]B", "AxyB")]
	[InlineData("(if: $a is 1)[x](if: $a is 2)[y](else:)[z]", "y")]
	[InlineData("(if: $a is 3)[(set: $a to 5)](else:)[(print: $a)]", "2")]
	public void ConditionalChainsKeepOnlyTheChosenBranch(string text, string expected)
	{
		Assert.Equal(expected, Parse(text, Vars()));
	}

	[Fact]
	public void SetStoresNumbersStringsBooleansSumsAndRandomValues()
	{
		var v = Vars();
		// set: accepts both to and =, and it stands for the variable's current value. So $a
		// becomes 2+2=4, and the unset $d becomes -1. The quoted string keeps its + and - as text.
		Assert.Equal("end", Parse("(set: $b to 4)(set: $c = 5)(set: $a to it + 2)(set: $d to it - 1)(set: $s to &quot;A-B+C&quot;)"
			+ "(set: $t to false)(set: $y to $b)(set: $r to (random: 1,2))end", v));
		Assert.Equal(new object[] { 4, 5, 4, -1, "A-B+C", false, 4 }, new[] { "$b", "$c", "$a", "$d", "$s", "$t", "$y" }.Select(k => v[k]));
		Assert.Contains(v["$r"], new object[] { 1, 2 });
		// Sixty rolls should produce both 1 and 2, showing that random includes both bounds.
		var rolls = Enumerable.Range(0, 60).Select(i => FormatParser.ParseSetVar("$r to (random: 1,2)", v).Value).Distinct().OrderBy(x => x);
		Assert.Equal(new object[] { 1, 2 }, rolls);
		// A value that is neither a number, a quoted string, a boolean nor a variable makes
		// ParseSetVar throw.
		Assert.ThrowsAny<Exception>(() => FormatParser.ParseSetVar("$z to maybe", v));
	}

	[Fact]
	public void PrintColourSizeInlineAndStyleTagsBecomeTmpTags()
	{
		// print trims the space inside the macro. A bare hex hook, color and text-color become TMP
		// colour tags; size and text-size become size tags and can nest. inline becomes a sprite
		// tag, and four newlines collapse to two.
		Assert.Equal("Anna Anna <#990100>red</color> <#0f0>g</color> <#00f>b</color> <size=120%>big <#f00>r</color></size> <size=50%>s</size> <sprite=\"pic\">\n\nx",
			Parse("(print: $name) (print: $name ) (#990100)[red] (color: #0f0)[g] (text-color:#00f)[b] (size:120%)[big (#f00)[r]] (text-size: 50%)[s] (inline: \"pic\")\n\n\n\nx", Vars()));
		Assert.Equal("<b>b</b> <i>i</i> <i>j</i> <sup>s</sup> <b>B</b> it's",
			FormatParser.ReplaceStyleTags("''b'' //i// //j// ^^s^^ &#39;&#39;B&#39;&#39; it&#39;s"));
	}

	[Fact]
	public void LinksReadTextTargetAndRequirement()
	{
		var forms = new[] { "[[Take off->Sky]]", "[[Take off|Sky]]", "[[Sky]]" }.Select(l => new PassageLink(l));
		Assert.Equal(new[] { "Take off/Sky", "Take off/Sky", "Sky/Sky" }, forms.Select(l => l.Text + "/" + l.Name));
		// An & in the target marks a requirement. The whole target stays the name, and the part
		// after the colon becomes the requirement, with & read as $.
		var loop = new PassageLink("[[Loop|Loop: &skill > 3]]");
		Assert.Equal("Loop: &skill > 3", loop.Name);
		Assert.Equal("$skill > 3", loop.Requirement);
		Assert.True(loop.IsRequirementSuccessful(new Hashtable { { "$skill", 4 } }));
		Assert.False(loop.IsRequirementSuccessful(new Hashtable { { "$skill", 3 } }));
		Assert.True(forms.First().IsRequirementSuccessful(new Hashtable()));
		// Without an &, text after a colon gives no requirement, and a link with no requirement
		// always succeeds.
		Assert.Null(new PassageLink("[[Wait|Day: morning]]").Requirement);
		var links = FormatParser.ParsePassageLinks("Hi [[A]] and [[B|C]]");
		Assert.Equal("Hi  and ", links.text);
		Assert.Equal(new[] { "A", "C" }, links.links.Select(l => l.Name));
		// Text without any link gets a single Game Over link to gameover.
		var none = Assert.Single(FormatParser.ParsePassageLinks("The end.").links);
		Assert.Equal("Game Over/gameover", none.Text + "/" + none.Name);
	}

	[Fact]
	public void EffectTagsReadQuotedTextDelayAndDuration()
	{
		// Quotes may be escaped or plain. When delay and duration are left out, they default to 2
		// and 5.
		var effects = new[] { "[effect smudge &quot;the balloon&quot;]", "[effect smudge \"the balloon\" 7]", "[effect smudge &quot;the balloon&quot; 7 40]" }
			.Select(FormatParser.ParseTextEffectFromTag);
		Assert.Equal(new[] { "smudge the balloon 2 5", "smudge the balloon 7 5", "smudge the balloon 7 40" },
			effects.Select(e => e.type + " " + e.text + " " + e.delay + " " + e.duration));
	}

	[Fact]
	public void SkillDamageAndRelationTagsChangeVariablesOnce()
	{
		var v = new Hashtable { { "$skill_flying", 19 }, { "$planehp_engine", 1 }, { "$relation_anna", 9 }, { "$relation_bob", 1 } };
		// Each tag is rewritten with an x prefix while its variable changes once. Skill goes
		// 19+2=21 and engine 1-3=-2. Relations end at 15 and 0 instead of 18 and -3.
		Assert.Equal("[xskill flying 2][xdamage engine 3][xrelation anna 9 &quot;Yes&quot;][xrelation bob -4 \"No\"]",
			Parse("[skill flying 2][damage engine 3][relation anna 9 &quot;Yes&quot;][relation bob -4 \"No\"]", v));
		Assert.Equal(new object[] { 21, -2, 15, 0 }, new[] { "$skill_flying", "$planehp_engine", "$relation_anna", "$relation_bob" }.Select(k => v[k]));
		// The helpers take the rewritten x tag and its prefix. Quoted flavour text may hold commas
		// and escaped quotes.
		var relation = FormatParser.ParseRelationFromTag("[xrelation anna 9 &quot;Yes, sir&quot;]", "[xrelation");
		Assert.Equal("anna 9 Yes, sir", relation.variable + " " + relation.value + " " + relation.flavour);
		var skill = FormatParser.ParseSkillFromTag("[xskill flying -2]", "[xskill");
		var damage = FormatParser.ParseDamageFromTag("[xdamage engine 3]", "[xdamage");
		Assert.Equal("flying -2 engine 3", skill.variable + " " + skill.value + " " + damage.variable + " " + damage.value);
	}

	[Fact]
	public void StoryDataReadsItsFieldsAndKeepsDefaults()
	{
		var data = new StoryData();
		// Each line is a $ field name followed by its value, with HTML entities decoded.
		data.ParsePassageData("$title Up &amp; Away\n$chapter 2\n$description Over &quot;the&quot; front\n$author Me\n$music Music/air\n$coverImage cover");
		Assert.Equal(new object[] { "Up & Away", 2, "Over \"the\" front", "Me", "Music/air", "cover" },
			new object[] { data.title, data.chapter, data.description, data.author, data.music, data.coverImage });
		var empty = new StoryData();
		empty.ParsePassageData("$chapter 3");
		// Fields that are not given keep their defaults.
		Assert.Equal("No title yet/placeholder/", empty.title + "/" + empty.coverImage + "/" + empty.music);
	}

	[Fact]
	public void ControllersSubtractUnsightedTempValuesAndClamp()
	{
		using (var game = new TestGame().Start())
		{
			game.Click("Chapters");
			game.Click("Chapter 1");
			var v = StoryController.instance.GetCurrentVariables();
			var skills = SkillController.instance;
			v["$skill_x"] = 5;
			// An unsighted temp skill is subtracted from GetSkill: 5-2=3. Removing it restores 5
			// and adds 2 to the sighted value. Removing one for an unknown skill leaves its
			// sighted value at 0.
			skills.AddTempSkill("$skill_x", 2);
			Assert.Equal(3, skills.GetSkill("$skill_x"));
			skills.RemoveTempSkill("$skill_x", 2);
			skills.RemoveTempSkill("$skill_y", 1);
			Assert.Equal(new[] { 5, 2, 0 }, new[] { skills.GetSkill("$skill_x"), skills.GetSightedSkill("$skill_x"), skills.GetSightedSkill("$skill_y") });

			var relations = RelationController.instance;
			v["$relation_r"] = 12;
			v["$relation_q"] = 1;
			v["$relation_s"] = 8;
			relations.AddTempRelation("$relation_q", 3);
			// Relations read as at most 10 (12 gives 10) and at least 0 (1-3 gives 0). Removing
			// the temp value restores 1, records 3 as sighted and sets the _sighted flag.
			Assert.Equal(new[] { 10, 0 }, new[] { relations.GetRelation("$relation_r"), relations.GetRelation("$relation_q") });
			relations.RemoveTempRelation("$relation_q", 3);
			Assert.Equal(new object[] { 1, 3, true }, new object[] { relations.GetRelation("$relation_q"), relations.GetSightedRelation("$relation_q"), v["$relation_q_sighted"] });
			Parse("[relation s 5 \"x\"]", v);
			// The relation tag adds 5 to 8, but the value is stored as 10.
			Assert.Equal(10, v["$relation_s"]);

			var damage = DamageController.instance;
			v["$planehp_engine"] = 4;
			v["$planehp_tail"] = -2;
			damage.AddTempDamage("$planehp_engine", 2);
			damage.AddTempDamage("$planehp_engine", 1);
			// Engine's 4 plus the pending 3 reads as 5 while no maximum is set. A negative value
			// reads as 0.
			Assert.Equal(new[] { 5, 0 }, new[] { damage.GetHealth("$planehp_engine"), damage.GetHealth("$planehp_tail") });
			v["$plane_max_hp"] = 8;
			// With $plane_max_hp at 8, the same 4+3 reads as 7.
			Assert.Equal(7, damage.GetHealth("$planehp_engine"));
			damage.RemoveTempDamage("$planehp_engine", 3);
			// Removing the temp damage brings the reading back to the stored 4.
			Assert.Equal(4, damage.GetHealth("$planehp_engine"));
		}
	}
}
