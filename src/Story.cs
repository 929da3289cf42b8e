/*
 * Builds a story model from hashtables read out of Twine-exported data. Story.ParseTwine makes one
 * Passage per entry and hands the passage named storydata, in any letter case, to StoryData, which
 * reads title, author and similar settings from it. PassageLink splits one [[...]] link into shown
 * text, target name and an optional requirement, which FormatParser checks against a variable
 * table. Story also counts victory and gameover links across all passages through
 * FormatParser.ParsePassageLinks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using OrbCreationExtensions;

[Serializable]
public class Passage
{
	private int pid;
	private string name;
	private string tags;
	private string text;

    public Passage() { }

	public Passage( int pid, string name, string tags, string text)
	{
		this.pid = pid;
		this.name = name;
		this.tags = tags;
		this.text = text;
	}

	public void ParseTwine(Hashtable passageObj)
	{	
		// A pid that is not an integer string makes Convert.ToInt32 throw, which ends the parse.
		pid = Convert.ToInt32( passageObj.GetString( "pid" ) );
		name = passageObj.GetString( "name" );
		tags = passageObj.GetString( "tags" );
		text = passageObj.GetString( "tw-passagedata" );
	}
	
	public int PID
	{
		get{ return pid; }
	}
	
	public string Name
	{
		get{ return name; }
	}
	
	public string Tags
	{
		get{ return tags; }
	}
	
	public string Text
	{
		get{ return text; }
	}
}


public class PassageLink
{
	private string name;
	private string text;
    private string requirement;

    /// <summary>
    /// The link must start with two characters before its text and contain ]]; Regex.Match returns
    /// the earliest of -&gt;, its escaped form -&amp;gt;, or |. For example, with "[[Go
    /// home-&gt;home]]" the arrow is at index 9, so indexStart is 11 and indexEnd is 15. That gives
    /// the name "home", and the text is Substring(2, 7), which is "Go home".
    /// </summary>
    public PassageLink(string link)
    {
        Match arrowMatch = Regex.Match(link, "->|-&gt;|\\|");
        if (arrowMatch.Success)
        {
            int indexStart = arrowMatch.Index + arrowMatch.Value.Length;
            // Without ]] this is -1 and Substring throws ArgumentOutOfRangeException.
            int indexEnd = link.IndexOf("]]");
            name = link.Substring(indexStart, indexEnd - indexStart);

            int textStart = 2;
            int textEnd = indexStart - arrowMatch.Value.Length;

            text = link.Substring(textStart, textEnd - textStart);
        }
        else
        {
            // With no separator, as in "[[victory]]", the text and the name are both "victory".
            text = link.Substring(2, link.IndexOf("]]") - 2);
            name = text;

        }

        name = name.Trim();
        // The shown text is decoded; the name stays as written, as the passage names are.
        text = text.XmlDecode();
        // A colon followed by optional spaces and & (or &amp;) marks a requirement.
        Match requirementMatch = Regex.Match(name, ":[\\s]*(&|&amp;)");
        if(requirementMatch.Success)
        {
            // The +1 skips the colon. For example, with "shop: &gold" the rest is " &gold", which
            // becomes " $gold" and then "$gold"; every & in the requirement is turned into $.
            int indexStart = requirementMatch.Index + 1;
            // The requirement is everything after the colon, decoded, with & turned into $, and
            // stays part of the name.
            requirement = name.Substring(indexStart, name.Length - indexStart).XmlDecode().Replace("&", "$").Trim();
        }
    }

    public string Name
    {
        get { return name; }
    }

    public string Text
    {
        get { return text; }
    }

    public string Requirement
    {
        get { return requirement; }
    }

    public bool IsRequirementSuccessful(Hashtable variables)
    {
        // A link with no requirement is always allowed.
        if (requirement == null)
            return true;
        return FormatParser.EvaluateConditional(requirement, variables);
    }
}

[Serializable]
public class Story
{
    private string name = string.Empty;
    private StoryType type;
    private List<Passage> passages = new List<Passage>();
    private int startNode;
    public StoryData data = new StoryData();
    /// <summary>
    /// ParseTwine leaves this null.
    /// </summary>
    public Dictionary<string, byte[]> embeddedTextureBytes;

    public Story() { }

    /// <summary>
    /// Passages are appended to the existing list, so each call adds its passages to those already
    /// held.
    /// </summary>
    public void ParseTwine(Hashtable storyObject, StoryType type)
    {
        name = storyObject.GetString("name");
        this.type = type;
        startNode = Convert.ToInt32(storyObject.GetString("startnode"));

        ArrayList passageDataObj = storyObject.GetArrayList("tw-passagedata");
        foreach (Hashtable passageObj in passageDataObj)
        {
            Passage passage = new Passage();
            passage.ParseTwine(passageObj);
            // The metadata passage is parsed and is also kept in the passage list.
            if (passage.Name.ToLower() == "storydata")
            {
                data.ParsePassageData(passage.Text);
            }
            passages.Add(passage);
        }
    }

    public string Name
    {
        get { return name; }
    }

    public StoryType Type
    {
        get { return type; }
    }

    public int StartNode
    {
        get { return startNode; }
    }

    public List<Passage> Passages
    {
        get { return passages; }
    }

    /// <summary>
    /// Linear, case-sensitive search. With duplicate names the first one wins, and null is returned
    /// if nothing matches.
    /// </summary>
    public Passage GetPassageByName(string name)
    {
        foreach(Passage p in Passages)
        {
            if (name == p.Name)
                return p;
        }

        return null;
    }

    /// <summary>
    /// Counts links, not passages. A passage with two links named "victory" adds 2, and the
    /// storydata passage is not skipped here.
    /// </summary>
    public int GetTotalNrOfVictories()
    {
        int totalNr = 0;
        foreach(Passage p in Passages)
        {
            var result = FormatParser.ParsePassageLinks(p.Text);
            foreach(PassageLink link in result.links)
            {
                if(link.Name == "victory")
                {
                    totalNr++;
                }
            }
        }
        return totalNr;
    }

    /// <summary>
    /// Counts links named exactly "gameover", one per link.
    /// </summary>
    public int GetTotalNrOfGameOvers()
    {
        int totalNr = 0;
        foreach (Passage p in Passages)
        {
            // The metadata passage has no links, but it is no ending.
            if (p.Name.ToLower() == "storydata")
                continue;
            var result = FormatParser.ParsePassageLinks(p.Text);
            foreach (PassageLink link in result.links)
            {
                if (link.Name == "gameover")
                {
                    totalNr++;
                }
            }
        }
        return totalNr;
    }
}

[Serializable]
public class StoryData
{
    public int chapter = 0;
    public string title = "No title yet";
    public string description = "No description yet";
    public string coverImage = "placeholder";
    public string author = "Unknown";
    public string music = string.Empty;

    /// <summary>
    /// Splits on $ and checks each segment's start against the known keys in order; unknown
    /// segments are ignored, and a later segment with the same key overwrites an earlier one. For
    /// example, "$title My Tale $chapter 2" sets title to "My Tale" and chapter to 2.
    /// </summary>
    public void ParsePassageData(string text)
    {
        string[] matches = Regex.Split(text, @"\$");

        foreach (string match in matches)
        {
            if (Regex.Match(match, @"^title").Success)
            {
                title = Regex.Replace(match, @"^title", string.Empty).Trim().XmlDecode();
            }
            else if (Regex.Match(match, @"^coverImage").Success)
            {
                // Unlike the other values, the cover image name is not XML-decoded.
                coverImage = Regex.Replace(match, @"^coverImage", string.Empty).Trim();
            }
            else if (Regex.Match(match, @"^description").Success)
            {
                description = Regex.Replace(match, @"^description", string.Empty).Trim().XmlDecode();
            }
            else if (Regex.Match(match, @"^author").Success)
            {
                author = Regex.Replace(match, @"^author", string.Empty).Trim().XmlDecode();
            }
            else if (Regex.Match(match, @"^chapter").Success)
            {
                // A chapter value that is not an integer makes Convert.ToInt32 throw.
                chapter = Convert.ToInt32(Regex.Replace(match, @"^chapter", string.Empty).Trim().XmlDecode());
            }
            else if (Regex.Match(match, @"^music").Success)
            {
                music = Regex.Replace(match, @"^music", string.Empty).Trim().XmlDecode();
            }
        }
    }
}
