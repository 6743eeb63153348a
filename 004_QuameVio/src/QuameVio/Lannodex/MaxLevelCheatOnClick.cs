/*
 * A component with one serialized SmurfDatabase reference and no behavior of its own.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class MaxLevelCheatOnClick : MonoBehaviour
    {
        [SerializeField] private SmurfDatabase m_smurfDatabase;
    }
}
