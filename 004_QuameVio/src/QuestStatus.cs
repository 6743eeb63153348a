using UnityEngine;

// holds the saved state of a single quest

[System.Serializable]
public class QuestStatus : MonoBehaviour
{
    //unique identifier for this quest
    public string id;
    /// <summary>
    /// Starts at 0 when the quest is added.
    /// </summary>
    public int progress;
    public bool seen;

    // Use this for initialization
    void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {
    }
}
