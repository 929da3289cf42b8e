/*
 * A single scene-persistent controller switches between inspector-assigned views and keeps a
 * history stack for going back. ChangeView exits the current view, pushes it onto the history and
 * enters the new one; OnBack pops the last entry and returns to it. Escape quits from the start
 * menu and goes back elsewhere. SetBackView replaces the whole history with one view.
 */
using UnityEngine;
using System.Collections.Generic;

public class ViewController : MonoBehaviour
{
	public static ViewController instance;
	public View viewLogin;
	public View viewRegister;
	public View viewResetPassword;
	public View viewMenuStart;
	public View viewChapters;
	public View viewOptions;
	public View viewPassage;
	public View viewEndScreen;
	public View viewInventory;
	public View viewRelations;
	public View viewSkills;
    public View viewPlane;

    View currentView;
	bool inited;
    private List<View> previousViews = new List<View>();

    void Awake()
	{
		if( instance == null )
		{
			DontDestroyOnLoad( this );
			instance = this;
		}
		else if( instance != this )
		{
			// Destroy(this) removes only this component, not its GameObject.
			Destroy( this );
		}
	}

    void Start()
    {
        // Start activates eleven views, leaving out viewLogin; Init deactivates all twelve.
        viewChapters.SetActive(true);
        viewOptions.SetActive(true);
        viewPassage.SetActive(true);
        viewEndScreen.SetActive(true);
        viewInventory.SetActive(true);
        viewMenuStart.SetActive(true);
        viewRegister.SetActive(true);
        viewResetPassword.SetActive(true);
        viewRelations.SetActive(true);
        viewSkills.SetActive(true);
        viewPlane.SetActive(true);
    }

	public void Init()
	{
		viewLogin.SetActive(false);
		viewChapters.SetActive(false);
		viewOptions.SetActive(false);
		viewPassage.SetActive(false);
		viewEndScreen.SetActive(false);
		viewInventory.SetActive(false);
		viewMenuStart.SetActive(false);
		viewRegister.SetActive(false);
		viewResetPassword.SetActive(false);
		viewRelations.SetActive(false);
		viewSkills.SetActive(false);
        viewPlane.SetActive(false);
    }


    public void ChangeView(View view)
	{
        // Asking for the current view again does nothing: no Exit, no Enter, no history entry.
        if( view == currentView )
            return;

		if( currentView != null )
		{
			currentView.Exit();
            previousViews.Add(currentView);
        }
		view.Enter();
		currentView = view;
	}

    public void OnBack()
    {
        if (previousViews.Count > 0)
        {
            if (currentView != null)
            {
                currentView.Exit();
                // Clearing currentView first keeps ChangeView from pushing the view being left
                // back onto the history. For example, with history [A] and B current, going back
                // exits B, enters A and leaves the history empty.
                currentView = null;
            }

            var backView = previousViews[previousViews.Count - 1];
            previousViews.RemoveAt(previousViews.Count - 1);
            ChangeView(backView);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (currentView == viewMenuStart)
            {
                Application.Quit();
            }
            else if (previousViews.Count > 0)
            {
                OnBack();
            }
        }
    }

    /// <summary>
    /// After this, the next back step goes to the given view, whatever the earlier history held.
    /// </summary>
    public void SetBackView(View view)
    {
        previousViews.Clear();
        previousViews.Add(view);
    }
}
