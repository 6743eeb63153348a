/*
 * Shows one player's collection entry. Each property setter stores its value and pushes it
 * straight to the UI: the name and count labels, and the Animator's "Blend" float. Writing to a
 * property is the only way the display updates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HouseStack : MonoBehaviour {

    [SerializeField] private Text m_nameText;
    [SerializeField] private Text m_countText;
    [SerializeField] private GridLayoutGroup m_houseGrid;
    [SerializeField] private GameObject[] m_housePrefabs;
    /// <summary>
    /// LeaderboardController uses an empty value here to mark a slot as not yet filled with loaded
    /// friend data.
    /// </summary>
    public string facebookId;
    [SerializeField] private Animator m_animator;
    private float m_collectionValue;
    private int m_count;
    private string m_playerName;
    private Stack<GameObject> m_instantiatedHouses;

    public float collectionValue {
        get {
            return m_collectionValue;
        }
        set {
            m_collectionValue = value;
            // A value of 0.25 sets "Blend" to 0.25. LeaderboardController passes collected NPCs
            // divided by the total, which keeps the value between 0 and 1.
            m_animator.SetFloat("Blend", m_collectionValue);
        }
    }

    public int count {
        get {
            return m_count;
        }
        set {
            m_count = value;
            m_countText.text = m_count.ToString();
        }
    }

    public string playerName {
        get {
            return m_playerName;
        }
        set {
            m_playerName = value;
            m_nameText.text = m_playerName;
        }
    }
}
