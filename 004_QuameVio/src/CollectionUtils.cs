using System.Collections.Generic;

/// <summary>
/// List helpers that keep a list free of duplicates.
/// </summary>
public static class CollectionUtils
{
    /// <summary>
    /// Adds the item unless the list holds it already.
    /// </summary>
    public static void AddDistinct<T>(this List<T> list, T item)
    {
        if (!list.Contains(item))
        {
            list.Add(item);
        }
    }

    public static void AddRangeDistinct<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            list.AddDistinct(item);
        }
    }
}
