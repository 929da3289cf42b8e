/*
 * Keeps a persistent menu panel that slides in and out through animator triggers, with visible
 * guarding against sending the same trigger twice.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PassageMenuController : MonoBehaviour {
    public static PassageMenuController instance;

    private bool visible = false;

    private void Awake() {
        
        if (instance == null) 
        {
            DontDestroyOnLoad (this);
            instance = this;
        }
        else if (instance != this)
            Destroy (this);
    }

    // Use this for initialization
    void Start () {
		
	}
    void OnEnable()
    {
        // Does nothing unless visible is already true, since visible starts false.
        this.Hide();
    }

    public void Hide() {
        if (!visible) return;
        this.gameObject.GetComponent<Animator>().SetTrigger("hide");
        this.visible = false;
    }

    public void Show() {
        if (visible) return;
        this.gameObject.GetComponent<Animator>().SetTrigger("show");
        this.visible = true;
    }

	// Update is called once per frame
	void Update () {
		
	}
}
