/*
 * Wraps an Animator so that LillyPadBubble.OnTurnEnd can fire its Swap trigger when the two
 * bubbles trade cells.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class LillypadBubbleArtPoolable : BubbleArtPoolable
    {
        [SerializeField]
        private Animator m_animator;

        public void PlaySwap()
        {
            m_animator.SetTrigger("Swap");
        }
    }
}
