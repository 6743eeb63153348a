using UnityEngine;

/// <summary>
/// This script destroys the object it is added to when awake.
/// </summary>
public class DestroyIfNotLocalLevels : MonoBehaviour
{
    /// <summary>
    /// Destroys this object on load, whatever scene or build it is in.
    /// </summary>
    private void Awake()
    {
        Destroy(gameObject);
    }
}
