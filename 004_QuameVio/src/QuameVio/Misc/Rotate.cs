/*
 * Component that spins its transform every frame about one chosen axis at a set speed in degrees
 * per second. Update turns the speed into this frame's angle, builds a quaternion about the
 * matching world unit vector, and composes it with the current local rotation.
 */
using UnityEngine;

namespace QuameVio.Misc
{
    /// <summary>
    /// Very Simple Rotator
    /// </summary>
    public class Rotate : MonoBehaviour
    {
        [SerializeField]
        private RotationAxis m_rotationAxis;

        [SerializeField]
        private float m_degreesPerSecond = 360f;

        // ReSharper disable UnusedMember.Local
        // ReSharper disable UnusedAutoPropertyAccessor.Local
        public RotationAxis RotationAxis { get { return m_rotationAxis; } set { m_rotationAxis = value; }}

        public float DegreesPerSecond { get { return m_degreesPerSecond; } set { m_degreesPerSecond = value; }}
        // ReSharper restore UnusedAutoPropertyAccessor.Local
        // ReSharper restore UnusedMember.Local

        void Update()
        {
            // Scaling by frame time makes the speed independent of frame rate: 360 degrees per
            // second at a 0.016 s frame gives about 5.8 degrees.
            var rotationAmount = m_degreesPerSecond*Time.deltaTime;

            Quaternion rotation;
            switch (RotationAxis)
            {
                case RotationAxis.X:
                    rotation = Quaternion.AngleAxis(rotationAmount, Vector3.right);
                    break;

                case RotationAxis.Y:
                    rotation = Quaternion.AngleAxis(rotationAmount, Vector3.up);
                    break;

                case RotationAxis.Z:
                    rotation = Quaternion.AngleAxis(rotationAmount, Vector3.forward);
                    break;

                default:
                    // An unrecognized axis logs an error on every frame, and the identity rotation
                    // leaves the transform unchanged.
                    LogIt.Error(this, "Unrecognized RotationAxis " + RotationAxis);
                    rotation = Quaternion.identity;
                    break;
            }

            // With the step on the left, it turns about the axis in parent space, not about the
            // object's own tilted axis.
            transform.localRotation = rotation*transform.localRotation;
        }
    }
}
