// Helper Script for Quest Manager  

using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Exists only to host coroutines for the static QuestManager.
    /// </summary>
    public class QuestManagerHelper : MonoBehaviour
    {
    }
}
