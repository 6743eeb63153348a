/*
 * Lets any number of extra buttons close the popup through the shared OnCloseClicked handler.
 * Listeners are added on enable and removed on disable, so enabling the popup again does not stack
 * duplicate handlers.
 */
using UnityEngine;
using UnityEngine.UI;
namespace QuameVio.Lannodex
{

    public class ExtraClosePopup : QuameVio.BubbleShooter.ClosePopup
    {
        [SerializeField]
        Button[] m_closeButtons;
        protected override void OnEnable()
        {
            // An empty array simply adds no listeners, but a null element throws.
            for (int i = 0; i < m_closeButtons.Length; i++)
            {
                m_closeButtons[i].onClick.AddListener(OnCloseClicked);
            }
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            for (int i = 0; i < m_closeButtons.Length; i++)
            {
                m_closeButtons[i].onClick.RemoveListener(OnCloseClicked);
            }
        }
    }
}
