/*
 * Holds a portrait image, a flavour text field, and a relation variable and value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PassageRelationHelper : MonoBehaviour
{
    public Image portrait;
    public TextMeshProUGUI flavour;
    public string relationVariable;
    public int relationValue;
}
