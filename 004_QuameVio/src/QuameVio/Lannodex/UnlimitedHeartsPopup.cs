using QuameVio.ExampleProject;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Main Popup UI class for The unlimited hearts popup.
    /// </summary>
    public class UnlimitedHeartsPopup : QuameVio.BubbleShooter.ConfirmPopup
    {
        /// <summary>
        /// Main Text used to update remaining time.
        /// </summary>
        [SerializeField]
        Text m_timerText;

        /// <summary>
        /// heartService
        /// </summary>
        HeartService m_heartService = null;

        /// <summary>
        /// Init pattern.
        /// </summary>
        public void Init(HeartService heartService)
        {
            m_heartService = heartService;
        }

        /// <summary>
        /// Runs only while the popup is on, refreshing the countdown every frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (!isOn)
            {
                return;
            }

            UpdateCountdownText();

            // Close the popup if the power expires. 
            if (!m_heartService.isUnlimitedHeartsActive && !isTransitioningIn && !isTransitioningOut)
            {
                OnConfirmClicked();
            }
        }

        /// <summary>
        /// UpdateCountdownText
        /// </summary>
        void UpdateCountdownText()
        {
            if (m_heartService.isUnlimitedHeartsActive)
            {
                // With no time value the text keeps whatever it showed last.
                if (m_heartService.unlimitedHeartsTimeLeft != null)
                {
                    System.TimeSpan ts = m_heartService.unlimitedHeartsTimeLeft.Value;
                    // Hours appear only when at least one is left; TimeSpan.Hours excludes whole
                    // days, so 1 day 2 h shows as 02:xx:xx.
                    if (ts.Hours > 0)
                    {
                        m_timerText.text = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                    }
                    else
                    {
                        m_timerText.text = string.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
                    }
                }
            }
            else
            {
                m_timerText.text = string.Format("{0:00}:{1:00}", 0, 0);
            }
        }
    }
}
