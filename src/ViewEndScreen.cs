/*
 * Fills the end screen: "Victory!" or "Game Over", the chapter heading, and the story's counts of
 * victory and game over endings.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ViewEndScreen : View
{
	public Text title;
	public Text chapterTitle;
	public Text endings;

	public void Render(Story story, Hashtable variables, Hashtable stats, bool victory, int nodeIndex)
	{
		title.text = victory ? "Victory!" : "Game Over";
		chapterTitle.text = "Chapter " + story.data.chapter + " - " + story.data.title;
		endings.text = "This chapter has " + story.GetTotalNrOfVictories () + " victory and "
			+ story.GetTotalNrOfGameOvers () + " game over endings.";
	}
}
