/*
 * Shows one shared dialog. Awake keeps the first instance across scene loads and removes any later
 * component. CreateDialog fills the title, message and confirm label, and replaces each button's
 * listeners with one that hides the dialog and then calls the given callback; a null callback just
 * closes it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One dialog panel for the whole game; each CreateDialog replaces the texts and callbacks of the last.
/// </summary>
public class ModalController : MonoBehaviour
{
	public static ModalController instance = null;

	public GameObject dialog;
	public Text title;
	public Text message;
	public Text confirmLabel;
	public Button closeButton;
	public Button confirmButton;

	void Awake () {
		if (instance == null) {
			DontDestroyOnLoad (this);
			instance = this;
		} else if (instance != this) {
			Destroy (this);
		}
	}

	public void CreateDialog(string title, string message, string confirmLabel, Callback onClose, Callback onConfirm)
	{
		this.title.text = title;
		this.message.text = message;
		this.confirmLabel.text = confirmLabel;

		closeButton.onClick.RemoveAllListeners ();
		closeButton.onClick.AddListener (() => {
			dialog.SetActive (false);
			if (onClose != null) onClose ();
		});

		confirmButton.onClick.RemoveAllListeners ();
		confirmButton.onClick.AddListener (() => {
			dialog.SetActive (false);
			if (onConfirm != null) onConfirm ();
		});

		dialog.SetActive (true);
	}
}
