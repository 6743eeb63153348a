/*
 * Abstract HUD component exposing a bubble colour mask and the meter orb's transform.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public abstract class SuperMeterHud : MonoBehaviour
    {
        public abstract BubbleColorMask color { get; set; }

        public abstract Transform MeterOrbLocationTransform { get; }
    }
}
