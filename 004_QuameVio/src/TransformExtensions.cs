using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// The transform and all its descendants in the order the hierarchy draws them: each parent
    /// before its children, children in sibling order.
    /// </summary>
    public static List<Transform> GetTransformsInSortOrder(this Transform transform)
    {
        var transforms = new List<Transform> { transform };
        for (int i = 0; i < transform.childCount; i++)
        {
            transforms.AddRange(transform.GetChild(i).GetTransformsInSortOrder());
        }
        return transforms;
    }
}
