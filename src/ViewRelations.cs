/*
 * Rebuilds the list of relation rows from the story variables each time the view is entered, with
 * one row per relation key whose sighted flag is set. Each row takes its name, descriptions and
 * icon from the variables and the resource loader, and draws a two-layer bar from
 * RelationController values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OrbCreationExtensions;
using UnityEngine;

public class ViewRelations : View
{
	public GameObject relationPrefab;
	public GameObject relationContainer;
	private Hashtable currentVariables;
	/// <summary>
	/// Holds the rows created by the last Render so the next Render can destroy them.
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
        Render();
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

		// Keeping only keys that split into exactly two parts keeps $relation_guard but skips
		// attribute keys such as $relation_guard_name. Hashtable key order is not defined, so row
		// order can differ between renders.
		foreach (String key in currentVariables.Keys)
		{
			// Check if a relation! relation_name. Split by _.
			if(key.Contains("$relation") && key.Split('_').Length == 2)
			{
				// Don't render if not "sighted".
				if(!currentVariables.GetBool(key + "_sighted"))
				{
					continue;
				}

				// We found a relation! Let's render it.
				GameObject relationView = GameObject.Instantiate(relationPrefab);
				relationView.transform.SetParent(relationContainer.transform, false);

				var helper = relationView.GetComponent<SkillBarHelper>();

				helper.full_name.text = currentVariables.GetString(key + "_name", "No name");

                helper.short_description.text = currentVariables.GetString(key + "_short_description", "No short description");

				helper.description.text = currentVariables.GetString(key + "_description", "No description");

                // The icon resource name is the key without $ plus _icon, for example
                // relation_guard_icon.
                var iconSprite = ResourceController.instance.LoadSprite(key.Replace("$", string.Empty) + "_icon");
                helper.image.sprite = Sprite.Create(iconSprite.texture, iconSprite.rect, iconSprite.pivot);

                var relation = RelationController.instance.GetRelation(key);
				// Example with maxRelation 10: relation 6 and sighted 2 give 4, which is below 6,
				// so the bar fills 0.4 and the positive overlay fills 0.6. Relation 6 and sighted
				// -2 give 8, so the bar fills 0.6 and the negative overlay fills 0.8.
				var unsightedAmount = relation - RelationController.instance.GetSightedRelation(key);

				if(unsightedAmount < relation)
				{
					helper.barFill.fillAmount = (float)unsightedAmount / RelationController.instance.maxRelation;

					var sightedFill = helper.sightedFill;
					sightedFill.fillAmount = (float)relation / RelationController.instance.maxRelation;
					sightedFill.color = helper.sightedColorPositive;
				}
				else 
				{
					helper.barFill.fillAmount = (float)relation / RelationController.instance.maxRelation;

					var sightedFill = helper.sightedFill;
					sightedFill.fillAmount = (float)unsightedAmount / RelationController.instance.maxRelation;
					sightedFill.color = helper.sightedColorNegative;
				}


				children.Add (relationView);


			}
		}
	}

	override public void Exit()
	{
		StartCoroutine (WaitForAnimation (animationExit, true));
	}

	override public void SetActive(bool value)
	{
		this.gameObject.SetActive (value);
	}
}
