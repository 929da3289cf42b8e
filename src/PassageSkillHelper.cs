/*
 * Holds an icon, a skill-up text field, and a skill variable and value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PassageSkillHelper : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI skillUpText;
    public string skillVariable;
    public int skillValue;
}
