/*
 * Makes the okay button close the popup. The listener is added at intro start and removed at outro
 * start, so each showing has exactly one handler.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class FtueStoreSmurfPopUp : ClosePopup
    {
        [SerializeField]
        Button m_okayButton;

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // Unity's bool conversion is false for an unassigned or destroyed button, so no
            // listener is added then.
            if (m_okayButton)
            {
                m_okayButton.onClick.AddListener(OnCloseClicked);
            }
        }

        protected override void OnOutroStart()
        {
            base.OnOutroStart();
            if (m_okayButton)
            {
                m_okayButton.onClick.RemoveListener(OnCloseClicked);
            }
        }


    }
}
