/*
 * Returns Unity's per-device unique identifier string as the player id.
 */
using UnityEngine;

public static class PlayerIdHelper
{
    public static string GetPlayerId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }
}
