/*
 * Shows a no-internet popup when the Facebook service reports a failed login, score share or heart
 * send with the message NO_INTERNET, or when any code raises the static generic event.
 * Subscriptions are added in OnEnable and removed in OnDisable, so a handler reacts only while it
 * is enabled. The popup is fetched by name from the popup service. Its close event routes back to
 * this handler, which closes the popup and runs the callback stored for that showing.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Handles errors triggered by the network services
    /// </summary>
    public class NetworkServiceErrorHandler : MonoBehaviour
    {
        #region Inspector Fields
        [SerializeField]
        private string m_noInternetPopup = "FbNoInternetPopup";
        #endregion

        #region Fields
        /// <summary>
        /// Holds the callback for the current showing only. Each showing overwrites it, and it is
        /// cleared after it runs.
        /// </summary>
        private event Action m_onPopupClosedCallback;
        #endregion

        #region Properties
        private IPopupService m_popupService
        {
            get { return NewPopupService.Instance; }
        }
        #endregion


        #region Static Methods
        /// <summary>
        /// Raises the static event, so each enabled handler shows the popup. When no handler is
        /// enabled, the empty default delegate keeps the call from throwing.
        /// </summary>
        public static void CallGenericNoInternetEvent(Action onPopupClosedCallback = null)
        {
            GenericNoInternetEvent(onPopupClosedCallback);
        }
        #endregion

        #region Events
        private static event Action<Action> GenericNoInternetEvent = delegate { };
        #endregion

        #region Monobehaviours
        void OnEnable()
        {
            GenericNoInternetEvent += HandleGenericNoInternet;
            BindTo(FbService.instance);
        }

        private void OnDisable()
        {
            GenericNoInternetEvent -= HandleGenericNoInternet;
            UnbindFrom(FbService.instance);
        }
        #endregion

        #region Methods
        void BindTo(FbService service)
        {
            if (service != null)
            {
                service.LoginFailedEvent += HandleLoginFail;

                service.ShareScoreFailedEvent += HandleShareScoreFail;

                service.SendHeartsFailedEvent += HandleSendHeartsFail;
            }
        }

        void UnbindFrom(FbService service)
        {
            if (service != null)
            {
                service.LoginFailedEvent -= HandleLoginFail;

                service.ShareScoreFailedEvent -= HandleShareScoreFail;

                service.SendHeartsFailedEvent -= HandleSendHeartsFail;
            }
        }

        void HandleGenericNoInternet(Action onPopupClosedCallback)
        {
            ShowNoInternetPopup(onPopupClosedCallback);
        }

        void HandleLoginFail(string msg)
        {
            // Only this exact message opens the popup; any other failure text is ignored. The same
            // check is used for all three failure kinds.
            if (msg == "NO_INTERNET")
            {
                ShowNoInternetPopup();
            }
        }

        void HandleSendHeartsFail(string msg)
        {
            if (msg == "NO_INTERNET")
            {
                ShowNoInternetPopup();
            }
        }

        void HandleShareScoreFail(string msg)
        {
            if (msg == "NO_INTERNET")
            {
                ShowNoInternetPopup();
            }
        }

        void ShowNoInternetPopup(Action onPopupClosedCallback=null)
        {
            ClosePopup noInternetPopup = m_popupService.GetPopup<ClosePopup>(m_noInternetPopup);
            if (noInternetPopup != null)
            {
                // The popup instance is reused across showings, so removing the handler before
                // adding it keeps close handlers from stacking.
                noInternetPopup.CloseEvent -= CloseNoInternetPopup;
                noInternetPopup.CloseEvent += CloseNoInternetPopup;
                // Replaces any pending callback. On the Facebook failure paths it is set to null.
                m_onPopupClosedCallback = onPopupClosedCallback;
                m_popupService.OpenAndGoToFrontOfQueue(noInternetPopup);
            }
        }

        void CloseNoInternetPopup()
        {
            ClosePopup noInternetPopup = m_popupService.GetPopup<ClosePopup>(m_noInternetPopup);
            if (noInternetPopup != null)
            {
                // Pairs with the subscription in ShowNoInternetPopup, so the handler is attached
                // only while the popup is open.
                noInternetPopup.CloseEvent -= CloseNoInternetPopup;
                m_popupService.ClosePopup(noInternetPopup);

                if (m_onPopupClosedCallback != null)
                {
                    m_onPopupClosedCallback();
                    // Cleared so a later close without a new callback does not run it again.
                    m_onPopupClosedCallback = null;
                }
            }
        }
        #endregion
    }
}
