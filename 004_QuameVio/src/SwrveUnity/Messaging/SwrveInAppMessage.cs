using SwrveUnity;
using System;
using UnityEngine;
using SwrveUnity.Messaging;
using SwrveUnity.Helpers;

namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Action performed when a button of an in-app message is pressed.
    /// </summary>
    public enum SwrveActionType
    {
        /// <summary>
        /// Button will send a GET request to the App store.
        /// </summary>
        Install,
        /// <summary>
        /// Button will dismiss the in-app message.
        /// </summary>
        Dismiss,
        /// <summary>
        /// Button will send a GET request to a custom URL.
        /// </summary>
        Custom
    }

    /// <summary>
    /// Orientation of the message. Either Portrait (vertical),
    /// Landscape (horizontal) or Both.
    /// </summary>
    public enum SwrveOrientation
    {
        /// <summary>
        /// In-app message will only appear when a device is in portrait mode.
        /// </summary>
        Portrait,
        /// <summary>
        /// In-app message will only appear when a device is in landscape mode.
        /// </summary>
        Landscape,
        /// <summary>
        /// In-app message will appear when device is in any orientation.
        /// </summary>
        Both
    }

    /// <summary>
    /// Animation hooks for in-app messages: the message format as a whole, and each button in its
    /// idle and pressed states.
    /// </summary>
    public interface ISwrveMessageAnimator
    {
        /// <summary>
        /// Called with the format to prepare, before any animation runs on it.
        /// </summary>
        void InitMessage (SwrveMessageFormat format);
        void AnimateMessage (SwrveMessageFormat format);
        void AnimateButton (SwrveButton button);
        void AnimateButtonPressed (SwrveButton button);
        /// <summary>
        /// The animator decides when a format counts as dismissed.
        /// </summary>
        bool IsMessageDismissed (SwrveMessageFormat format);
    }
}
