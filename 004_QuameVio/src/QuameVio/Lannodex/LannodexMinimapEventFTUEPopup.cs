/*
 * First-time popup for the minimap event. When its intro starts, it fills the header and blurb
 * with localized text taken from the active or upcoming event. Its play button raises PlayEvent
 * for a listener such as the HUD.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.MinimapEvent;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LannodexMinimapEventFTUEPopup : ClosePopup 
    {
        [SerializeField]
        private Button m_playButton;
        [SerializeField]
        private Text m_headerText;
        [SerializeField]
        private Text m_eventBlurbText;

		/// <summary>
		/// Wraps m_playEvent. Adding a second listener logs an error, but the listener is still
		/// subscribed.
		/// </summary>
		public event System.Action PlayEvent
		{
			add
			{
				if ((this.m_playEvent != null))
				{
					UnityEngine.Debug.LogError(("Why are we attaching multiple listeners to " + (this.name + "\'s CloseEvent?")));
				}

				m_playEvent += value;
			}
			remove
			{
				m_playEvent -= value;
			}
		}

        /// <summary>
        /// The listener is added on enable and removed on disable, so a re-enabled popup never
        /// holds it twice.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_playButton)
            {
                m_playButton.onClick.AddListener( OnPlayClicked );
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_playButton)
            {
                m_playButton.onClick.RemoveListener( OnPlayClicked );
            }
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            MinimapEventData minimapEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
            // With no event, both texts keep whatever they held before.
            if (minimapEvent == null)
            {
                LogIt.Error(this, "How is the minimap event data null. This should never happen. This popup should not be displayed if there is no data");
                return;
            }
            if (m_headerText)
            {
                m_headerText.text =  Localization.GetText(minimapEvent.header_id);
            }
            if (m_eventBlurbText)
            {
                m_eventBlurbText.text = Localization.GetText(minimapEvent.eventFtueBlurb_id);
            }
        }

		/// <summary>
		/// Does nothing when no one is listening to PlayEvent.
		/// </summary>
		private void OnPlayClicked() {
			if(m_playEvent != null) {
				m_playEvent();
			}
        }

		private event System.Action m_playEvent;
	}
}
