/*
 * Confirm/cancel popup warning that leaving costs a life or a streak. UpdateData stores two flags
 * that OnIntroStart reads each time the popup opens, so it has to be called before the intro
 * plays.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LoseHeartWarningPopup : ConfirmCancelPopup
    {
        [SerializeField] private GameObject m_unlimitedHeartsObject;
        [SerializeField] private GameObject m_normalHeartsObject;
        [SerializeField] private Text m_topBodyText;

        private bool m_isUnlimitedHeartsActive;
        private bool m_isStreakActive;


        private const string LOSE_LIFE_TEXT_KEY = "You will lose a life if you exit";
        private const string LOSE_STREAK_TEXT_KEY = "StreakEventLoseText";

        public Button m_goBackButton;

        /// <summary>
        /// The go-back button closes the popup; its listener is added on enable and removed on
        /// disable so reopening never stacks handlers.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_goBackButton.onClick.AddListener(OnCloseClicked);
        }

        protected override void OnDisable()
        {
            m_goBackButton.onClick.RemoveListener(OnCloseClicked);
            base.OnDisable();
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // The streak case is checked first, so with both flags true the popup shows normal
            // hearts and the streak text; unlimited hearts clear the body text, and with neither
            // flag the lose-life text is used.
            if(m_isStreakActive)
            {
                m_normalHeartsObject.SetActive(true);
                m_unlimitedHeartsObject.SetActive(false);
                m_topBodyText.text = Localization.GetText(LOSE_STREAK_TEXT_KEY);
            }
            else if(m_isUnlimitedHeartsActive)
            {
                m_normalHeartsObject.SetActive(false);
                m_unlimitedHeartsObject.SetActive(true);
                m_topBodyText.text = string.Empty;
            }
            else
            {
                m_normalHeartsObject.SetActive(true);
                m_unlimitedHeartsObject.SetActive(false);
                m_topBodyText.text = Localization.GetText(LOSE_LIFE_TEXT_KEY);
            }
        }

        public void UpdateData(bool isUnlimitedHeartsActive, bool isStreakActive)
        {
            m_isUnlimitedHeartsActive = isUnlimitedHeartsActive;
            m_isStreakActive = isStreakActive;
        }
    }
}
