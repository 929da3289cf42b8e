/*
 * Tracks relation values held in the current story variables together with two in-memory tables:
 * tempVars, an amount subtracted when reading, and sightedVars, the running total of removals.
 * GetRelation reads the story variable, subtracts the temp amount and clamps the result to 0
 * through maxRelation. Neither table is saved; ResetTempRelation clears both.
 */
using System;
using System.Collections;
using UnityEngine;
using OrbCreationExtensions;

/**
 * Relation handling.
 * Is added only if the $relation key is used in a branch or story action.
 */
public class RelationController : MonoBehaviour
{
    public const String relationPrefix = "$relation";
    public static RelationController instance;

    public int maxRelation = 10;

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
     * Get the relation value by variable e.g. gav_relation.
     * Makes sure the value is not lower than 0 and higher than maxRelation
     */
    public int GetRelation(String relationVariable)
    {

        Hashtable variables = StoryController.instance.GetCurrentVariables();
        // E.g. stored 7 and temp 2 give 5; stored 12 and temp 0 give 10 with the default
        // maxRelation; stored 1 and temp 3 give 0.
        int relation = variables.GetInt(relationVariable) - GetTempRelation(relationVariable);
        if (relation < 0)
        {
            relation = 0;
        }
        else if (relation > maxRelation)
        {
            relation = maxRelation;
        }

        return relation;
    }

    /// <summary>
    /// Zero when nothing has been added for that variable.
    /// </summary>
    public int GetTempRelation(String relationVariable)
    {
        return tempVars.GetInt(relationVariable, 0);
    }
    public int GetSightedRelation(String relationVariable)
    {
        return sightedVars.GetInt(relationVariable, 0);

    }

    public void ResetTempRelation()
    {
        tempVars.Clear();
        sightedVars.Clear();
    }

    // Add relation temporarily
    public void AddTempRelation(String relationVariable, int relationValue)
    {
        if (tempVars.ContainsKey(relationVariable))
        {
            int value = tempVars.GetInt(relationVariable);
            tempVars[relationVariable] = value + relationValue;
        } else
        {
            tempVars.Add(relationVariable, relationValue);
        }

    }

    // Remove relation temporarily
    public void RemoveTempRelation(String relationVariable, int relationValue)
    {
        Hashtable variables = StoryController.instance.GetCurrentVariables();
        // The flag goes into the current story variables, not the local tables, so
        // ResetTempRelation leaves it in place.
        variables[relationVariable + "_sighted"] = true;

        if (tempVars.ContainsKey(relationVariable))
        {
            int value = tempVars.GetInt(relationVariable);
            tempVars[relationVariable] = value - relationValue;

            if (sightedVars.ContainsKey(relationVariable))
            {
                int sightedValue = sightedVars.GetInt(relationVariable);
                sightedVars[relationVariable] = sightedValue + relationValue;
            }
            else
            {
                sightedVars.Add(relationVariable, relationValue);
            }

        }
    }
}
