using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every screen. A plain View serves screens whose buttons the scene wires (options, inventory).
/// </summary>
public class View : MonoBehaviour
{
	public AnimationClip animationEnter;
	public AnimationClip animationExit;

	public virtual void Enter()
	{
		SetActive (true);
		StartCoroutine (WaitForAnimation (animationEnter));
	}

	public virtual void Exit()
	{
		StartCoroutine (WaitForAnimation (animationExit, true));
	}

	public virtual void SetActive(bool value)
	{
		this.gameObject.SetActive (value);
	}

	/// <summary>
	/// Plays the clip through the object's Animation, if any, waits for it, then deactivates when asked.
	/// Without a clip nothing is awaited, so the view is deactivated at once.
	/// </summary>
	protected IEnumerator WaitForAnimation(AnimationClip clip, bool deactivate = false)
	{
		if (clip != null)
		{
			Animation anim = GetComponent<Animation> ();
			if (anim != null)
			{
				anim.Play (clip.name);
			}
			yield return new WaitForSeconds (clip.length);
		}

		if (deactivate)
		{
			SetActive (false);
		}
	}
}
