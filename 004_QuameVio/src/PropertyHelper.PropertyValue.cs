/*
 * Reads a public property by name through reflection, and returns null for a null source, an empty
 * name or no matching property.
 */
using System.Reflection;

public static class PropertyHelper
{
    public static object GetPropertyValue(object src, string propName)
    {
        if (src == null || string.IsNullOrEmpty(propName))
        {
            return null;
        }

        var srcType = src.GetType();
        PropertyInfo prop = srcType.GetProperty(propName);

        return prop != null ? prop.GetValue(src, null) : null;
    }
}
