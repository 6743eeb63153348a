/*
 * Declares the animation calls that game code makes on an NPC, such as idle, hit, miss, super, win
 * and lose. Concrete subclasses decide how each one is played.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public abstract class BaseNpcAnimationController : MonoBehaviour
    {
        public abstract void SetSkin(string skinName);
        public abstract void Idle();
        public abstract void Hit();
        public abstract void Miss();
        public abstract void Super();
        public abstract void Win();
        /// <summary>
        /// The optional callback lets a caller wait for the lose animation to finish.
        /// </summary>
        public abstract void Lose(Action finishedCallback = null);
        public abstract void LoopSuperSmurfAnim(string animClipName);
        public abstract void PlaySuperSmurfAnim(string animClipName, Action finishedCallback);
    }
}
