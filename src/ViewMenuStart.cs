/*
 * Shows or hides the whole Continue button object.
 */
using UnityEngine;

public class ViewMenuStart : View
{
	public GameObject continueButton;

	public void ShowContinue(bool value)
	{
		continueButton.SetActive (value);
	}
}
