/*
 * Turns multitouch off on Awake and back on when destroyed.
 */
using UnityEngine;

public class DisableMultitouch : MonoBehaviour
{
    private void Awake()
    {
        Input.multiTouchEnabled = false;
    }
    private void OnDestroy()
    {
        Input.multiTouchEnabled = true;
    }
}
