/*
 * Logs the player in. Enter attaches the click handler, refills the email from PlayerPrefs and
 * clears the password and error, and Exit detaches the handler. A click locks the three controls
 * and calls Pops.Login. On success the email is saved, telemetry is posted and GameController
 * continues; on failure the response's "result" text is shown and the controls unlock.
 */
using UnityEngine;
using UnityEngine.UI;

public class ViewLogin : View
{
	public InputField emailInput;
	public InputField passwordInput;
	public Button loginButton;
	public Text errorMessage;

	/// <summary>
	/// The login listener is added on each Enter and removed on Exit, as in ViewResetPassword.
	/// </summary>
	public override void Enter()
	{
		this.loginButton.onClick.AddListener (this.OnClickLogin);

		this.emailInput.text = PlayerPrefs.GetString ("email");
		this.passwordInput.text = string.Empty;
		this.errorMessage.text = string.Empty;
		this.SetInteractable (true);

		this.SetActive (true);
		StartCoroutine (WaitForAnimation (animationEnter));
	}

	public override void Exit()
	{
		this.loginButton.onClick.RemoveListener (this.OnClickLogin);

		StartCoroutine (WaitForAnimation (animationExit, true));
	}

	void OnClickLogin()
	{
		this.errorMessage.text = string.Empty;
		this.SetInteractable (false);

		Pops.instance.Login (this.emailInput.text, this.passwordInput.text, (response) => {
			PlayerPrefs.SetString ("email", this.emailInput.text);
			PlayerPrefs.Save ();

			Pops.instance.PostTelemetry ("login");
			GameController.instance.InitAfterLogin ();
		}, (response) => {
			string result;
			response.GetField (out result, "result", string.Empty);
			this.errorMessage.text = result;
			this.SetInteractable (true);
		});
	}

	void SetInteractable(bool value)
	{
		this.loginButton.interactable = value;
		this.emailInput.interactable = value;
		this.passwordInput.interactable = value;
	}
}
