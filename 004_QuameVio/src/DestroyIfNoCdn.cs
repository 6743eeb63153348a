/*
 * Destroys its own GameObject on every Awake, with no condition checked.
 */
using UnityEngine;

public class DestroyIfNoCdn : MonoBehaviour
{
    void Awake()
    {
        Destroy(this.gameObject);
    }
}
