/*
 * Adds two optional buttons to SettingsPopup whose clicks are re-raised as FacebookClickEvent and
 * SupportClickEvent for outside listeners. Listeners are added in OnEnable and removed in
 * OnDisable, and each step is skipped when its button is not assigned.
 */
using System;
using QuameVio.ExampleProject;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfSettingsPopup : SettingsPopup
    {
        [SerializeField]
        private Button m_facebookButton;
        public event Action FacebookClickEvent;

        [SerializeField]
        private Button m_supportButton;
        public event Action SupportClickEvent;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The null checks let a prefab leave out either button.
            if (m_supportButton)
            {
                m_supportButton.onClick.AddListener(OnSupportButtonClicked);
            }
            if (m_facebookButton)
            {
                m_facebookButton.onClick.AddListener(OnFacebookButtonClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_supportButton)
            {
                m_supportButton.onClick.RemoveListener(OnSupportButtonClicked);
            }
            if (m_facebookButton)
            {
                m_facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
            }
        }

        private void OnSupportButtonClicked()
        {
            // Raised only when a handler is subscribed; otherwise a click does nothing.
            if (SupportClickEvent != null)
            {
                SupportClickEvent();
            }
        }

        private void OnFacebookButtonClicked()
        {
            if (FacebookClickEvent != null)
            {
                FacebookClickEvent();
            }
        }

    }
}
