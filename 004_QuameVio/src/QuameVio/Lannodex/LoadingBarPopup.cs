/*
 * Shows download progress for the essential CDN files until they finish. While the popup is fully
 * open, each LateUpdate checks internet reachability, copies the download ratio into the fill
 * meter and cycles an animated loading message. Once all files are reported downloaded it clears
 * the message, shows the OK button and stops updating. A lost connection raises InternetFailure
 * and also stops updates. The OK button closes the popup through the base close path.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LoadingBarPopup : ClosePopup
    {
        public event Action InternetFailure;

        /// <summary>
        /// When true, the OK button is visible from the intro on; otherwise it appears only after
        /// the download finishes.
        /// </summary>
        public bool isDismissableBeforeFinishing = false;

        #region INSPECTOR

        [SerializeField] private Button m_okButton;
        [SerializeField] private ImageFillMeter m_loadingBarMeter;
        [SerializeField] private Text m_messageText;
        [SerializeField] private float m_messageWaitTime;

        #endregion

        #region MONOBEHAVIOUR

        protected override void OnEnable()
        {
            
            base.OnEnable();

            // Resetting here lets a popup reopened after a failure start checking again; the timer
            // restarts so the first dot change waits a full interval.
            m_hasInternetFailure = false;
            m_messageTimer = m_messageWaitTime;
            ShowText();

            if (m_okButton)
            {
                m_okButton.onClick.AddListener(HandleOkButtonClick);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_okButton)
            {
                m_okButton.onClick.RemoveListener(HandleOkButtonClick);
            }
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            if (m_okButton)
            {
                m_okButton.gameObject.SetActive(isDismissableBeforeFinishing);
            }

            Sony.Analytics.Basic_Event("forcedDownloadPopupAppeared");
            // m_areFilesDownloaded starts true, so LateUpdate does no work until an intro has
            // started.
            m_areFilesDownloaded = false;
        }

        void LateUpdate()
        {
            // The latches below end per-frame work for the rest of this showing: the download flag
            // until the next intro, the failure flag until the next enable.
            if (isTransitioningIn || isTransitioningOut || !isOn)
            {
                return;
            }

            // Nothing more to do once the files are downloaded
            if (m_areFilesDownloaded)
            {
                return;
            }

            if (m_hasInternetFailure)
            {
                return;
            }

            // A failure detected here sets the latch but does not return, so the meter and
            // completion check still run this frame.
            CheckInternetConnection();

            m_loadingBarMeter.fillAmount = EssentialCDNFilesManager.DownloadRatio;

            if (EssentialCDNFilesManager.AreAllFilesDownloaded)
            {
                Sony.Analytics.Basic_Event("forcedDownloadPopupOkayButtonAppeared");
                m_messageText.text = string.Empty;
                if (m_okButton)
                {
                    m_okButton.gameObject.SetActive(true);
                }
                m_areFilesDownloaded = true;
                return;
            }
            // As long as we're not finished, update the message we display
            m_messageTimer -= Time.deltaTime;
            // m_messageWaitTime is measured in seconds because Time.deltaTime is subtracted; with
            // 0.5 the dots advance twice a second.
            if (m_messageTimer <= 0)
            {
                m_messageTimer = m_messageWaitTime;
                ShowText();
            }
        }

        #endregion

        #region Private methods

        private void CheckInternetConnection()
        {
            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                Sony.Analytics.Basic_Event("forcedDownloadPopupInternetFailure");
                if (InternetFailure != null)
                {
                    InternetFailure();
                }
                m_hasInternetFailure = true;
                return;
            }
        }

        private void ShowText()
        {
            var data = new System.Text.StringBuilder();
            data.Append(Localization.GetText("Loading_text"));

            // dotCounter cycles 1, 2, 3: after the three-dot text it becomes 4 and is reset to 1
            // here, so the localized loading text shows one, two, then three dots, then one again.
            if (dotCounter > 3)
            {
                dotCounter = 1;
            }

            for (int i = 0; i < dotCounter ; i++)
            {
                data.Append(".");
            }

            dotCounter++;

            m_messageText.text = data.ToString();
        }

        private void HandleOkButtonClick()
        {
            OnCloseClicked();
        }
        #endregion

        private List<string> m_usableMessageKeys;
        private float m_messageTimer;

        private bool m_areFilesDownloaded = true;
        private int dotCounter = 1;

        private bool m_hasInternetFailure;

    }
}
