/*
 * Runs a challenge leaderboard popup. InitPopup must be called with the challenge data, player id
 * and victory-flow flag before the intro plays, because OnIntroEnd passes the stored player id to
 * the leaderboard and subscribes to its score-retrieval result. Play stays non-interactable until
 * that result reports success. A failure closes the popup, either at once or, in the victory flow,
 * after the no-internet popup closes. Each frame Update refreshes the countdown until the
 * remaining time runs out or is missing, then HandleChallengeExpired disables Play and may swap
 * Home and Play for Collect. Button clicks are only forwarded as events for the owner to act on.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
    public class HeftysChallengeLeaderboardPopup : ClosePopup
    {
        /// <summary>
        /// The popup does nothing itself on Play, Home or Collect clicks; subscribers to these
        /// three events decide what happens.
        /// </summary>
        public event Action PlayButtonClickedEvent;
        public event Action HomeButtonClickedEvent;
        public event Action CollectButtonClickedEvent;

        [SerializeField]
        Button m_homeButton;
        [SerializeField]
        Button m_playButton;
        [SerializeField]
        Button m_collectButton;
        [SerializeField]
        Button m_facebookButton;
        [SerializeField]
        Text m_challengeTimer;
        [SerializeField]
        HeftysChallengeLeaderboard m_heftysLeaderboard;
        [SerializeField]
        Text m_challengeObjectiveText;
        [SerializeField]
        GameObject m_nonFBStuff;
        [SerializeField]
        GameObject m_alertBadgeObject;

        /// <summary>
        /// Read at the start of each intro: any positive value shows the alert badge, zero or below
        /// hides it.
        /// </summary>
        public int DailyGiveActive { get; set; }

        /// <summary>
        /// Only checked for null in this class; the remaining time and objective blurb are read
        /// from static members of ActiveChallengeData, not from this instance.
        /// </summary>
        ActiveChallengeData m_activeChallengeData;
        /// <summary>
        /// Once set, Update stops refreshing the timer and forces Play off every frame; only
        /// InitPopup clears it.
        /// </summary>
        bool m_challengeExpired = false;
        /// <summary>
        /// Chooses the button layout and decides when a failed score fetch closes the popup.
        /// </summary>
        bool m_isVictoryFlow = false;
        string currentPlayerId;
        FacebookLoginFlowController m_facebookLoginFlowController;
        
        public HeftysChallengeLeaderboardPopup()
        {
            this.DailyGiveActive = 0;
        }

        /// <summary>
        /// Resets the expiry state, stores the inputs for later intro and frame callbacks, and
        /// picks which of Home, Play and Collect are visible.
        /// </summary>
        public void InitPopup(ActiveChallengeData data, string currentUserId, bool isVictoryPopup)
        {
            m_playButton.gameObject.SetActive(true);
            // Play is enabled only when HandlePlayerScoresRetrievedFromServer reports success.
            m_playButton.interactable = false;
            m_challengeExpired = false;
            m_activeChallengeData = data;
            m_isVictoryFlow = isVictoryPopup;
            this.currentPlayerId = currentUserId;

            // Null data is treated as expired straight away, but the branches below still run and
            // can change the button visibility HandleChallengeExpired set.
            if (m_activeChallengeData == null)
            {
                HandleChallengeExpired();
            }

            if (ActiveChallengeData.challengeData != null)
            {
                m_challengeObjectiveText.text = Localization.GetText(ActiveChallengeData.challengeData.blurbId);
            }

            if (m_isVictoryFlow)
            {
                if (ActiveChallengeData.timeRemaining != null)
                {
                    // Zero or negative remaining time in the victory flow shows only Collect; for
                    // example, a TotalSeconds of 0 hides Home and Play.
                    if (ActiveChallengeData.timeRemaining.Value.TotalSeconds <= 0)
                    {
                        m_homeButton.gameObject.SetActive(false);
                        m_playButton.gameObject.SetActive(false);
                        m_collectButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_homeButton.gameObject.SetActive(true);
                        m_playButton.gameObject.SetActive(true);
                        m_collectButton.gameObject.SetActive(false);
                    }
                }
                else
                {
                    m_homeButton.gameObject.SetActive(true);
                    m_playButton.gameObject.SetActive(true);
                    m_collectButton.gameObject.SetActive(false);
                }
            }
            else
            {
                // Outside the victory flow only Play stays visible, since it was activated at the
                // top.
                m_collectButton.gameObject.SetActive(false);
                m_homeButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Listeners are added here and removed in OnDisable, so repeated enable and disable cycles
        /// do not stack duplicate handlers.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_playButton)
            {
                m_playButton.onClick.AddListener(HandlePlayButtonClick);
            }

            if (m_homeButton)
            {
                m_homeButton.onClick.AddListener(HandleHomeButtonClick);
            }

            if (m_collectButton)
            {
                m_collectButton.onClick.AddListener(HandleCollectButtonClick);
            }

            if (m_facebookButton != null)
            {
                m_facebookButton.onClick.AddListener(HandleFacebookButtonClick);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_playButton)
            {
                m_playButton.onClick.RemoveListener(HandlePlayButtonClick);
            }

            if (m_homeButton)
            {
                m_homeButton.onClick.RemoveListener(HandleHomeButtonClick);
            }

            if (m_collectButton)
            {
                m_collectButton.onClick.RemoveListener(HandleCollectButtonClick);
            }

            if (m_facebookButton != null)
            {
                m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClick);
            }
        }

        /// <summary>
        /// The leaderboard is hidden while the intro animates and is shown and initialised in
        /// OnIntroEnd.
        /// </summary>
        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            if (DailyGiveActive > 0)
            {
                m_alertBadgeObject.SetActive(true);
            }
            else
            {
                m_alertBadgeObject.SetActive(false);
            }
            if (m_heftysLeaderboard)
            {
                m_heftysLeaderboard.gameObject.SetActive(false);
            }
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();
            if (m_heftysLeaderboard)
            {
                m_heftysLeaderboard.gameObject.SetActive(true);
                m_heftysLeaderboard.InitializeLeaderboard(currentPlayerId);
                // Unsubscribing first means repeated intros leave exactly one handler attached.
                m_heftysLeaderboard.PlayerScoresRetrievedEvent -= HandlePlayerScoresRetrievedFromServer;
                m_heftysLeaderboard.PlayerScoresRetrievedEvent += HandlePlayerScoresRetrievedFromServer;
            }

            //Hide Facebook related Stuff if user is logged in facebook or is minor
            m_nonFBStuff.SetActive(!FbService.instance.IsLoggedIn && !CoppaCompliance.IsMinor);
        }

        /// <summary>
        /// The score handler is detached before the base outro runs, so results the leaderboard
        /// raises from here on no longer reach this popup.
        /// </summary>
        protected override void OnOutroStart()
        {
            if (m_heftysLeaderboard)
            {
                m_heftysLeaderboard.PlayerScoresRetrievedEvent -= HandlePlayerScoresRetrievedFromServer;
                m_heftysLeaderboard.gameObject.SetActive(false);
            }
            base.OnOutroStart();
        }

        protected override void Update()
        {
            base.Update();

            // After expiry Play is forced off every frame, which overrides a later successful
            // score fetch that enabled it.
            if (m_challengeExpired)
            {
                m_playButton.interactable = false;
                return;
            }

            if (m_activeChallengeData != null)
            {
                // Missing remaining time counts as expired, just like zero or less.
                if (ActiveChallengeData.timeRemaining != null)
                {
                    if (ActiveChallengeData.timeRemaining.Value.TotalSeconds > 0)
                    {
                        m_challengeTimer.text = m_activeChallengeData.TimeRemainingText();
                    }
                    else
                    {
                        HandleChallengeExpired();
                    }
                }
                else
                {
                    HandleChallengeExpired();
                }
            }
        }

        private void HandlePlayerScoresRetrievedFromServer(bool success)
        {
            if (!success)
            {
                // Outside the victory flow the popup closes before the no-internet popup appears;
                // in the victory flow it closes in that popup's close callback.
                if (!m_isVictoryFlow)
                {
                    OnCloseClicked();
                }
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(HandleNoInternetPopupClosedCallback);
            }
            else
            {
                m_playButton.interactable = true;
            }
        }

        private void HandleNoInternetPopupClosedCallback()
        {
            if (m_isVictoryFlow)
            {
                OnCloseClicked();
            }
        }

        private void HandlePlayButtonClick()
        {
            if (PlayButtonClickedEvent != null)
            {
                PlayButtonClickedEvent();
            }
        }

        private void HandleHomeButtonClick()
        {
            if (HomeButtonClickedEvent != null)
            {
                HomeButtonClickedEvent();
            }
        }

        private void HandleCollectButtonClick()
        {
            if (CollectButtonClickedEvent != null)
            {
                CollectButtonClickedEvent();
            }
        }

        private void HandleFacebookButtonClick()
        {
            // Popup input stays off while the login flow runs; FinishEvent turns it back on
            // whether or not login succeeded.
            interactable = false;
            m_facebookLoginFlowController = new FacebookLoginFlowController();
            m_facebookLoginFlowController.FinishEvent += (FacebookLoginFlowController controller) =>
            {
                interactable = true;

                if (controller.isFacebookLoginSuccessful == true)
                {
                    HandleFBLoginSuccess();

                    // After a successful login in the "Collection" scene, the scene reloads; the
                    // click events are cleared first so no subscriber reacts to this popup during
                    // the reload.
                    if (SceneManager.GetActiveScene().name == "Collection") {
                        //player changed accounts we need to relaod the collection scene
                        this.CloseEvent -= null;
                        this.PlayButtonClickedEvent = null;
                        this.HomeButtonClickedEvent = null;
                        this.CollectButtonClickedEvent = null;
                        LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
					}
                }
            };
            m_facebookLoginFlowController.StartFlow();
        }

        private void HandleChallengeExpired()
        {
            // The timer is shown as zero minutes and zero seconds, using the localized labels.
            m_challengeTimer.text = Localization.GetText("EndedHChallenge") + " 0" + Localization.GetText("MinutesAbbreviation") + " 0" + Localization.GetText("SecondsAbbreviation");
            m_challengeExpired = true;
            m_challengeObjectiveText.text = Localization.GetText("Challenge_Ended");
            m_playButton.interactable = false;
            // Collect replaces Home and Play when ChallengeManager reports a reward is due, and
            // always in the victory flow.
            if (ChallengeManager.ShouldRewardPlayerIfChallengeComplete())
            {
                m_homeButton.gameObject.SetActive(false);
                m_playButton.gameObject.SetActive(false);
                m_collectButton.gameObject.SetActive(true);
            }

            if (m_isVictoryFlow)
            {
                m_homeButton.gameObject.SetActive(false);
                m_playButton.gameObject.SetActive(false);
                m_collectButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the login prompts once a login succeeds; it is also called from the login flow's
        /// finish handler.
        /// </summary>
        public void HandleFBLoginSuccess()
        {
            m_nonFBStuff.SetActive(false);
        }
    }
}
