/*
 * Integer shown in the UI, with an optional transition effect and duration and a setter for the
 * starting value.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public interface IUITextInteger
    {
        int amount { get; set; }
        bool hasTransitionEffect { get; set; }
        float transitionDuration { get; set; }
        void SetInitialValue(int value);
    }
}
