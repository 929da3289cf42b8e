/*
 * Shows the current plane and its damage. On Enter, Render reads the story variables and sets the
 * title and description from the configured variable names. It then loads a base sprite and five
 * part sprites named from "$plane", and tints each part image by its health from DamageController.
 * damageMap, filled in Start, ties each "$planehp_" variable key to its part image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OrbCreationExtensions;

public class ViewPlane : View 
{
	public TextMeshProUGUI title;
	public Text description;
	public List<Color> dmgColors;
	public string planeIdVar;
	public string planeNameVar;
	public string planeDescriptionVar;
	public Image plane;
	public Image dmgLeftWing;
	public Image dmgRightWing;
	public Image dmgEngine;
	public Image dmgTail;
	public Image dmgCockpit;


	Hashtable currentVariables;
	DamageController damageController;
	/// <summary>
	/// Keys match the "$planehp_" plus part names that passage damage tags write.
	/// </summary>
	Dictionary<string, Image> damageMap = new Dictionary<string, Image>();

	void Start() {
		damageController = DamageController.instance;
		damageMap.Add("$planehp_leftwing", dmgLeftWing);
		damageMap.Add("$planehp_rightwing", dmgRightWing);
		damageMap.Add("$planehp_engine", dmgEngine);
		damageMap.Add("$planehp_cockpit", dmgCockpit);
		damageMap.Add("$planehp_tail", dmgTail);
	}

	public override void Enter() {
		SetActive(true);
		StartCoroutine(WaitForAnimation(animationEnter, false));

		Render();
	}

	/// <summary>
	/// Title and description fall back to "no title" and "no description" when their variables are
	/// absent. Sprites are named plane_&lt;$plane&gt;_&lt;part&gt;, for example plane_x_leftwing
	/// when $plane is "x".
	/// </summary>
	public void Render() {
		currentVariables = StoryController.instance.GetCurrentVariables();
		ResetPlaneColors();
		title.text = currentVariables.GetString(planeNameVar, "no title");
		description.text = currentVariables.GetString(planeDescriptionVar, "no description");

		Debug.Log("currentVariables.GetString(\"$plane\")" + currentVariables.GetString("$plane"));

		ResourceController rc = ResourceController.instance;
		Sprite baseSprite = rc.LoadSprite("plane_" + currentVariables.GetString("$plane") + "_base");
		Sprite leftwingSprite = rc.LoadSprite("plane_" + currentVariables.GetString("$plane") + "_leftwing");
		Sprite rightwingSprite = rc.LoadSprite("plane_" + currentVariables.GetString("$plane") + "_rightwing");
		Sprite engineSprite = rc.LoadSprite("plane_" + currentVariables.GetString("$plane") + "_engine");
		Sprite tailSprite = rc.LoadSprite("plane_" + currentVariables.GetString("$plane") + "_tail");
		Sprite cockpitSprite = rc.LoadSprite("plane_" + currentVariables.GetString("$plane") + "_cockpit");

		plane.sprite = Sprite.Create(baseSprite.texture, baseSprite.rect, baseSprite.pivot);
		dmgLeftWing.sprite = Sprite.Create(leftwingSprite.texture, leftwingSprite.rect, leftwingSprite.pivot);
		dmgRightWing.sprite = Sprite.Create(rightwingSprite.texture, rightwingSprite.rect, rightwingSprite.pivot);
		dmgEngine.sprite = Sprite.Create(engineSprite.texture, engineSprite.rect, engineSprite.pivot);
		dmgTail.sprite = Sprite.Create(tailSprite.texture, tailSprite.rect, tailSprite.pivot);
		dmgCockpit.sprite = Sprite.Create(cockpitSprite.texture, cockpitSprite.rect, cockpitSprite.pivot);

		// Only parts whose key is present in the variables get a color; the rest keep the reset
		// color. Health at or above maxHp hides the overlay. Below that, health/maxHp scaled to
		// the color list picks the color: health 3 of 10 with 4 colors gives 0.9, which rounds to
		// index 1, and health 0 gives the first color.
		foreach (string key in currentVariables.Keys) {
			if (damageMap.ContainsKey(key)) {
				int health = damageController.GetHealth(key);
				if (health >= damageController.maxHp) {
					Color c = Color.black;
					c.a = 0f;
					damageMap[key].color = c;
					continue;
				}
				damageMap[key].color = dmgColors[System.Convert.ToInt32((float)health/damageController.maxHp * (dmgColors.Count - 1))];
			}
		}
	}
	
	public override void Exit() {
		StartCoroutine(WaitForAnimation(animationExit, true));
	}

	/// <summary>
	/// Unlike ViewPassage, this shows and hides the GameObject itself.
	/// </summary>
	public override void SetActive(bool value) {
		gameObject.SetActive(value);
	}

	/// <summary>
	/// new Color() is all zeros, which is transparent black, so every part overlay starts hidden.
	/// </summary>
	void ResetPlaneColors() {
		foreach (string key in damageMap.Keys) {
			damageMap[key].color = new Color();
		}
	}
}
