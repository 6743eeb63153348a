/*
 * Named clip with a chance that Range limits to 0 through 1 in the inspector only; values set from
 * code are not clamped.
 */
using UnityEngine;

[System.Serializable]
public struct SometimesClip
{
    public string name;
    [Range(0f, 1f)]
    public float chance;
}
