/*
 * Reports plane part health as a stored story variable plus a temporary offset kept in a local
 * Hashtable. GetHealth reads the maximum and the stored value from the story variables, adds the
 * offset and clamps the result. Offsets build up through AddTempDamage and RemoveTempDamage until
 * ResetTempDamage clears them all.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OrbCreationExtensions;

public class DamageController : MonoBehaviour
{
    public static DamageController instance;

    public const string dmgPrefix = "$planehp";
    public const string dmgPartLeftWing = "leftwing";
    public const string dmgPartRightWing = "rightwing";
    public const string dmgPartEngine = "engine";
    public const string dmgPartTail = "tail";
    public const string dmgPartCockpit = "cockpit";
    public int maxHp = 5;
    static Dictionary<string, int> et;

    private Hashtable tempVars = new Hashtable();
    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    public int GetHealth(string dmgVariable)
    {
        var currentVars = StoryController.instance.GetCurrentVariables();
        // Overwrites the maxHp field on every call, and falls back to 5 when the story has no such
        // variable.
        maxHp = currentVars.GetInt("$plane_max_hp", 5);
        int result = currentVars.GetInt(dmgVariable) + GetTempDamage(dmgVariable);
        // Clamps to 0..maxHp. A stored 4 plus an offset of 3 with a maximum of 5 gives 7, which
        // becomes 5. A stored 1 plus an offset of -3 gives 0.
        if (result < 0)
            result = 0;
        else if (result > maxHp)
            result = maxHp;

        return result;
    }

    public int GetTempDamage(string dmgVariable)
    {
        return tempVars.GetInt(dmgVariable, 0);
    }

    public static string GetPartName(string damageVariable)
    {
        switch (damageVariable)
        {
            case dmgPartLeftWing:
                return "Left Wing";
            case dmgPartRightWing:
                return "Right Wing";
            case dmgPartEngine:
                return "Engine";
            case dmgPartCockpit:
                return "Cockpit";
            // Any name that does not match a part constant is reported as the tail.
            default:
            case dmgPartTail:
                return "Tail";
        }
    }

    public void ResetTempDamage()
    {
        tempVars.Clear();
    }

    /// <summary>
    /// The first call for a name creates its entry, and later calls add to it.
    /// </summary>
    public void AddTempDamage(string damageVariable, int damageValue)
    {
        if (tempVars.ContainsKey(damageVariable))
        {
            int curValue = tempVars.GetInt(damageVariable);
            tempVars[damageVariable] = curValue + damageValue;
        }
        else
            tempVars.Add(damageVariable, damageValue);
    }

    public void RemoveTempDamage(string damageVariable, int damageValue)
    {
        // A name that has no entry is ignored, so removal never creates a negative entry.
        if (tempVars.ContainsKey(damageVariable))
        {
            int curValue = tempVars.GetInt(damageVariable);
            tempVars[damageVariable] = curValue - damageValue;
        }
    }
}
