using UnityEngine;

public static class VectorHelper
{
    /// <summary>
    /// A random direction of length 1, never zero.
    /// </summary>
    public static Vector2 GetNonZeroVector2()
    {
        Vector2 vector;
        do
        {
            vector = Random.insideUnitCircle;
        } while (vector.sqrMagnitude < 1e-6f);
        return vector.normalized;
    }

    public static bool HasNaN(Vector2 vector)
    {
        return float.IsNaN(vector.x) || float.IsNaN(vector.y);
    }

    public static bool HasNaN(Vector3 vector)
    {
        return float.IsNaN(vector.x) || float.IsNaN(vector.y) || float.IsNaN(vector.z);
    }
}
