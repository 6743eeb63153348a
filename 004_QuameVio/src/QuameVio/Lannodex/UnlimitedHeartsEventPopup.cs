/*
 * A confirm popup that shows the unlimited-hearts countdown and closes itself once the heart
 * service reports that unlimited hearts are no longer active. Init must run before the popup is
 * shown, because OnIntroStart reads the stored localization id and Update reads the heart service
 * every frame. While the popup is on, each frame refreshes the timer text and then checks whether
 * it should close.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.ExampleProject;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// ConfirmPopup that automatically disables itself when the unlimited hearts ends
    /// </summary>
    public class UnlimitedHeartsEventPopup : ConfirmPopup
    {
        [SerializeField] Text m_timerText;
        [SerializeField] UITextLocalizer m_descTextLocalizer;

        HeartService m_heartService;
        int m_eventDuration;

        string m_messageLocalizationId;

        public void Init(HeartService heartService, string messageLocalizationId)
        {
            m_heartService = heartService;
            m_messageLocalizationId = messageLocalizationId;
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // The id is applied at intro start, so each showing uses the message passed to the
            // latest Init.
            m_descTextLocalizer.id = m_messageLocalizationId;
            m_descTextLocalizer.RefreshText();
        }

        #region Monobehaviour methods

        protected override void Update()
        {
            base.Update();
            // Returning while off keeps the countdown and the auto-close from running on a hidden
            // popup.
            if (!isOn)
            {
                return;
            }

            UpdateCountdownText();

            // close when time ended
            if (!m_heartService.isUnlimitedHeartsActive && !isTransitioningIn && !isTransitioningOut)
            {
                // Confirm is only invoked when no transition is running, so if the event ends
                // during the intro, the popup closes once the intro has finished.
                OnConfirmClicked();
            }
        }

        #endregion

        void UpdateCountdownText()
        {
            if (m_heartService.isUnlimitedHeartsActive)
            {
                // While unlimited hearts are active but there is no time-left value, the text
                // keeps its last value.
                if (m_heartService.unlimitedHeartsTimeLeft != null)
                    m_timerText.text = m_heartService.unlimitedHeartsTimeLeft.Value.ToColonSeparatedString();
            }
            else
            {
                // Produces "00:00".
                m_timerText.text = string.Format("{0:00}:{1:00}", 0, 0);
            }
        }
    }
}
