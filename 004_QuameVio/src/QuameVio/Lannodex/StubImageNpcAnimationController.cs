/*
 * Placeholder animation controller for characters shown as a plain image. Every animation request
 * only logs a warning naming the object, and SetSkin logs an error. The two methods that take a
 * completion callback invoke it immediately when it is non-null, so code that waits for an
 * animation to finish still continues.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class StubImageNpcAnimationController : BaseNpcAnimationController
    {
        [SerializeField]
        private Image m_stubImage;

        public override void Hit()
        {
            Debug.LogWarning("Need actual animations for " + name);
        }

        public override void Idle()
        {
            Debug.LogWarning("Need actual animations for " + name);
        }

        public override void LoopSuperSmurfAnim(string animClipName)
        {
            Debug.LogWarning("Need actual animations for " + name);
        }

        public override void Miss()
        {
            Debug.LogWarning("Need actual animations for " + name);
        }

        public override void PlaySuperSmurfAnim(string animClipName, Action finishedCallback)
        {
            Debug.LogWarning("Need actual animations for " + name);
            // Invoked synchronously before this method returns, not after any delay.
            if (finishedCallback != null)
            {
                finishedCallback();
            }
        }

        public override void Super()
        {
            Debug.LogWarning("Need actual animations for " + name);
        }

        public override void Win()
        {
            Debug.LogWarning("Need actual animations for " + name);
        }

        /// <summary>
        /// Calls the callback at once, like PlaySuperSmurfAnim.
        /// </summary>
        public override void Lose(Action finishedCallback = null)
        {
            Debug.LogWarning("Need actual animations for " + name);
            if (finishedCallback != null)
            {
                finishedCallback();
            }
        }

        public override void SetSkin(string skinName)
        {
            // Logged as an error rather than a warning, unlike the other overrides.
            Debug.LogError("StubImageNpcANimationController.SetSkin does nothing.");
        }
    }
}
