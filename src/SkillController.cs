/*
 * Same pattern as RelationController, for skills: a value from the current story variables minus a
 * temporary amount, plus a sighted total of removals, with both tables kept in memory and cleared
 * by ResetTempSkill.
 */
using System;
using System.Collections;
using UnityEngine;
using OrbCreationExtensions;

/**
 * Skill handling.
 * Is added only if the $skill key is used in a branch or story action.
 */
public class SkillController : MonoBehaviour
{
    public const String skillPrefix = "$skill";
    public static SkillController instance;

    public int maxSkill = 20;

    private Hashtable tempVars = new Hashtable();
    private Hashtable sightedVars = new Hashtable();
    
    private void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
            Destroy(this);
    }

    /**
     * Get the skill value by variable e.g. planning_skill.
     */
    public int GetSkill(String skillVariable)
    {
        // Unlike relations the result is not clamped, e.g. stored 4 with temp 6 gives -2.
        Hashtable variables = StoryController.instance.GetCurrentVariables();
        return variables.GetInt(skillVariable) - GetTempSkill(skillVariable);
    }

    public int GetTempSkill(String skillVariable)
    {
        return tempVars.GetInt(skillVariable, 0);
    }

    public int GetSightedSkill(String skillVariable)
    {
        return sightedVars.GetInt(skillVariable, 0);
    }

    public void ResetTempSkill()
    {
        tempVars.Clear();
        sightedVars.Clear();
    }

    // Add skill temporarily
    public void AddTempSkill(String skillVariable, int skillValue)
    {
        if (tempVars.ContainsKey(skillVariable))
        {
            int value = tempVars.GetInt(skillVariable);
            tempVars[skillVariable] = value + skillValue;
        }
        else
        {
            tempVars.Add(skillVariable, skillValue);
        }
    }

    // Remove skill temporarily
    public void RemoveTempSkill(String skillVariable, int skillValue)
    {
        if (tempVars.ContainsKey(skillVariable))
        {
            int value = tempVars.GetInt(skillVariable);
            tempVars[skillVariable] = value - skillValue;

            if (sightedVars.ContainsKey(skillVariable))
            {
                int sightedValue = sightedVars.GetInt(skillVariable);
                sightedVars[skillVariable] = sightedValue + skillValue;
            }
            else
            {
                sightedVars.Add(skillVariable, skillValue);
            }

        }
    }
}
