/*
 * Drives the challenge HUD. InitHUD fetches the current challenge state, slides the HUD in, and
 * shows the pulse icon only while a challenge is in progress; Update then rewrites the
 * remaining-time text every frame. Opening the leaderboard either jumps the collection state
 * machine to the reward flow, when the challenge has ended with its reward uncollected, or opens
 * the leaderboard popup with its handlers attached. Closing detaches those handlers and runs the
 * close callback once.
 */
using System;
using QuameVio.Frameworks;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using QuameVio.Lannodex;
using QuameVio.ToolTips;

namespace QuameVio.Lannodex {
	public class ChallengeModeHUD : MonoBehaviour {
		[SerializeField]
		CollectionHudManager m_collectionHud;
		[SerializeField]
		Text m_challengeTimer;
		[SerializeField]
		Animator m_challengeHudAnimator;
		[SerializeField]
		PlayMakerFSM m_collectionFSM;
		[SerializeField]
		GameObject m_pulseHeftyIcon;

		ActiveChallengeData m_activeChallengeData;
		HeftysChallengeLeaderboardPopup m_heftysChallengeLeaderboardPopup;

		SmurfsSaveService saveService {
			get {
				return SmurfsSaveService.Instance;
			}
		}

		public void HandleHeftysIconClicked() {
			OpenHeftysChallengeLeaderboard();
		}

		/// <summary>
		/// An earlier callback stays set when none is passed.
		/// </summary>
		public void OpenHeftysChallengeLeaderboard(Action closeCallbackAction = null) {
			Sony.IAM.Request("iam.heftyStartButton");
			if (closeCallbackAction != null) {
				CloseCallback = closeCallbackAction;
			}
			// The reward branch needs server time past the end and the reward uncollected; in
			// every other case, including no fetched server time, the popup opens.
			if (!ChallengeManager.challengeIsInProgress && ChallengeManager.ShouldRewardPlayerIfChallengeComplete()) {
				m_collectionFSM.Fsm.Event("JumpToHeftysChallengeReward");
			} else {
				m_heftysChallengeLeaderboardPopup = NewPopupService.Instance.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");
				// Removing before adding keeps each handler attached once if GetPopup returns the
				// same instance again.
				m_heftysChallengeLeaderboardPopup.CloseEvent -= CloseHeftysChallengeLeaderboard;
				m_heftysChallengeLeaderboardPopup.CloseEvent += CloseHeftysChallengeLeaderboard;
				m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent -= HandlePlayHeftysChallengeLeaderboard;
				m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent += HandlePlayHeftysChallengeLeaderboard;
				// The Home and Collect buttons share a handler, so both lead to the reward flow.
				m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
				m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent += HandleCollectButtonHeftysChallengeLeaderboard;
				m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
				m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent += HandleCollectButtonHeftysChallengeLeaderboard;
				// m_activeChallengeData comes from InitHUD, so it is null when InitHUD has not run
				// or there is no saved challenge.
				m_heftysChallengeLeaderboardPopup.InitPopup(m_activeChallengeData, saveService.playerData.playerId, false);
				NewPopupService.Instance.OpenAndCloseOthers(m_heftysChallengeLeaderboardPopup);
			}
		}

		public void InitHUD() {
			gameObject.SetActive(true);
			m_activeChallengeData = ChallengeManager.GetCurrentChallengeState();
			m_challengeHudAnimator.SetBool("PopOn", true);
			if (!ChallengeManager.challengeIsInProgress) {
				m_pulseHeftyIcon.SetActive(false);
			} else {
				m_pulseHeftyIcon.SetActive(true);
			}
		}

		public void HideHUD() {
			m_challengeHudAnimator.SetBool("PopOn", false);
		}

		void HandlePlayHeftysChallengeLeaderboard() {
			CloseHeftysChallengeLeaderboard();
			m_collectionHud.HandleHeftysChallengeGameplayRequested();
		}

		void HandleCollectButtonHeftysChallengeLeaderboard() {
			CloseHeftysChallengeLeaderboard();
			m_collectionFSM.Fsm.Event("JumpToHeftysChallengeReward");
		}

		/// <summary>
		/// Expects the popup to have been opened. The callback is cleared after it runs, so it
		/// fires once per open.
		/// </summary>
		void CloseHeftysChallengeLeaderboard() {
			m_heftysChallengeLeaderboardPopup.CloseEvent -= CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent -= HandlePlayHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
			NewPopupService.Instance.ClosePopup(m_heftysChallengeLeaderboardPopup);
			if (CloseCallback != null) {
				CloseCallback();
				CloseCallback = null;
			}
		}

		event Action CloseCallback;

		/// <summary>
		/// The timer text is not updated until InitHUD finds a challenge state.
		/// </summary>
		void Update() {
			if (m_activeChallengeData != null) {
				m_challengeTimer.text = m_activeChallengeData.TimeRemainingText();
			}
		}
	}

	public class HeftysTooltipText : ToolTipBase {
	    public Text tooltipText;
	}
}
