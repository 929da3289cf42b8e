/*
 * Keeps one persistent controller that owns the player's per-story checkpoints and writes them to
 * a binary save file named by user id and save version. InitAfterLogin drives start-up: it waits
 * for the inventory load, then the story load, and only inside that nested callback does it read
 * the save, add an available checkpoint for each story not yet owned, replace stored story objects
 * that differ from the loaded ones and resume the last checkpoint. Changes to ownedStories made
 * here are followed by Save, which rewrites the whole file from currentStoryName and ownedStories.
 * It also applies and stores the graphics quality level and opens external pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy removes itself in Awake.
    /// </summary>
    public static GameController instance;

    public Slider qualitySlider;
    
    private ViewController viewController;
    private PopsInventory popsInventory;
    private ResourceController resourceController;
    private StoryController storyController;
    private Pops pops;

    private String currentStoryName = String.Empty;
    /// <summary>
    /// Maps story name to its CheckPoint; this table and currentStoryName are the whole saved
    /// state.
    /// </summary>
    private Hashtable ownedStories = new Hashtable();

    /// <summary>
    /// Joined with the user id, version and suffix into a file name under
    /// Application.persistentDataPath, so a different version string points at a different file and
    /// earlier saves are not read.
    /// </summary>
    private String savedDataPath = "/game";
    private String savedVersion = "30";
    private String savedSuffix = ".dat";


    /// <summary>
    /// Keeps this component across scene loads as the single instance; a second copy destroys only
    /// its own component, not its GameObject.
    /// </summary>
    void Awake()
    {
        if (instance == null) 
        {
            DontDestroyOnLoad (this);
            instance = this;
        }
        else if (instance != this)
            Destroy (this);
    }

    public void Start()
    {
        // Restores the stored quality, defaulting to 3 when nothing is stored; SetQualityLevel
        // writes it back to prefs.
        SetQualityLevel(PlayerPrefs.GetFloat("qualityLevel", 3));
    }

    /// <summary>
    /// After login do this
    /// </summary>
    public void InitAfterLogin() {
        // The other singletons are cached here rather than in Awake, so they must all exist by the
        // time this is called, and GetSavePath cannot be used before it.
        LoadingScreenController.instance.Show("Loading Checkpoints ...");
        viewController = ViewController.instance;
        popsInventory = PopsInventory.instance;
        resourceController = ResourceController.instance;
        storyController = StoryController.instance;
        pops = Pops.instance;

        // The nested callbacks fix the order: stories must be loaded before checkpoints are
        // matched to them, and checkpoints must exist before the last one is resumed.
        popsInventory.LoadInventory(() => {
            StoreController.instance.Init();
           
            resourceController.LoadStories(() => {

                // Reads the save first, so InitNewCheckpoints only adds stories that the save
                // lacks.
                LoadCheckPoints ();

                InitNewCheckpoints();
                // Swaps in the freshly parsed story objects for owned ones that no longer match.
                UpdateAllOwnedStories();

                storyController.LoadLastCheckpoint();

                if (pops.IsLoggedIn()) {
                    Pops.instance.PostTelemetry("logged_in_and_inited");
                } else {
                    Pops.instance.PostTelemetry("skipped_log_in_and_inited");
                }
                viewController.ChangeView(viewController.viewMenuStart);
                // The loading screen starts fading only after the start menu view has been
                // requested.
                LoadingScreenController.instance.Hide();
            });
        });

    }

    // Init Checkpoints from new stories
    private void InitNewCheckpoints() {
        List<Story> stories = resourceController.GetStories();
        foreach(Story story in stories) {
            if (GetCheckPoint(story.Name) == null) {
                SaveStory(story);
            }
        }
    }

    /// <summary>
    /// Resets the state, then picks a file: the current user's, or the default user's when logged
    /// in and only that one exists. A missing or unreadable file leaves the state empty.
    /// </summary>
    private void LoadCheckPoints()
    {
        // Nothing of the account that was logged in before is kept.
        currentStoryName = String.Empty;
        ownedStories = new Hashtable();
        String savePath = GetSavePath();

        // If loggedin and savePath doesn't exist, check user 1234
        if (Pops.instance.IsLoggedIn() && File.Exists(Application.persistentDataPath + GetSavePathForDefaultUser()) && !File.Exists(Application.persistentDataPath + GetSavePath())) {
            savePath = GetSavePathForDefaultUser();
        }

        if (!File.Exists(Application.persistentDataPath + savePath)) {
            return;
        }
        BinaryFormatter bf = new BinaryFormatter();
        // Opened with FileMode.Open; the existence check above covers the missing-file case.
        FileStream file = File.Open(Application.persistentDataPath + savePath, FileMode.Open);
        GameData data;
        // A save that can't be read (corrupt, or from another version) counts as none.
        try {
            data = (GameData)bf.Deserialize (file);
        } catch (Exception) {
            return;
        } finally {
            file.Close ();
        }

        currentStoryName = data.currentStory;
        ownedStories = data.ownedStories;


        // When the default user's file was the one read, its data is written under the current
        // user's path and the default file is deleted.
        if(savePath == GetSavePathForDefaultUser()) {
            Save();
            DeleteSaveForDefaultUser();
        }
    }
        
    /// <summary>
    /// Records progress in a story, creating its checkpoint if absent, marks it as the current
    /// story and saves at once. The variables table is stored by reference, so later changes the
    /// caller makes to it are also written by the next save.
    /// </summary>
    public void SaveCheckPoint(Story story, int node, Hashtable variables, StoryStatus status) {
        currentStoryName = story.Name;
        CheckPoint checkpoint;
        if (!ownedStories.ContainsKey(story.Name)) {
            checkpoint = new CheckPoint();
            ownedStories[story.Name] = checkpoint;
        } else {
            checkpoint = (CheckPoint)ownedStories[story.Name];
        }
        checkpoint.story = story;
        checkpoint.node = node;
        checkpoint.variables = variables;
        checkpoint.status = status;
        Save();
    }

    /// <summary>
    /// Adds a story at node 0 with empty variables and AVAILABLE status; an already owned name is
    /// left as it is, progress included.
    /// </summary>
    public void SaveStory(Story story) {
        if (ownedStories.ContainsKey(story.Name)) {
            Debug.Log("We already own this story");
            return;
        }

        CheckPoint checkpoint = new CheckPoint();
        ownedStories[story.Name] = checkpoint;
        checkpoint.story = story;
        checkpoint.node = 0;
        checkpoint.variables = new Hashtable();
        checkpoint.status = StoryStatus.AVAILABLE;
        Save();
    }

    private void UpdateAllOwnedStories() {
        List<Story> stories = ResourceController.instance.GetStories();
        foreach(Story story in stories)  {
            UpdateOwnedStoryObject(story);
        }
    }


    /**
     * This function checks if a story (copy of asset) is the same as in our current list.
     * If not it overrides it.
     */ 
    private void UpdateOwnedStoryObject(Story story) {
        if (!ownedStories.ContainsKey(story.Name)) {
            Debug.Log("Can't update if we don't own this story");
            return;
        }

        // Uses Story.Equals; on a difference only the story object is replaced, keeping node,
        // variables and status.
        CheckPoint owned = (CheckPoint) ownedStories[story.Name];
        if (owned.story.Equals(story)) {
            Debug.Log("Story already up to date!");
            return;
        }

        owned.story = story;
        Save();

    }

    /**
     * Delete save game !!! possible dangerous action, asses correctness before calling
     */
    private void DeleteSave() {
        File.Delete(Application.persistentDataPath + GetSavePath());
    }

    /**
     * Delete save game without login !!! possible dangerous action, asses correctness before calling
     */
    private void DeleteSaveForDefaultUser() {
        File.Delete(Application.persistentDataPath + GetSavePathForDefaultUser());
    }
        
    /// <summary>
    /// Writes to the current user's path, creating or overwriting the file with the whole table;
    /// BinaryFormatter needs Story and every value in the variables tables to be serializable.
    /// </summary>
    private void Save() 
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create (Application.persistentDataPath + GetSavePath());
        GameData data = new GameData();
        data.currentStory = currentStoryName;
        data.ownedStories = ownedStories;
        bf.Serialize(file, data);
        file.Close();
    }

    public bool IsStoryOwned(String storyName) {
        return ownedStories.ContainsKey(storyName);
    }

    /// <summary>
    /// Order follows Hashtable enumeration, not chapter or name order.
    /// </summary>
    public List<CheckPoint> GetCheckPoints() {
        List<CheckPoint> checkpoints = new List<CheckPoint>();
        foreach(String storyName in ownedStories.Keys) {
            checkpoints.Add((CheckPoint) ownedStories[storyName]);
        }

        return checkpoints;
    }

    public CheckPoint GetCheckPoint(String storyName) {
        if (ownedStories.ContainsKey(storyName)) {
            return (CheckPoint) ownedStories[storyName];
        }
        return null;
    }

    /// <summary>
    /// Null when no current story is known, since currentStoryName starts empty and is set only by
    /// SaveCheckPoint or a loaded save.
    /// </summary>
    public CheckPoint GetLastCheckPoint() {
        if(ownedStories.ContainsKey(currentStoryName))
        {
            return (CheckPoint) ownedStories[currentStoryName];
        }

        return null;
    }

    /// <summary>
    /// Looks for an owned checkpoint whose story chapter is one lower, e.g. chapter 3 finds chapter
    /// 2; with several matches the first met in Hashtable order wins, and null comes back when none
    /// matches or the name isn't owned.
    /// </summary>
    public CheckPoint GetPreviousCheckPoint(String storyName) {
        if (ownedStories.ContainsKey(storyName)) {
            CheckPoint checkpoint = (CheckPoint) ownedStories[storyName];
            foreach(String name in ownedStories.Keys) {
                CheckPoint potentialPreviousCheckpoint = (CheckPoint) ownedStories[name];
                if (potentialPreviousCheckpoint.story.data.chapter == checkpoint.story.data.chapter -1) {
                    return potentialPreviousCheckpoint;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Mirror of GetPreviousCheckPoint one chapter higher, e.g. chapter 3 finds chapter 4.
    /// </summary>
    public CheckPoint GetNextCheckPoint(String storyName) {
        if (ownedStories.ContainsKey(storyName)) {
            CheckPoint checkpoint = (CheckPoint) ownedStories[storyName];
            foreach(String name in ownedStories.Keys) {
                CheckPoint potentialNextCheckpoint = (CheckPoint) ownedStories[name];
                if (potentialNextCheckpoint.story.data.chapter == checkpoint.story.data.chapter +1) {
                    return potentialNextCheckpoint;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Clears progress of every checkpoint whose chapter is above the given one, e.g. chapter 2
    /// resets chapters 3 and up to node 0, empty variables and AVAILABLE, leaves lower chapters and
    /// currentStoryName alone, then saves once.
    /// </summary>
    public void ResetToChapter(int chapter) {
        foreach(String name in ownedStories.Keys) {
            CheckPoint checkpoint = (CheckPoint) ownedStories[name];
            if (checkpoint.story.data.chapter > chapter) {
                checkpoint.node = 0;
                checkpoint.variables = new Hashtable();
                checkpoint.status = StoryStatus.AVAILABLE;
            }
        }
        Save();
    }

    /**
     *  Get Savegame path by user and version
     */
    private String GetSavePath() {
        // E.g. a user id of U gives /game_U_30.dat; callers prepend
        // Application.persistentDataPath.
        return savedDataPath + "_" + pops.GetUserId() + "_" + savedVersion + savedSuffix;
    }
    /**
     *  Get Savegame path by version
     */
    private String GetSavePathForDefaultUser() {
        return savedDataPath + "_" + Pops.DEFAULT_USER_ID + "_" + savedVersion + savedSuffix;
    }

    public void OpenSupportUrl() {
        Application.OpenURL("http://support.example");
    }

    public void OpenFacebookUrl() {
        Application.OpenURL("http://www.facebook.com/examplegame/");
    }

    public void OpenTwitterUrl() {
        Application.OpenURL("http://twitter.com/ExampleGame");
    }

    public void OpenForumUrl() {
        Application.OpenURL("http://forum.example/forum/index.php?forums/example-game.1/");
    }

    public void OpenGoogleUrl() {
        Application.OpenURL("http://support.example");
    }

    /// <summary>
    /// The slider and prefs keep the float while QualitySettings gets it truncated, e.g. 2.7
    /// becomes level 2; false tells Unity not to apply expensive changes such as anti-aliasing.
    /// </summary>
    public void SetQualityLevel(float qualityLevel) {
        qualitySlider.value = qualityLevel;
        QualitySettings.SetQualityLevel((int)qualityLevel, false);
        PlayerPrefs.SetFloat("qualityLevel", qualityLevel);
        PlayerPrefs.Save();
    }
}

/// <summary>
/// Shape that BinaryFormatter writes and reads; a file that fails to deserialize into it is treated
/// as no save.
/// </summary>
[Serializable]
class GameData
{
    public String currentStory;
    public Hashtable ownedStories;
}

/// <summary>
/// Per-story progress kept in ownedStories: the story, the node reached, its variables and its
/// status.
/// </summary>
[Serializable]
public class CheckPoint
{
    public StoryType type;
	public Story story;
	public int node;
	public Hashtable variables;
    public StoryStatus status;
}

public enum StoryType { BIG }

public enum StoryStatus { AVAILABLE, READING, COMPLETED }
