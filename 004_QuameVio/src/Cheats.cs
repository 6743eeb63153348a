/*
 * Declares an empty MonoBehaviour named Cheats, with no fields or behaviour.
 */
using UnityEngine;

public class Cheats : MonoBehaviour
{
}
