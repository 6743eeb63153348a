/*
 * End-of-challenge popup that requests the player's rank in the active challenge when its intro
 * starts. A loading screen stays up until the reply arrives. InitPopup must supply the player id
 * before the popup opens.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using System;

namespace QuameVio.Lannodex {
	public class ChallengeEndPopup : BubbleShooter.ClosePopup {
		#region events

		public event Action RankNotFoundEvent;

		#endregion
		#region public properties
		#endregion
		#region public methods

		public void InitPopup(string playerId) {
			m_playerId = playerId;
		}

		protected override void OnIntroStart() {
			base.OnIntroStart();

			// With no active challenge, no request is made and the loading screen stays up.
			if (ActiveChallengeData.challengeData != null) {
				SmurfsDynamoDB.Instance.GetChallengeRankForPlayer(ActiveChallengeData.challengeData.ID, m_playerId, HandleRankReceived);
			}
			m_loadingScreen.SetActive(true);
		}
		#endregion
		#region event handling

		private void HandleRankReceived(bool success, LeaderboardData leaderboardData) {
			if (success) {
				ActiveChallengeData.playerRank = leaderboardData.playerRank;
				// Zero or negative ranks are stored and shown as 0. If the request fails, the
				// loading screen stays and RankNotFoundEvent is raised instead.
				if (ActiveChallengeData.playerRank <= 0) {
					ActiveChallengeData.playerRank = 0;
				}

				m_playerRankText.text = ActiveChallengeData.playerRank.ToString();
				m_loadingScreen.SetActive(false);

			} else {
				if (RankNotFoundEvent != null) {
					RankNotFoundEvent();
				}
			}
		}
		#endregion
		#region private serialized fields

		[SerializeField]
		private Text m_playerRankText;

		[SerializeField]
		private GameObject m_loadingScreen;
		#endregion
		#region private propeties and fields

		private string m_playerId;
		#endregion
	}
}
