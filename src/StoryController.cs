using UnityEngine;
using System.Collections;

public class StoryController : MonoBehaviour {

	public static StoryController instance = null;

	private ViewPassage viewPassage;
	private ViewEndScreen viewEndScreen;
	private ViewMenuStart viewMenuStart;
	private Story story;
	private Sprite[] sprites;
	private ViewController viewController;
	private GameController gameController;
	private int currentNodeIndex;
	private Hashtable variables;
	private Hashtable stats;

	void Awake () {	
		if (instance == null) {
			DontDestroyOnLoad (this);
			instance = this;
		} else if (instance != this) {
			Destroy (this);
		}
	}

	// Use this for initialization
	void Start () {
		viewController = ViewController.instance;
		gameController = GameController.instance;
		viewPassage = viewController.viewPassage as ViewPassage;
		viewEndScreen = viewController.viewEndScreen as ViewEndScreen;
		viewMenuStart = viewController.viewMenuStart as ViewMenuStart;
	}

	public void LoadLastCheckpoint() {
		CheckPoint currentCheckPoint = gameController.GetLastCheckPoint ();

		if (currentCheckPoint != null && currentCheckPoint.status != StoryStatus.COMPLETED) {
			Debug.Log ("We have checkpoint, set current");
			this.story = currentCheckPoint.story;
			this.currentNodeIndex = currentCheckPoint.node - 1;
			this.variables = currentCheckPoint.variables;

			viewMenuStart.ShowContinue (true);
		} else if (currentCheckPoint != null) {
			Debug.Log ("We have completed checkpoint, set current");
			this.story = currentCheckPoint.story;
			this.currentNodeIndex = currentCheckPoint.node - 1;
			this.variables = currentCheckPoint.variables;
			viewMenuStart.ShowContinue (true);
		} else {
			this.story = null;
			viewMenuStart.ShowContinue (false);
		}
	}

	public void BeginStory(Story story) {
		CheckPoint prevCheckPoint = gameController.GetPreviousCheckPoint (story.Name);
		if (prevCheckPoint == null) {
			this.variables = new Hashtable ();
		} else {
			this.variables = (Hashtable) prevCheckPoint.variables.Clone ();
		}
		this.stats = new Hashtable ();
		this.story = story;

		SoundController.instance.Play("Melodic/playgame");

		viewController.ChangeView (viewController.viewPassage);

		int nodeIndex = story.StartNode - 1;

		RenderPassage (nodeIndex);

		viewMenuStart.ShowContinue (true);

		gameController.SaveCheckPoint (story, story.StartNode, this.variables, StoryStatus.READING);
	}

	public void ContinueStory() {
		if (story == null) {
			OnClickNewStory ();
			return;
		}

		CheckPoint currentCheckPoint = gameController.GetCheckPoint (story.Name);

		if (currentCheckPoint != null && currentCheckPoint.status == StoryStatus.COMPLETED) {
			OnClickNewStory ();
			return;
		}

		SoundController.instance.Play ("Melodic/playgame");
		
		viewController.ChangeView (viewController.viewPassage);

		viewMenuStart.ShowContinue (true);

		RenderPassage (currentNodeIndex);
	}

	public void ResetStory(Story story) {
		this.story = story;

		CheckPoint checkPoint = gameController.GetCheckPoint (story.Name);

		#if !STANDALONE
		TelemetryParameters parameters = new TelemetryParameters ();
		parameters.Add ("title", story.data.title);
		parameters.Add ("name", story.Name);
		parameters.Add ("chapter", story.data.chapter);
		parameters.Add ("passage_id", story.Passages[System.Math.Max(checkPoint.node, 1) - 1].PID);
		parameters.Add ("passage_name" , story.Passages[System.Math.Max(checkPoint.node, 1) - 1].Name);
		parameters.Add ("full_version_type", StoreController.instance.GetFullVersionType());
		Pops.instance.PostTelemetry("chapter_reset", parameters);
		#endif

		SoundController.instance.Play ("Melodic/quitgame");
	
		viewController.ChangeView (viewController.viewPassage);

		gameController.ResetToChapter (story.data.chapter);

		CheckPoint prevCheckPoint = gameController.GetPreviousCheckPoint (story.Name);

		if (prevCheckPoint == null) {
			this.variables = new Hashtable ();
		} else {
			this.variables = (Hashtable) prevCheckPoint.variables.Clone ();
		}

		gameController.SaveCheckPoint (story, story.StartNode, this.variables, StoryStatus.READING);

		int nodeIndex = story.StartNode - 1;

		viewMenuStart.ShowContinue (true);

		RenderPassage (nodeIndex);
	}

	public void RenderPassage(int nodeIndex) {
		SoundController.instance.Play ("Effects/turning_page");

		currentNodeIndex = nodeIndex;

		viewPassage.Render (story, variables, nodeIndex);
	}
	
	public void OnClickPassage(string linkName) {
		SoundController.instance.PlayEffect (SoundController.instance.click1);
		
		if (linkName.Contains ("victory")) {			
			Debug.Log ("Victory!");		

			SoundController.instance.Play("Combat/siege_won");			

			viewController.ChangeView (viewController.viewEndScreen);

			viewEndScreen.Render (story, variables, stats, true, currentNodeIndex);

			gameController.SaveCheckPoint (story, currentNodeIndex + 1, this.variables, StoryStatus.COMPLETED);

			#if !STANDALONE
			TelemetryParameters parameters = new TelemetryParameters ();
			parameters.Add ("title", story.data.title);
			parameters.Add ("name", story.Name);
			parameters.Add ("chapter", story.data.chapter);
			parameters.Add ("passage_id", story.Passages[currentNodeIndex].PID);
			parameters.Add ("passage_name" , story.Passages[currentNodeIndex].Name);
			parameters.Add ("full_version_type", StoreController.instance.GetFullVersionType());
			Pops.instance.PostTelemetry("chapter_victory", parameters);
			#endif
		} else if (linkName.Contains ("gameover")) {			
			Debug.Log ("Game Over :(");

			SoundController.instance.Play("Combat/siege_lost");

			viewController.ChangeView (viewController.viewEndScreen);

			viewEndScreen.Render (story, variables, stats, false, currentNodeIndex);

			#if !STANDALONE
			TelemetryParameters parameters = new TelemetryParameters ();
			parameters.Add ("title", story.data.title);
			parameters.Add ("name", story.Name);
			parameters.Add ("chapter", story.data.chapter);
			parameters.Add ("passage_id", story.Passages[currentNodeIndex].PID);
			parameters.Add ("passage_name" , story.Passages[currentNodeIndex].Name);
			parameters.Add ("full_version_type", StoreController.instance.GetFullVersionType());
			Pops.instance.PostTelemetry("chapter_gameover", parameters);
			#endif
		} else {
			Debug.Log ("Clicked passage: " + linkName);
			Passage passage = story.GetPassageByName (linkName);

			if (passage == null) {
				Debug.Log ("Bad passage link!");
				return;
			}

			if (passage.Tags.Contains ("checkpoint")) {
				SoundController.instance.Play ("Melodic/menuclick");
				GameObject checkpoint = GameObject.Find("Checkpoint");
				checkpoint.GetComponent<Animator>().SetTrigger("checkpoint");
				gameController.SaveCheckPoint (story, passage.PID, this.variables, StoryStatus.READING);
			}

			#if !STANDALONE
			TelemetryParameters parameters = new TelemetryParameters ();
			parameters.Add ("title", story.data.title);
			parameters.Add ("name", story.Name);
			parameters.Add ("chapter", story.data.chapter);
			parameters.Add ("passage_id", passage.PID);
			parameters.Add ("passage_name" , linkName);
			parameters.Add ("full_version_type", StoreController.instance.GetFullVersionType());
			parameters.Add ("words", viewPassage.wordCount);
			parameters.Add ("time_spent", viewPassage.timeSpent);
			Pops.instance.PostTelemetry("passage_link_click", parameters);
			#endif

			RenderPassage (passage.PID - 1);
		}
	}

	public void OnClickStory (Story story) {
		CheckPoint lastCheckPoint = gameController.GetLastCheckPoint ();

		if (this.story == null) {
			BeginStory (story);
		} else if (story.data.chapter == this.story.data.chapter && lastCheckPoint.status != StoryStatus.COMPLETED) {
			// should continue
			ContinueStory ();
		} else if (story.data.chapter > this.story.data.chapter) {
			// begin with previous variables
			BeginStory (story);
		} else {
			ModalController.instance.CreateDialog (
				"Warning!", 
				"Progress will be lost if you restart from this chapter. Please think twice before pressing restart.", 
				"Restart", 
				() => {},	// close
				() => {
					ResetStory(story);
				}
			);		
		}
	}

	public void OnClickNewStory() {
		viewController.ChangeView (viewController.viewChapters);
	}

	public Hashtable GetCurrentVariables () {
		return this.variables;
	}
}
