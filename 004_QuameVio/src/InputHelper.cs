/*
 * Static shortcuts that report whether either Control key, or either Shift key, is held in the
 * current frame.
 */
using UnityEngine;

public class InputHelper
{
    public static bool Ctrl
    {
        get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
    }

    public static bool Shift
    {
        get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
    }
}
