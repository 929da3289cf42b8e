/*
 * Lists the chapters. Enter shows the view and calls Render, which destroys the buttons made last
 * time and sorts GameController's checkpoints by chapter number. It then copies chapterPrefab once
 * per checkpoint, labels each copy "Chapter N - title", and has its click pass that story to
 * StoreController.UnlockStory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewChapters : View
{
	public GameObject chapterPrefab;
	public GameObject chapterContainer;
	private List<GameObject> children = new List<GameObject>();

	public override void Enter()
	{
		SetActive (true);
		StartCoroutine (WaitForAnimation (animationEnter));
		Render ();
	}

	/// <summary>
	/// One button per checkpoint in chapter order; a click goes through the store's gates.
	/// </summary>
	public void Render()
	{
		foreach (GameObject child in children)
		{
			GameObject.Destroy (child);
		}
		children.Clear ();

		List<CheckPoint> checkPoints = GameController.instance.GetCheckPoints ();
		checkPoints.Sort ((a, b) => a.story.data.chapter.CompareTo (b.story.data.chapter));

		foreach (CheckPoint checkPoint in checkPoints)
		{
			// The story variable is declared inside the loop, so each button's lambda keeps its
			// own story.
			Story story = checkPoint.story;

			GameObject chapterView = GameObject.Instantiate (chapterPrefab);
			chapterView.transform.SetParent (chapterContainer.transform, false);

			chapterView.GetComponentInChildren<Text> ().text = "Chapter " + story.data.chapter + " - " + story.data.title;
			chapterView.GetComponentInChildren<Button> ().onClick.AddListener (() => {
				StoreController.instance.UnlockStory (story);
			});

			children.Add (chapterView);
		}
	}
}
