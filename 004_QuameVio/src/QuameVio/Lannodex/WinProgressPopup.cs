using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Popup that only exposes an event for moving to the next step, raised by its next button.
    /// </summary>
    public class WinProgressPopup : AnimatorPopup
    {
        [SerializeField] private Button m_nextButton;

        public event Action NextEvent;

        protected virtual void OnEnable()
        {
            if (m_nextButton) m_nextButton.onClick.AddListener(OnNextClicked);
        }

        protected virtual void OnDisable()
        {
            if (m_nextButton) m_nextButton.onClick.RemoveListener(OnNextClicked);
        }

        private void OnNextClicked()
        {
            if (NextEvent != null) NextEvent();
        }
    }
}
