/*
 * Shows a persistent loading overlay: Show makes it visible and fully opaque with a title, and
 * Hide fades it out and then deactivates it. Both stop running coroutines first, so a Show during
 * a fade cancels that fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
 * Controls the loading screen
 */
public class LoadingScreenController : MonoBehaviour {
    public static LoadingScreenController instance;

    public GameObject loadingScreen;
    public TextMeshProUGUI titleText;

    private CanvasGroup canvasGroup;

    private void Awake() {
        if (instance == null) {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
            Destroy (this);
    }
    // Use this for initialization
    void Start () {
        // The CanvasGroup is looked up here, so Show and Hide need Start to have run.
        canvasGroup = loadingScreen.GetComponent<CanvasGroup>();
        loadingScreen.SetActive (false);
	}

    public void Show(string title = "Loading...") {
        StopAllCoroutines ();
        loadingScreen.SetActive(true);
        canvasGroup.alpha = 1;
        this.titleText.text = title;
    }

    public void Hide() {
        StopAllCoroutines ();
        StartCoroutine (FadeOut());
    }

    private IEnumerator FadeOut() {
        while(true) {
            // From alpha 1 this takes about 20 steps, each waiting at least a frame, before the
            // screen is turned off.
            canvasGroup.alpha = canvasGroup.alpha - 0.05f;
            if (canvasGroup.alpha <= 0) {
                
                loadingScreen.SetActive(false);
                yield break;
            }
            yield return new WaitForSeconds(0.00001f);
        }
    }
}
