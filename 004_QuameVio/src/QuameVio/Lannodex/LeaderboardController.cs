/*
 * Fills the leaderboard screen. It shows the local player's collection progress, plus either a
 * Facebook sign-in prompt or one HouseStack per friend. When Facebook is logged in, it resizes the
 * pool of friend stacks to match the friends dictionary and writes the names. It then requests
 * each friend's saved data. Each reply fills the first stack that has no facebookId yet. OnEnable
 * and OnDisable subscribe to and unsubscribe from FbService's FriendsListUpdated, which rebuilds
 * the friend stacks.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LeaderboardController : MonoBehaviour {
	
		[SerializeField] private HouseStack m_houseStack;
		[SerializeField] private Transform m_connectToFacebookParent;
		[SerializeField] private Transform m_blockedParent;
		[SerializeField] private HouseStack m_houseStackPrefab;
		[SerializeField] private GridLayoutGroup m_houseStacksParent;
		[SerializeField] private SmurfDatabase m_smurfDatabase;
		private List<HouseStack> m_houseStacks;

		[SerializeField] string collectionSceneName = "Collection";

		private SmurfsSaveService saveService {
	        get {
	            return SmurfsSaveService.Instance;
	        }
	    }

		private SmurfsDynamoDB m_dynamoDb {
			get {
				return SmurfsDynamoDB.Instance;
			}
		}
		
		/// <summary>
		/// Unity runs OnEnable before Start, so the FriendsListUpdated handler is already attached
		/// when the first display happens.
		/// </summary>
		void Start () {
			DisplayLocalPlayerHouseStack();
			DisplayFacebookFriendHouseStacks();
			Sony.IAM.Request("iam.screen.leaderboardOpened");
		}

		/// <summary>
		/// This only asks for a friends-list refresh. Any redraw comes through the
		/// FriendsListUpdated handler.
		/// </summary>
		public void HandleFacebookConnection () {
			FbService.instance.UpdateFriendsList();
		}

		void OnEnable () {
			FbService.instance.FriendsListUpdated += DisplayFacebookFriendHouseStacks;
		}

		void OnDisable () {
			FbService.instance.FriendsListUpdated -= DisplayFacebookFriendHouseStacks;
		}
		
		void DisplayFacebookFriendHouseStacks () {
			Debug.LogWarning("Friend House Stacks not supported yet.");
			if (FB.IsLoggedIn) {
				DisplayFriendsHouseStacks();
			} else {
				DisplaySignIntoFbForSocial();
			}
		}

		void DisplayFriendsHouseStacks () {
			m_blockedParent.gameObject.SetActive(true);
			m_connectToFacebookParent.gameObject.SetActive(false);
			CreateHouseStacksFor(FbService.instance.Friends);
			// Stacks must exist, with their facebookId cleared, before any load callback arrives.
			// UpdateHouseStack claims stacks by that empty id.
			GetPlayerDataFor(FbService.instance.Friends);
		}

		void GetPlayerDataFor (Dictionary<string, string> friends) {
			foreach (var key in friends.Keys) {
				Debug.Log("Attempting to get player data for userId " + key + " with name " + friends[key]);
				// One asynchronous load is sent per friend key. Replies can come back in any
				// order, and each one goes to HandlePlayerDataCallback.
				m_dynamoDb.LoadPlayerById(HandlePlayerDataCallback, key, true);
			}
		}

		void HandlePlayerDataCallback (bool success, bool notFound, bool invalid, SmurfsPlayerData friendData) {
			if (success) {
				LogIt.Log("Success!");
				// Only a successful load touches a stack. A failed load leaves its slot unclaimed,
				// showing the name and zero values.
				UpdateHouseStack(friendData);
			} else {
				if (notFound) {
					LogIt.Error("LeaderboardController", "Could not find friendData");
				} else if (invalid) {
					LogIt.Error("LeaderboardController", "Received invalid friendData");
				} else {
					LogIt.Error("LeaderboardController", "Failed to get friendData");
				}
			}
		}

		void UpdateHouseStack (SmurfsPlayerData friendData) {
			for (int i = 0; i < m_houseStacks.Count; i++) {
				if (string.IsNullOrEmpty(m_houseStacks[i].facebookId)) {
					m_houseStacks[i].facebookId = friendData.facebookId;
					// A highestLevelCompletedIndex of 4 gives 5 completed levels, which are passed
					// to GetCollectedNpcCount.
					int levelCompleted = friendData.highestLevelCompletedIndex + 1;
					int npcCount = m_smurfDatabase.GetCollectedNpcCount(levelCompleted);
					int totalNpcCount = m_smurfDatabase.Count;
					// The float casts avoid integer division. With 12 collected NPCs out of 48,
					// the value is 0.25 rather than 0.
					m_houseStacks[i].collectionValue = (float)npcCount / (float)totalNpcCount;
					m_houseStacks[i].count = npcCount;
					m_houseStacks[i].playerName = FbService.instance.Friends[friendData.facebookId];
					return;
				}
			}
			// This is reached when there are more successful replies than stacks, for example when
			// a reply from an earlier request arrives after the list has shrunk.
			LogIt.Error("LeaderboardController", "Cannot find house stack for friend data.");
		}

		void CreateHouseStacksFor (Dictionary<string, string> friends) {
			if (friends == null) {
				LogIt.Error("LeaderboardController", "Cannot CreateHouseStacksFor null");
				return;
			}

			if (m_houseStacks == null) {
				m_houseStacks = new List<HouseStack>();
			}

			// The pool is resized to the friend count. With 5 stacks and 3 friends, the last 2 are
			// destroyed. With 3 stacks and 5 friends, 2 are created.
			if (friends.Count < m_houseStacks.Count) {
				int dif = m_houseStacks.Count - friends.Count;
				for (int i = 0; i < dif; i++) {
					var hs = m_houseStacks[m_houseStacks.Count-1];
					m_houseStacks.RemoveAt(m_houseStacks.Count-1);
					Destroy(hs.gameObject);
				}
			} else if (friends.Count > m_houseStacks.Count) {
				int dif = friends.Count - m_houseStacks.Count;
				for (int i = 0; i < dif; i++) {
					var hs = Instantiate(m_houseStackPrefab, m_houseStacksParent.transform);
					// Scale and local z are reset after parenting under the grid, so new stacks
					// sit flat in the layout.
					hs.transform.localScale = Vector3.one;
					var pos = hs.transform.localPosition;
					pos.z = 0;
					hs.transform.localPosition = pos;
					hs.count = 0;
					hs.collectionValue = 0;
					m_houseStacks.Add(hs);
				}
			}

			int num = 0;
			foreach (var kvp in friends) {
				var hs = m_houseStacks[num++];
				hs.playerName = kvp.Value;
				// Clearing the id frees every slot to be claimed again by the next set of load
				// replies.
				hs.facebookId = null;
			}
		}

		void DisplaySignIntoFbForSocial () {
			m_blockedParent.gameObject.SetActive(false);
			m_connectToFacebookParent.gameObject.SetActive(true);
		}

		void DisplayLocalPlayerHouseStack () {
			m_houseStack.playerName = "You";
			// This uses the same progress formula as UpdateHouseStack, but takes the local
			// player's saved data.
			int levelCompleted = saveService.playerData.highestLevelCompletedIndex + 1;
			int npcCount = m_smurfDatabase.GetCollectedNpcCount(levelCompleted);
			m_houseStack.count = npcCount;
			m_houseStack.collectionValue = (float)npcCount / (float)m_smurfDatabase.Count;
		}

		public void GoToCollection () {
			QuameVio.BubbleShooter.LoadingScreen.LoadLevel(collectionSceneName);
			Sony.Analytics.Basic_Event("leaderboards_collection");
		}

		public void SendGiftsToFriends () {
			// The result of the app request is handled by HandleAppRequestCallback, which logs the
			// raw result and sends a lives-sent analytics event.
			FbService.instance.SendHeartsToAllFriends(HandleAppRequestCallback);
		}

		void HandleAppRequestCallback (IAppRequestResult result) {
			Sony.Analytics.Lives_Event(LifeEffector.SENT);
			Debug.Log("HandleAPpRequestCallback " + result.RawResult);
		}

		void SendGiftsCallback (IAppRequestResult result) {
			Debug.Log("SendGiftsCallback " + result.RawResult);
			Sony.Analytics.Basic_Event("leaderboards_sentGifts");
		}

		string[] GetFriendIds () {
			string[] ids = new string[FbService.instance.Friends.Count];
			int index = 0;
			foreach (var kvp in FbService.instance.Friends) {
				ids[index++] = kvp.Key;
			}
			return ids;
		}
	}
}
