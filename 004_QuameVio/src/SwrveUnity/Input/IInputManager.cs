using System;

#if UNITY_ANDROID
using Strings = System.String;
#endif

namespace SwrveUnity.Input
{
    public interface IInputManager
    {
        /// <summary>
        /// Returns whether the given mouse button was pressed during the frame.
        /// </summary>
        /// <param name="buttonId">Button</param>
        /// <returns>True if the button was pressed</returns>
        bool GetMouseButtonUp(int buttonId);

        /// <summary>
        /// Returns whether the given mouse button is held down.
        /// </summary>
        /// <param name="buttonId">Button</param>
        /// <returns>True if the button was held down</returns>
        bool GetMouseButtonDown(int buttonId);

        /// <summary>
        /// Returns the current mouse position in pixel coordinates.
        /// </summary>
        UnityEngine.Vector3 GetMousePosition();
    }
}
