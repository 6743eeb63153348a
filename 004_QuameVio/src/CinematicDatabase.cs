/*
 * Stores cutscene scripts as a ScriptableObject asset and finds one by id with a linear search.
 * Each cinematic is an ordered array of dialogue lines, and each line names its speaker, a text
 * id, optional format arguments and a portrait side.
 */
using UnityEngine;
using System;

public class CinematicDatabase : ScriptableObject
{
    public CinematicData[] cinematicData;

    public CinematicData GetCinematicData(string cinematicId)
    {
        if (cinematicData == null || cinematicData.Length <= 0)
        {
            Debug.LogError("CinematicDatabase is missing CinematicData.");
            return null;
        }

        foreach (CinematicData data in cinematicData)
        {
            if (data.cinematicId == cinematicId)
            {
                return data;
            }
        }

        // An unknown id returns null without logging, unlike the empty-array case above.
        return null;
    }
}

[Serializable]
public class CinematicData
{
    public string cinematicId;
    public DialogueData[] dialogueLines;
}

[Serializable]
public class DialogueData
{
    public string npcId;

    public string dialogue;
    public string[] data;
    public LeftRight portraitSide;
}

[Serializable]
public enum LeftRight
{
    Left,
    Right
}
