/*
 * Declares a soft mask contract: liveness and masking flags, material replacement and release, and
 * updates to child transforms.
 */
using UnityEngine;

namespace SoftMasking
{
    public interface ISoftMask
    {
        bool isAlive { get; }
        bool isMaskingEnabled { get; }
        Material GetReplacement(Material original);
        void ReleaseReplacement(Material replacement);
        void UpdateTransformChildren(Transform transform);
    }
}
