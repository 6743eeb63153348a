using System;
using UnityEngine;

namespace QuameVio.Popups
{
    /// <summary>
    ///   Interface for popups which slide up from off screen and animate in flashy characters/effects.
    /// </summary>
    public interface IPopup
    {
        /// <summary>
        /// Four events mark the start and end of the intro and the outro.
        /// </summary>
        event Action<IPopup> IntroStartEvent;
        event Action<IPopup> IntroEndEvent;
        event Action<IPopup> OutroStartEvent;
        event Action<IPopup> OutroEndEvent;
        bool isOn { get; set; }
        bool interactable { get; set; }
        bool isTransitioningIn { get; }
        bool isTransitioningOut { get; }
        /// <summary>
        /// Separate from isOn, which can be tracked apart from whether the GameObject is active.
        /// </summary>
        bool gameObjectActive { get; set; }
        GameObject gameObject { get; }

        void ResetPopup();
    }
}
