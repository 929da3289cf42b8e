/*
 * Shows a rotating news headline: on enable it requests the feed, starts a loop that shows the
 * next entry's title every viewDuration seconds and hooks up the two buttons; on disable it stops
 * the loop and unhooks them. The loop and the click handler share entries, currentIndex and
 * currentUrlField, which the poll callback replaces whenever a response arrives. The toggle button
 * slides the panel through animator triggers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class NewsFeedController : MonoBehaviour {
    public Text feedText;
    public float viewDuration = 5;
    public Button newsButton;
    public Button toggleButton;
    private Animator animator;
    private int currentIndex;
    private JSONObject currentUrlField;
    private JSONObject entries;
    private bool pulledDown = false;

	// Use this for initialization
	void Start () {
        // Stays on screen until a poll has filled entries and the loop shows a title.
        feedText.text = "News Feed Offline";
        animator = GetComponent<Animator>();
    }

    private void PollNewsFeed()
    {
        // Without a Pops instance the feed is not requested and the offline text stays.
        if(Pops.instance == null) {
            return;
        }
        Debug.Log("Poll News Feed");
        Pops.instance.LoadNewsFeed((JSONObject response) =>
        {
            this.entries = response.GetField("entries");
            // Restarts at the first entry whenever new data arrives, so a shorter list can't leave
            // the index past its end.
            this.currentIndex = 0;
        });

    }

    private IEnumerator UpdateNewsFeed()
    {
        while (true)
        {
            if (this.entries != null && this.entries.list.Count > 0)
            {
                feedText.text = this.entries.list[currentIndex].GetField("title").str;
                // Kept so a click opens the link of the headline now on screen.
                currentUrlField = this.entries.list[currentIndex].GetField("url");
                currentIndex++;
                // Wraps to 0 after the last entry, e.g. with 3 entries the index runs 0, 1, 2, 0.
                currentIndex = currentIndex > this.entries.list.Count - 1 ? 0 : currentIndex;
            }
            yield return new WaitForSeconds(viewDuration);
        }
    }

    private void OnClickNews()
    {
        if (entries != null)
        {
            // An entry without a url makes the click do nothing.
            if (currentUrlField == null || String.IsNullOrEmpty(currentUrlField.str)) return;

            Application.OpenURL(currentUrlField.str);
        }
    }

    private void OnClickToggle()
    {
        if (pulledDown)
        {
            this.animator.SetTrigger("up");
        }
        else
        {
            this.animator.SetTrigger("down");
        }
        // pulledDown decides which trigger is sent next; it is not read back from the animator.
        this.pulledDown = !this.pulledDown;
    }

    private void OnEnable() {
        PollNewsFeed();
        StartCoroutine(UpdateNewsFeed());
        // Listeners are added here and removed in OnDisable, so re-enabling does not register them
        // twice.
        toggleButton.onClick.AddListener(OnClickToggle);
        newsButton.onClick.AddListener(OnClickNews);
    }

    private void OnDisable() {
        StopAllCoroutines();
        toggleButton.onClick.RemoveListener(OnClickToggle);
        newsButton.onClick.RemoveListener(OnClickNews);
    }
}
