/*
 * Component declaring buttons to disable during sync, a delete counter and a lock key; it has no
 * methods.
 */
using Sony;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class ClearPlayerDataOnClick : MonoBehaviour
    {
        [SerializeField] private Button[] m_buttonsToDisableDuringSync;

        int m_deleteCounter;
        const string lockKey = "ClearPlayerDataOnClick";
    }
}
