/*
 * A popup with an OK button that closes it the same way as the close action. The listener is added
 * on enable and removed on disable, so it is bound only while the popup is active.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfsComingSoonPopup : ClosePopup
    {
        [SerializeField]
        private Button m_okButton = null;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_okButton)
            {
                m_okButton.onClick.AddListener(OnCloseClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_okButton)
            {
                m_okButton.onClick.RemoveListener(OnCloseClicked);
            }
        }
    }
}
