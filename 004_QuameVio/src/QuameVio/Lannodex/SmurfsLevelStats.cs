/*
 * An empty component type, held as a serialized field by the editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfsLevelStats : MonoBehaviour
    {
    }
}
