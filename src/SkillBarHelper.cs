/*
 * Inspector-wired references for one skill bar's texts, image, fills and colours; ToggleDropDown
 * flips the drop-down object between shown and hidden on each call.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillBarHelper : MonoBehaviour
{
    public Text full_name;
    public Text short_description;
    public Image image;

    public Image barFill;

    public Image sightedFill;

    public Button dropDownButton;
    public GameObject dropDown;
    public Text description;

    public Color sightedColorPositive;
    public Color sightedColorNegative;

    public void ToggleDropDown()
    {
        dropDown.SetActive(!dropDown.activeSelf);
    }

}
