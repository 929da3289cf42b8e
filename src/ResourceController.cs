/*
 * Loads every story text asset under Resources/Stories once, parses each into a Story and keeps
 * them in a list, and loads sprites and sounds by name from fixed Resources folders. LoadStories
 * calls back synchronously, and a call with stories already loaded only invokes the callback. The
 * list is created in Start, so LoadStories needs Start to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OrbCreationExtensions;

public class ResourceController : MonoBehaviour 
{
	public const String PATH_BASIC_SPRITES = "Images/";
	public const String PATH_BASIC_STORIES = "Stories/";
	public const String PATH_BASIC_SOUNDS = "Sounds/";

	public static ResourceController instance;
    private List<Story> stories;

	private void Awake()
	{
		if (instance == null) 
		{
			DontDestroyOnLoad (this);
			instance = this;
		}
		else if (instance != this)
			Destroy (this);
	}	

	 void Start()
	{
        this.stories = new List<Story>();
    }

	public void LoadStories(Callback callback) {
        if(stories.Count > 0)
        {
            callback();
            return;
        }

        TextAsset[] storyAssets = Resources.LoadAll<TextAsset> (PATH_BASIC_STORIES);

        foreach (TextAsset storyAsset in storyAssets)
        {
            Debug.Log("basic story");
            // Cuts the page down to the story data element before XML import.
            String storyHtml = MinimizeStory(storyAsset.text);
            Hashtable twine = SimpleXmlImporter.Import(storyHtml);
            Hashtable parsedTwine = twine.GetHashtable("tw-storydata");
            Story story = new Story();
            story.ParseTwine(parsedTwine, StoryType.BIG);

            this.stories.Add(story);
        }

        callback();
    }

    private String MinimizeStory(String html) {
        // Keeps the text from the opening tag through the closing tag, e.g. 'ab<tw-storydata
        // x>..</tw-storydata>cd' keeps only the middle element; if the opening tag is missing
        // IndexOf returns -1 and Substring throws.
        int startIndex = html.IndexOf("<tw-storydata");
        int endIndex = html.IndexOf("</tw-storydata>") + "</tw-storydata>".Length;
        return  html.Substring(startIndex, endIndex - startIndex);
    }

    public Sprite LoadSprite(string name) {
		// Falls back to the placeholder sprite, so null comes back only if that is missing too.
		Sprite sprite = Resources.Load<Sprite> (PATH_BASIC_SPRITES + name);
		if (sprite == null) {
			sprite = Resources.Load<Sprite> (PATH_BASIC_SPRITES + "placeholder");
		}

		return sprite;
    }

    public bool HasSprite(string name) {
        // Loads the asset just to test whether it exists.
        if (Resources.Load<Sprite>(PATH_BASIC_SPRITES + name) == null) {
            return false;
        }

        return true;
    }

    public AudioClip LoadSound(string name) 
    {
        return Resources.Load<AudioClip>(PATH_BASIC_SOUNDS + name);
    }

    public List<Story> GetStories() {
        // Returns the live list, so any change a caller makes is seen by every later caller.
        return stories;
    }

    /// <summary>
    /// A null filter returns every story; otherwise stories whose name exactly matches a filter
    /// entry are kept in story order, each once even if the filter names it twice.
    /// </summary>
    public List<Story> GetStories(List<String> filter) {
        if (filter == null) {
            return stories;
        }

        List<Story> filteredStories = new List<Story>();
        foreach(Story story in stories) {
            foreach(String filterName in filter) {
                if (story.Name.Equals(filterName)) {
                    filteredStories.Add(story);
                    break;
                }
            }
        }

        return filteredStories;
    }
}
