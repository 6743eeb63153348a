/*
 * Lookup contract that returns the prefab GameObject for an integer bubble type.
 */
using UnityEngine;

public interface IBubbleDatabase
{
    GameObject GetBubblePrefab(int bubbleType);
}
