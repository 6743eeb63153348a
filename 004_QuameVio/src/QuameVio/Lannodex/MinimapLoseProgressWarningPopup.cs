/*
 * Warning popup whose message states how many levels remain; SetNumberOfLevelsToGo must be called
 * before the intro plays.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class MinimapLoseProgressWarningPopup : ConfirmCancelPopup
    {
        [SerializeField] private UITextLocalizer m_messageTextLocalizer;

        private int m_levelsToGo;

        public void SetNumberOfLevelsToGo(int levelsToGo)
        {
            m_levelsToGo = levelsToGo;
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            m_messageTextLocalizer.RefreshText();
            // Every [x] in the text just refreshed by the localizer becomes the count, so 3 turns
            // "[x] levels" into "3 levels".
            m_messageTextLocalizer.text.text = m_messageTextLocalizer.text.text.Replace("[x]", m_levelsToGo.ToString());
        }
    }
}
