/*
 * Sets the layer of a GameObject and of all its descendants; a null object logs a warning and
 * changes nothing.
 */
using UnityEngine;

public static class GameObjectExtensions
{
    public static void SetLayerForChildren(this GameObject go, int layer, bool includeInactive = false)
    {
        if (go == null)
        {
            LogIt.Warn(nameof(GameObjectExtensions), "null go");
            return;
        }

        // The results include the object itself, and inactive descendants are skipped unless
        // includeInactive is true.
        var children = go.GetComponentsInChildren<Transform>(includeInactive);

        foreach (var child in children)
            child.gameObject.layer = layer;
    }
}
