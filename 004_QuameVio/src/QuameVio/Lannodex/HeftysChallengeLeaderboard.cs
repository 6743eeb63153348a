using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The active challenge's top players and the player's own row, read from the player-data server
	/// and shown as HeftysLeaderboardItem rows under m_content.
	/// </summary>
	public class HeftysChallengeLeaderboard : MonoBehaviour
	{
		public class HeftyItemData
		{
			public string playerId;
			public string facebookId;
			public string playerName;
			public int playerRank;
			public int playerScore;
			public int playerCrowns;
			public bool isActivePlayer;
			public bool isTimeExpired;
		}

		/// <summary>
		/// False when the challenge or the scores could not be had.
		/// </summary>
		public event Action<bool> PlayerScoresRetrievedEvent;

		[SerializeField]
		HeftysLeaderboardItem m_itemPrefab;
		[SerializeField]
		Transform m_content;

		readonly List<HeftysLeaderboardItem> m_items = new List<HeftysLeaderboardItem>();

		public void InitializeLeaderboard(string currentPlayerId)
		{
			ActiveChallengeData challenge = ChallengeManager.GetCurrentChallengeState();
			// Without a current challenge or a player-data service, the event reports false and no
			// rows change.
			if (challenge == null || SmurfsDynamoDB.Instance == null)
			{
				PlayerScoresRetrievedEvent?.Invoke(false);
				return;
			}

			SmurfsDynamoDB.Instance.GetChallengeTopNPlayers(challenge.challengeId, (success, topPlayers) =>
			{
				if (!success || topPlayers == null)
				{
					PlayerScoresRetrievedEvent?.Invoke(false);
					return;
				}
				SmurfsDynamoDB.Instance.GetChallengeRankForPlayer(challenge.challengeId, currentPlayerId, (rankSuccess, ownScore) =>
				{
					// A missing remaining time counts as expired, and every row gets the same
					// flag.
					bool isTimeExpired = ActiveChallengeData.timeRemaining == null || ActiveChallengeData.timeRemaining.Value.TotalSeconds <= 0;
					var rows = topPlayers.ConvertAll(x => ToItemData(x, currentPlayerId, isTimeExpired));
					// The player's own row is added only when they are not already among the top
					// players. A failed rank lookup still shows the top list and reports true.
					if (rankSuccess && ownScore != null && !topPlayers.Exists(x => x.playerId == currentPlayerId))
					{
						rows.Add(ToItemData(ownScore, currentPlayerId, isTimeExpired));
					}
					ShowRows(rows);
					PlayerScoresRetrievedEvent?.Invoke(true);
				});
			});
		}

		static HeftyItemData ToItemData(LeaderboardData data, string currentPlayerId, bool isTimeExpired)
		{
			return new HeftyItemData
			{
				playerId = data.playerId,
				facebookId = data.facebookId,
				playerRank = data.playerRank,
				playerScore = data.playerScore,
				playerCrowns = data.playerCrowns,
				isActivePlayer = data.playerId == currentPlayerId,
				isTimeExpired = isTimeExpired
			};
		}

		void ShowRows(List<HeftyItemData> rows)
		{
			for (int i = 0; i < rows.Count; i++)
			{
				// Earlier items are reused, and a new one is made only for a new index, so m_items
				// grows to the largest row count seen.
				if (i == m_items.Count)
				{
					m_items.Add(Instantiate(m_itemPrefab, m_content));
				}
				m_items[i].gameObject.SetActive(true);
				// The index is sent before the content, by method name, to the item's components.
				m_items[i].SendMessage("ScrollCellIndex", i);
				m_items[i].SendMessage("ScrollCellContent", rows[i]);
			}
			// Items beyond the current rows are hidden, not destroyed, for reuse later.
			for (int i = rows.Count; i < m_items.Count; i++)
			{
				m_items[i].gameObject.SetActive(false);
			}
		}
	}
}
