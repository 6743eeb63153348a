/*
 * Writes a chain of random scores for generated player ids to the active challenge through the
 * shared SmurfsDynamoDB. AddPlayers starts one write, and each successful callback starts the next
 * until totalplayer passes 202, then logs DONE. A failed write ends the chain with no log.
 */
using UnityEngine;
using System;

public class AddPlayersInChallengeCheat : MonoBehaviour
{
    int totalplayer = 0;
    
    public void AddPlayers()
    {        
            SetScore();      
    }

    static SmurfsDynamoDB m_dynamoDB;
    static SmurfsDynamoDB DynamoDB
    {
        get
        {
            if (m_dynamoDB == null)
            {
                m_dynamoDB = FindObjectOfType<SmurfsDynamoDB>();
            }
            return m_dynamoDB;
        }
    }
    
    void SetScore()
    {
        totalplayer++;
        // Random.Range with int bounds excludes the upper one, so scores run from 500 to 4499.
        DynamoDB.SetChallengeScoreForPlayer(QuameVio.Lannodex.ActiveChallengeData.challengeData.ID, GetUniqueID(), string.Empty, string.Empty, UnityEngine.Random.Range(500, 4500), Callback);
    }

    void Callback(bool b)
    {
        if (b)
        {
            // The counter rises before each write, so the chain stops after the 203rd success; it
            // is never reset, so later AddPlayers calls make one write each.
            if (totalplayer > 202)
            {
                Debug.LogError("DONE");
            }
            else
            {
                SetScore();
            }
        }
    }

    public static string GetUniqueID()
    {
        System.Random random = new System.Random();
        // Convert.ToInt64 holds Time.time in microseconds for any session length.
        // Example: 1.5 s gives "-16E360-" plus hex of 0 to 999999999.
        string randomString = "-" + string.Format("{0:X}", Convert.ToInt64((Time.time * 1000000))) + "-" + string.Format("{0:X}", random.Next(1000000000));
        Debug.Log("Generated Unique ID: " + randomString);
        return randomString;
    }
}
