/*
 * Lets any code slide every enabled HUD panel that carries this component in or out at once,
 * through static calls, with each panel driving its own Animator bool.
 */
using UnityEngine;
using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Trigger a slide animation to be called from Unity Events
    /// </summary>
    public class GameplayHudSlide : MonoBehaviour
    {
        [SerializeField]
        private Animator m_slideAnimation = null;
        [SerializeField]
        private string m_animBoolName = "SlideOut";
        [SerializeField]
        private bool m_animValueToSlideOut = true;


        /// <summary>
        /// Starting with an empty delegate keeps the events non-null, so SlideIn and SlideOut still
        /// work when no panel is enabled.
        /// </summary>
        private static event Action SlideInEvent = delegate { };
        private static event Action SlideOutEvent = delegate { };

        public static void SlideOut()
        {
            SlideOutEvent();
        }

        public static void SlideIn()
        {
            SlideInEvent();
        }

        void OnEnable()
        {
            SlideInEvent += HandleSlideIn;
            SlideOutEvent += HandleSlideOut;
        }

        /// <summary>
        /// Unsubscribing here keeps the static events from holding disabled or destroyed panels.
        /// </summary>
        void OnDisable()
        {
            SlideInEvent -= HandleSlideIn;
            SlideOutEvent -= HandleSlideOut;
        }

        private void HandleSlideIn()
        {
            if (m_slideAnimation == null)
            {
                LogIt.Error("GameplayHudSlide", "m_slideAnimation cannot be null");
                return;
            }
            // Slide in writes the opposite of m_animValueToSlideOut. With the default true,
            // SlideOut sets the SlideOut bool to true and SlideIn sets it to false.
            m_slideAnimation.SetBool(m_animBoolName, !m_animValueToSlideOut);
        }

        private void HandleSlideOut()
        {
            if (m_slideAnimation == null)
            {
                LogIt.Error("GameplayHudSlide", "m_slideAnimation cannot be null");
                return;
            }
            m_slideAnimation.SetBool(m_animBoolName, m_animValueToSlideOut);
        }

    }
}
