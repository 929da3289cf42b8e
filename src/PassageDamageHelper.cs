/*
 * Inspector-set holder for an icon, two text fields, a damage amount and a variable name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PassageDamageHelper : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI damageTypeText;
    public TextMeshProUGUI damageValueText;
    public int damageValue;
    public string damageVariable = string.Empty; 
}
