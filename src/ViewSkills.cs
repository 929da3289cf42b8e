/*
 * Rebuilds one row per skill key in the story variables each time the view is entered, with no
 * sighted check. Each row shows the skill value before its name, plus its description, its icon
 * and a two-layer bar from SkillController values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OrbCreationExtensions;
using UnityEngine;
using UnityEngine.UI;

public class ViewSkills : View
{
	public GameObject skillPrefab;
	public GameObject skillContainer;
	private Hashtable currentVariables;
	/// <summary>
	/// Holds the rows from the last Render, which are destroyed at the start of the next one.
	/// </summary>
	private List<GameObject> children = new List<GameObject>();

	/// <summary>
	/// View life cycle
	/// </summary>

	// Use this for initialization
	void Start ()
	{

	}

	override public void Enter()
	{
		SetActive (true);
		StartCoroutine (WaitForAnimation (animationEnter));
		Render ();
	}

	public void Render()
	{
		currentVariables = StoryController.instance.GetCurrentVariables ();

		// Destroy all children.
		foreach (GameObject child in children)
		{
			// The icon sprite was made for this row in Render; it goes with the row.
			GameObject.Destroy (child.GetComponent<SkillBarHelper> ().image.sprite);
			GameObject.Destroy (child);
		}
		children.Clear ();

		// Keys such as $skill_sword pass, while the two-part check skips attribute keys like
		// $skill_sword_name. Hashtable order is undefined, so rows may reorder between renders.
		foreach (String key in currentVariables.Keys)
		{
			// Check if a skill! skill_name. Split by _.
			if (key.Contains ("$skill") && key.Split ('_').Length == 2)
			{
				// We found a skill! Let's render it.
				GameObject skillView = GameObject.Instantiate (skillPrefab);
				skillView.transform.SetParent (skillContainer.transform, false);

				var helper = skillView.GetComponent<SkillBarHelper> ();

                var skill = SkillController.instance.GetSkill(key);
                var unsightedSkill = skill - SkillController.instance.GetSightedSkill(key);

				// For a skill value of 7, the title reads 7 - followed by the name.
				helper.full_name.text = skill + " - " + currentVariables.GetString(key + "_name", "No name");

				helper.description.text = currentVariables.GetString (key + "_description", "No description");

                // This holds when the sighted amount is positive: the bar shows the value without
                // it, and the positive overlay shows the full value. Otherwise the bar shows the
                // value and the negative overlay shows the larger unsighted value.
                if (unsightedSkill < skill)
				{
					helper.barFill.fillAmount = (float)unsightedSkill / SkillController.instance.maxSkill;

					var sightedFill = helper.sightedFill;
					sightedFill.fillAmount = (float)skill / SkillController.instance.maxSkill;
					sightedFill.color = helper.sightedColorPositive;
				}
				else 
				{
					helper.barFill.fillAmount = (float)skill / SkillController.instance.maxSkill;

					var sightedFill = helper.sightedFill;
                    sightedFill.fillAmount = (float)unsightedSkill / SkillController.instance.maxSkill;
					sightedFill.color = helper.sightedColorNegative;
				}


				var iconSprite = ResourceController.instance.LoadSprite(key.Replace("$", string.Empty) + "_icon");
				helper.image.sprite = Sprite.Create(iconSprite.texture, iconSprite.rect, iconSprite.pivot);

				children.Add (skillView);
			}
		}
	}

	override public void Exit()
	{
		StartCoroutine(WaitForAnimation(animationExit, true));
	}

	override public void SetActive(bool value)
	{
		this.gameObject.SetActive (value);
	}
}
