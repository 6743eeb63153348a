/*
 * Runs the title screen: compliance checks and the age gate, waiting for save sync, Facebook and
 * game constants, then offering Play and an optional Facebook login. Start binds the buttons and
 * hides them behind a loading indicator until the waits end, and only then initializes quests and
 * reveals Play. Play and a successful Facebook flow both go through GoToGameplay, which first
 * makes sure required CDN files are present and then loads the intro cutscene or the collection
 * scene. Popups are opened with handlers attached and closed through methods that detach them, and
 * the Escape key offers an exit confirmation.
 */
using System.Collections;
using DG.Tweening;
using Facebook.Unity;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	public class TitleScreenController : MonoBehaviour {
		[SerializeField]
		Button m_playButton;
        [SerializeField]
        Button m_facebookButton;
        [SerializeField]
		GameObject m_loadingIndicator;
        [SerializeField]
        GameObject spaSplash;

        Popups.IPopupService PopupService { get { return Popups.NewPopupService.Instance; } }
		SmurfsSaveService SaveService { get { return SmurfsSaveService.Instance; } }

		FacebookLoginFlowController m_facebookLoginFlowController;
		bool m_isWaitingForInitialServerResponse;

		[SerializeField]
		string collectionSceneName = "Collection";

		void Awake()
		{
            // The custom splash plays for 2 seconds only when lastLevelCompleted is -1.
            if (SaveService.playerData.lastLevelCompleted == -1)
            {
                StartCoroutine(ShowCustomSplashScreen());
            }
		}

		IEnumerator Start() {
			// In the EU with no GDPR age yet, any existing Facebook session is logged out once
			// Facebook has initialized, before the age is asked.
			if(!GDPRCompliance.AgeSet) {
				if(GDPRCompliance.IsInEU) {
					yield return new WaitWhile(() => {return !FbService.instance.IsInitialized;});
                    if (FbService.instance.IsLoggedIn)
                    {
                        FbService.instance.LogOut();
                    }
                }
			}

			SaveService.SyncPlayerData();

			Bind();

			float gameConstantsTimeout = 3f;
			float elapsedTime = 0f;

			// The age gate opens when no COPPA age is stored, or in the EU when the COPPA age is
			// known but the GDPR age is not.
			if(!CoppaCompliance.AgeSet) {
				ShowAgeGatePopup();
			}
			else {
				if(CoppaCompliance.AgeSet && !GDPRCompliance.AgeSet && GDPRCompliance.IsInEU) {
					ShowAgeGatePopup();
				}
			}

			Sony.Analytics.Funnel_event(FunnelEvents.GAME_LAUNCHED);

			m_facebookLoginFlowController = new FacebookLoginFlowController();

			m_playButton.gameObject.SetActive(false);
            m_facebookButton.gameObject.SetActive(false);
			m_loadingIndicator.SetActive(true);

			// While this flag is set, HandleAgeReceived keeps the Facebook button hidden, so the
			// button cannot appear before loading finishes.
			m_isWaitingForInitialServerResponse = true;

			// Only the constants wait has a timeout: if constants never load, the loop ends after
			// about 3 seconds of summed frame time, but save sync and Facebook initialization are
			// waited on without limit.
			while(SaveService.isSyncingPlayerData || !FbService.instance.IsInitialized || (!GameConstants.ConstantsLoaded && (elapsedTime < gameConstantsTimeout))) {
				yield return null;
				elapsedTime += Time.deltaTime;
			}

			QuestManager.Initialize(SaveService);

			m_playButton.gameObject.SetActive(true);
            // Facebook login is offered only to players who are not logged in and whose COPPA age
            // check reports ThirteenOrOver.
            m_facebookButton.gameObject.SetActive(FbService.instance.IsInitialized && !FbService.instance.IsLoggedIn && CoppaCompliance.AgeSet && CoppaCompliance.ThirteenOrOver);
			m_loadingIndicator.SetActive(false);
			m_isWaitingForInitialServerResponse = false;
		}

		void Bind() {
			m_playButton.onClick.AddListener(OnPlayButtonClicked);
            m_facebookButton.onClick.AddListener(OnFacebookButtonClicked);
        }

        void Unbind() {
			// The bool cast is Unity's destroyed-object check, so unbinding during teardown skips
			// buttons that are already destroyed.
			if((bool)m_playButton) {
				m_playButton.onClick.RemoveListener(OnPlayButtonClicked);
			}
            if ((bool)m_facebookButton)
            {
                m_facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
            }
        }

		private void OnDestroy() {
			Unbind();
		}

		void OnPlayButtonClicked() {
			GoToGameplay();
		}

        void OnFacebookButtonClicked()
        {
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.LogOut();
            }
            StartFacebookLoginFlow();
        }

        void StartFacebookLoginFlow() {
            // Both buttons stay hidden until the flow reports back, which prevents a second login
            // or a Play click in the middle of the flow.
            m_facebookButton.gameObject.SetActive(false);
            m_playButton.gameObject.SetActive(false);

			// The handler is removed before it is added, so repeated attempts call it only once.
			m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowEnd;
			m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
			m_facebookLoginFlowController.StartFlow();
        }

		void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller) {
            HandleFacebookAndPlayerSyncComplete(controller.isFacebookLoginSuccessful, false);
        }

		public void HandleFacebookAndPlayerSyncComplete(bool syncSuccess, bool playerIdChanged) {
            m_facebookButton.gameObject.SetActive(!FbService.instance.IsLoggedIn && CoppaCompliance.AgeSet && CoppaCompliance.ThirteenOrOver);
            m_playButton.gameObject.SetActive(true);

            // Buttons are restored whatever the result, but gameplay starts only on success.
            if (syncSuccess) {
                GoToGameplay();
            }
        }

        public void GoToGameplay() {
			var essentialCDNBundleFlowController = new EssentialCDNFilesPopupFlowController();

            EssentialCDNFilesManager.RequestDownloadOutdatedFilesIfAny();

            // When decoration bundles are needed but not all files are downloaded, the popup flow
            // takes over and calls GoToGameplay again when done, so the check repeats before any
            // scene loads.
            if(essentialCDNBundleFlowController.AreDecorationAssetBundlesRequired() && !EssentialCDNFilesManager.AreAllFilesDownloaded) {
				essentialCDNBundleFlowController.StartFlow(GoToGameplay);
				return;
			}

            Sony.Analytics.Funnel_event(FunnelEvents.TITLE_PLAY_CLICKED);
            Sony.Analytics.Basic_Event("smurfstitle_playButon");
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.TITLE_COLLECTION);
			// An index of -1 still goes to the collection scene; only values below -1 start the
			// intro cutscene.
			if(SaveService.playerData.highestLevelCompletedIndex < -1) {
				StartLevel0();
				return;
			}

			LoadingScreen.LoadLevel(collectionSceneName);
		}

        public void StartLevel0()
        {
            AudioManager.instance.StopBackgroundMusic(1f);
            LoadingScreen.LoadLevel("IntroCutscene");
        }

        private IEnumerator ShowCustomSplashScreen()
        {
            spaSplash.SetActive(true);
            yield return new WaitForSeconds(2f);
            spaSplash.SetActive(false);
        }
		
		void ShowAgeGatePopup()
		{
			AgeGatePopup popup = PopupService.GetPopup<AgeGatePopup>("AgeGatePopup");

			// The handler is attached on every open and detached in HideAgeGatePopup, keeping one
			// subscription per showing.
			popup.AgeReceived += HandleAgeReceived;
			PopupService.OpenAndGoToFrontOfQueue(popup);
		}

		void HandleAgeReceived(int age) {
			CoppaCompliance.SetAge(age);

			// This uses the same visibility rule as the end of Start, plus the loading flag,
			// because the age can arrive while Start is still waiting.
			m_facebookButton.gameObject.SetActive(!FbService.instance.IsLoggedIn && CoppaCompliance.AgeSet && CoppaCompliance.ThirteenOrOver && !m_isWaitingForInitialServerResponse);

			HideAgeGatePopup();

			// EU players also get a GDPR age, and those who are not minors see the opt-out legal
			// popup next.
			if(GDPRCompliance.IsInEU) {
				GDPRCompliance.SetAge(age);
				if(!GDPRCompliance.IsMinor) {
					ShowEULegalPopup();
				}
			}

			Sony.Analytics.SetUserAge();
		}

		void HideAgeGatePopup()
		{
			AgeGatePopup popup = PopupService.GetPopup<AgeGatePopup>("AgeGatePopup");
			popup.AgeReceived -= HandleAgeReceived;

			PopupService.ClosePopup(popup);
		}

		void ShowEULegalPopup() {
			ClosePopup popup = PopupService.GetPopup<ClosePopup>("OptOutLegalPopup");
			popup.CloseEvent += EuLegalPopupOnCloseEvent;
			PopupService.OpenAndGoToFrontOfQueue(popup);
		}

		void EuLegalPopupOnCloseEvent() {
			CloseEULegalPopup();
		}

		void CloseEULegalPopup() {

			ClosePopup popup = PopupService.GetPopup<ClosePopup>("OptOutLegalPopup");
			popup.CloseEvent -= EuLegalPopupOnCloseEvent;

			PopupService.ClosePopup(popup);
		}

		void OpenExitConfirmationPopup() {
			ExitPopup exitPopup = PopupService.GetPopup<ExitPopup>("ExitPopup");

			exitPopup.ConfirmEvent += HandleConfirmExitPopup;
			exitPopup.CancelEvent += HandleCancelExitPopup;

			// The exit confirmation replaces any other open popups.
			PopupService.OpenAndCloseOthers(exitPopup);
		}

		void HandleConfirmExitPopup() {
			Application.Quit();
		}

		void HandleCancelExitPopup() {
			CloseExitConfirmationPopup();
		}

		void CloseExitConfirmationPopup() {
			ExitPopup exitPopup = PopupService.GetPopup<ExitPopup>("ExitPopup");

			exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
			exitPopup.CancelEvent -= HandleCancelExitPopup;

			PopupService.ClosePopup(exitPopup);
		}

		void Update() {
			// In Unity, Escape also covers the Android back button.
			if(Input.GetKeyUp(KeyCode.Escape)) {
				OnBackButton();
			}
		}

		void OnBackButton() {
			// Back is ignored during scene loads, and the exit popup opens only when no popup is
			// active, so back does nothing while one is open.
			if(LoadingScreen.isLoading) {
				return;
			}

			if(PopupService.activePopup == null) {
				OpenExitConfirmationPopup();
			}
		}
	}
}
