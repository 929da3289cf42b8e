/*
 * Shows a one-field reset-password form that sends the email through Pops.ResetPassword. Whether
 * the request succeeds or fails, it shows a dialog and then returns to the login view. Handlers
 * are attached in Enter and detached in Exit, so each showing of the view holds one copy of each.
 */
using UnityEngine;
using UnityEngine.UI;

public class ViewResetPassword : View
{
    public InputField email;
    public Button button;

    public override void Enter()
    {
        this.button.onClick.AddListener(this.OnClickResetPassword);
        this.email.onEndEdit.AddListener(this.OnEndEdit);

        this.SetInteractable(true);
        this.SetActive(true);

        StartCoroutine(WaitForAnimation(animationEnter));
        this.Render();
    }

    public void Render()
    {

    }

    public override void Exit()
    {
        this.button.onClick.RemoveListener(this.OnClickResetPassword);
        this.email.onEndEdit.RemoveListener(this.OnEndEdit);

        StartCoroutine(WaitForAnimation(animationExit, true));
    }

    public override void SetActive(bool value)
    {
        this.gameObject.SetActive(value);
    }

    void OnClickResetPassword()
    {
        // Controls stay locked after the request, since both outcomes leave the view; only the
        // next Enter unlocks them.
        this.SetInteractable(false);

        Pops.instance.PostTelemetry("reset_password_clicked");

        Pops.instance.ResetPassword(
            this.email.text, 
            (response) => 
            {
            Pops.instance.PostTelemetry("reset_password_successful");

                // Both dialog callbacks lead back to the login view.
                ModalController.instance.CreateDialog(
                    "Email Sent",
                    "Reset instructions has been sent to your email.",
                    "ok",
                    () =>
                    {
                        this.GotoLogin();
                    },
                    () => 
                    {
                        this.GotoLogin();
                    });
            }, 
            (response) => 
            {
                Pops.instance.PostTelemetry("reset_password_failed");
                ModalController.instance.CreateDialog(
                    "Oooops", 
                    "Something went wrong...", 
                    "ok", 
                    () => 
                    {
                        this.GotoLogin();
                    }, 
                    () => 
                    {
                        this.GotoLogin();
                    });
                
            }
        );
    }

	void GotoLogin()
	{
		ViewController.instance.ChangeView(ViewController.instance.viewLogin);
	}

    void SetInteractable(bool value)
    {
        this.email.interactable = value;
        this.button.interactable = value;
    }

    /// <summary>
    /// If the field is empty when editing ends, focus returns to it; otherwise this fires the
    /// button's click handler and sends the reset just as a click would.
    /// </summary>
    void OnEndEdit(string value)
    {
        if (string.IsNullOrEmpty(this.email.text))
        {
            this.email.Select();
        }
        else 
        {
            this.button.onClick.Invoke();
        }
    }

}
