/*
 * Boots the app once, on the first frame, from a single persistent instance. It sets up the view
 * and loading screen, replaces the current scene with "airfield" and attaches that scene's Canvas
 * to its main camera. It then picks a login path from the saved session and the autoLogin flag.
 * Every path ends in GameController.instance.InitAfterLogin; they differ only in which telemetry
 * event is posted first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AppStart : MonoBehaviour
{
    private static AppStart instance;

    /// <summary>
    /// Runs once, from the first Update. Three outcomes follow: no saved session, auto login
    /// success, or auto login failure; with autoLogin off, a saved session goes straight on.
    /// </summary>
    IEnumerator Init()
    {
        ViewController.instance.Init();
        LoadingScreenController.instance.Show("Loading Scene ...");

        Upsight.init();
        Upsight.registerForPushNotifications();

        Application.targetFrameRate = 60;

        // Waits for the scene load to finish so that the tagged camera and the Canvas object exist
        // before they are looked up.
        yield return LoadBackgroundScene();

        // Clears every PlayerPrefs key, including the saved font settings, before the session
        // check runs.
        if (simulateNewUser)
            PlayerPrefs.DeleteAll();

        if (!Pops.instance.HasSavedSession())
        {
            OnHasNeverLoggedIn();
            yield break;
        }
        if (autoLogin)
        {
            LoadingScreenController.instance.Show("Trying Auto Login ...");
            // The request completes later through these callbacks, so Init ends here and login
            // handling continues in the callback.
            Pops.instance.SessionAuth(delegate (JSONObject response)
            {
                OnSuccessAutoLogin();
            }, delegate (JSONObject response)
                {
                    OnFailAutoLogin();
                });
        }
        else
        {
            GameController.instance.InitAfterLogin();
        }
    }

    IEnumerator LoadBackgroundScene()
    {
        // Uses the default single mode, which unloads the scenes already open; this object
        // outlives that because of the DontDestroyOnLoad call in Awake.
        var level = SceneManager.LoadSceneAsync("airfield");
        yield return level;
        var camera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        var canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        canvas.worldCamera = camera;
    }

    void Awake()
    {
        if (instance == null)
        {
            // A second copy removes only its own component, not its GameObject.
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    bool inited = false;
    // Update is called once per frame
    void Update()
    {
        // The flag is set right after the coroutine starts, so Init runs at most once per
        // instance.
        if (!inited)
        {
            StartCoroutine(Init());
            inited = true;
        }
    }

    public bool simulateNewUser = false;
    public bool autoLogin = true;

    void OnSuccessAutoLogin()
    {
        Pops.instance.PostTelemetry("login", null);
        GameController.instance.InitAfterLogin();
    }

    void OnFailAutoLogin()
    {
        Pops.instance.PostTelemetry("start_auto_login_fail", null);
        GameController.instance.InitAfterLogin();
    }

    void OnHasNeverLoggedIn()
    {
        Pops.instance.PostTelemetry("start_has_never_logged_in", null);
        GameController.instance.InitAfterLogin();
    }
}
