// Stands in for the list extensions AddDistinct/AddRangeDistinct of Newtonsoft.Json.Utilities, which the package keeps internal.
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    public static class CollectionUtils
    {
        public static bool AddDistinct<T>(this IList<T> list, T value)
        {
            if (list.Contains(value))
                return false;
            list.Add(value);
            return true;
        }

        public static bool AddRangeDistinct<T>(this IList<T> list, IEnumerable<T> values)
        {
            bool allAdded = true;
            foreach (T value in values)
                allAdded &= list.AddDistinct(value);
            return allAdded;
        }
    }
}
