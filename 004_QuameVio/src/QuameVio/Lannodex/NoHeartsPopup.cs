/*
 * A confirm/cancel popup shown when the player has no hearts. When its intro starts, it chooses
 * between a Facebook-offer layout and a regular layout, shows the heart-request button only to
 * logged-in Facebook users, and fills in the coin balance. Each frame it updates the heart timer
 * text through a delegate that the caller assigns. The Facebook button listener is added on enable
 * and removed on disable, so it stays registered only while the popup is active. Its clicks are
 * passed on through FacebookButtonClickedEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
    public class NoHeartsPopup : ConfirmCancelPopup 
    {
        [SerializeField] private Text m_playerCoinText;
        [SerializeField] private Text m_heartTimerText;
        [SerializeField] private Button m_heartRequestButton;
        [SerializeField] private Button m_facebookButton;
        [SerializeField] private GameObject m_neverFacebookObject;
        [SerializeField] private GameObject m_regularObject;

        public Transform attachPoint;

        public delegate string PrettyHeartTimerStringDelegate();
        public event Action FacebookButtonClickedEvent;

        public PrettyHeartTimerStringDelegate prettyHeartTimerDelegate;

        public bool EarnedFacebookIncent { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_facebookButton != null)
            {
                m_facebookButton.onClick.AddListener(HandleFacebookButtonClick);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_facebookButton != null)
            {
                m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClick);
            }
        }

        protected override void OnIntroStart()
        {
            // The Facebook-offer layout appears only when the incentive has not been earned and
            // CoppaCompliance.IsMinor is false. Otherwise the regular layout is shown.
            if (EarnedFacebookIncent || CoppaCompliance.IsMinor)
            {
                m_neverFacebookObject.SetActive(false);
                m_regularObject.SetActive(true);
            }
            else
            {
                m_neverFacebookObject.SetActive(true);
                m_regularObject.SetActive(false);
            }

            if (FbService.instance.IsLoggedIn)
            {
                m_heartRequestButton.gameObject.SetActive(true);
            }
            else
            {
                m_heartRequestButton.gameObject.SetActive(false);
            }

            m_playerCoinText.text = Localization.ConvertInt(SmurfsSaveService.Instance.playerData.GetCoins());

            // The base intro runs after the layout and texts are set.
            base.OnIntroStart();
        }

        protected override void Update()
        {
            base.Update();

            // The delegate is optional. If it is unassigned, the timer text keeps whatever it last
            // showed.
            if (prettyHeartTimerDelegate != null)
            {
                m_heartTimerText.text = prettyHeartTimerDelegate();
            }
        }

        public void HandleRegularBuyButtonClick()
        {
            // The regular buy button takes the same path as the popup's confirm action.
            OnConfirmClicked();
        }

        public void HandleHeartRequestClickEvent()
        {
            FbService.instance.AskFriendsForHearts();
        }

        private void HandleFacebookButtonClick()
        {
            // The event is null when there are no subscribers, so it is invoked only after this
            // check.
            if (FacebookButtonClickedEvent != null)
            {
                FacebookButtonClickedEvent();
            }
        }
    }
}
