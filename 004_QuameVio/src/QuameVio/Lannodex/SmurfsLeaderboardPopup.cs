/*
 * Builds a friends leaderboard ranked by highest completed level index. Init stores the database
 * client and calls InitializeLeaderboard, which clears earlier rows, checks the Facebook login
 * state and then requests each friend's record and the player's own record. Every record arrives
 * through HandlePlayerLoadedById. That callback adds the record to m_friendsWithScoresDict,
 * re-ranks all records received so far, creates or re-ranks one LeaderboardItem per Facebook id,
 * and reorders the rows under their parent. Clicks on rows and on the Facebook button are
 * re-raised as this popup's own events for its listeners to handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfsLeaderboardPopup : ClosePopup
    {
        /// <summary>
        /// Raised with the clicked row's data whenever any row created here fires its own event.
        /// HandleOpenSecondLeaderBoardPopupEvent does the forwarding.
        /// </summary>
        public event Action<LeaderboardUserInfoData> OpenSecondLeaderBoardPopupEvent;

        public event Action FacebookButtonClicked;

        [SerializeField]
        private LeaderboardItem m_leaderboardPlayer = null;

        [SerializeField]
        private Transform m_leaderboardItemParent = null;

        [SerializeField]
        private Transform m_leaderboardNoFriends = null;

        [SerializeField]
        private Transform m_leaderboardPlayerInfoArea = null;

        [SerializeField]
        private LeaderboardItem m_leaderboardItem = null;

        [SerializeField]
        private Text m_messageText = null;

        /// <summary>
        /// Set by Init and used by InitializeLeaderboard, so Init must run before any record is
        /// requested.
        /// </summary>
        private SmurfsDynamoDB m_dynamoDB = null;

        /// <summary>
        /// Maps each received Facebook id to its highestLevelCompletedIndex. Add throws on a
        /// repeated id; the exception is caught and logged by the load callback.
        /// </summary>
        private readonly Dictionary<string, int> m_friendsWithScoresDict = new Dictionary<string, int>();
        /// <summary>
        /// Holds one instantiated row per Facebook id, so later callbacks update a row's rank
        /// instead of adding a second row.
        /// </summary>
        private readonly Dictionary<string, LeaderboardItem> _mLeaderboardItems = new Dictionary<string, LeaderboardItem>();

        [SerializeField]
        private UnityEngine.UI.Button m_facebookButton = null;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The listener is bound only while the popup is enabled and is removed again in
            // OnDisable.
            if (m_facebookButton)
            {
                m_facebookButton.onClick.AddListener(HandleFacebookButtonClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_facebookButton)
            {
                m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClicked);
            }
        }

        private void HandleFacebookButtonClicked()
        {
            if (FacebookButtonClicked != null)
            {
                FacebookButtonClicked();
            }
        }

        /// <summary>
        /// Each call zeroes the load counter and rebuilds the list from scratch, so reopening the
        /// popup keeps no stale rows.
        /// </summary>
        public void Init(SmurfsDynamoDB dynamoDb)
        {
            m_dynamoDB = dynamoDb;
            playersLoaded = 0;
            InitializeLeaderboard();
        }

        /// <summary>
        /// Destroys every friend row and forgets all scores. The separate player row,
        /// m_leaderboardPlayer, is left as it is.
        /// </summary>
        public void Reset()
        {
            DestroyAllLeaderboardItems();
            m_friendsWithScoresDict.Clear();
        }

        private void DestroyAllLeaderboardItems()
        {
            // Works on a copy of the values so the dictionary is not iterated while rows are
            // destroyed. Unity removes the objects at the end of the frame, but the dictionary is
            // emptied at once.
            var cachedChildren = new List<LeaderboardItem>(_mLeaderboardItems.Values);
            if (cachedChildren.Count > 0)
            {
                for (int i = cachedChildren.Count - 1; i >= 0; --i)
                {
                    Destroy(cachedChildren[i].gameObject);
                    cachedChildren.RemoveAt(i);
                }
            }
            cachedChildren.Clear();
            _mLeaderboardItems.Clear();
        }

        private void InitializeLeaderboard()
        {
            Reset();
            // When not logged in, only the connect message and the no-friends area are shown, and
            // no record is loaded.
            if (FbService.instance.IsLoggedIn)
            {
                m_leaderboardNoFriends.gameObject.SetActive(false);
                m_leaderboardPlayerInfoArea.gameObject.SetActive(true);
                if (FbService.instance.DidGetFriendsRun)
                {
                    // Requests every friend's record before the player's own. Ranks are recomputed
                    // on each arrival, so apart from ties the final order does not depend on which
                    // record comes back first.
                    foreach (KeyValuePair<string, string> pair in FbService.instance.Friends)
                    {
                        m_dynamoDB.LoadPlayerById(HandlePlayerLoadedById, pair.Key, true);
                    }
                    // With no friends, only the message is set here. The player's record is still
                    // loaded, so the list shows just the player.
                    if (FbService.instance.Friends.Count == 0)
                    {
                        m_messageText.text = Localization.GetText("No_Friends_Leaderboard");
                    }
                    m_dynamoDB.LoadPlayerById(HandlePlayerLoadedById, FbService.instance.UserID, true);
                }
                else
                {
                    m_messageText.text = Localization.GetText("No_Friends_Leaderboard");
                    LogIt.Error(this, "DidGetFriends is false");
                }
            }
            else
            {
                m_messageText.text = Localization.GetText("Connect to Facebook!");
                m_leaderboardNoFriends.gameObject.SetActive(true);
                m_leaderboardPlayerInfoArea.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Counts non-null records received since Init. It is read only by the log line that prints
        /// it beside the friend count.
        /// </summary>
        private int playersLoaded = 0;
        private void HandlePlayerLoadedById(bool success, bool notFound, bool isCorrupted, SmurfsPlayerData playerData)
        {
            try
            {
                // A null record is dropped before it is counted.
                if (playerData == null)
                {
                    LogIt.Error(this, "Received null playerData");
                    return;
                }
                playersLoaded++;

                if (FbService.instance.UserID == playerData.facebookId)
                {
                    // The player row starts at rank 1; the ranking loop below sets the actual
                    // rank.
                    m_leaderboardPlayer.Init(playerData.facebookId, playerData.highestLevelCompletedIndex, 1, playerData, true, playerData.challengeCrownsAcquired);
                }

                m_friendsWithScoresDict.Add(playerData.facebookId, playerData.highestLevelCompletedIndex);
                LogIt.Log("players : " + playersLoaded + " FBPlayers" + FbService.instance.Friends.Count);
                // Sorts by level, highest first, and numbers ranks from 1 with no shared ranks.
                // For example, B at 40, A at 30 and the player at 25 get ranks 1, 2 and 3. Equal
                // levels still receive consecutive ranks.
                var sortedDicts = from pair in m_friendsWithScoresDict orderby pair.Value descending select pair;
                var counter = 1;
                foreach (var pair in sortedDicts)
                {
                    if (FbService.instance.UserID == pair.Key)
                    {
                        m_leaderboardPlayer.UpdateRank(counter);
                    }
                    else if (m_leaderboardPlayer.PlayerRank == counter)
                    {
                        LogIt.Warn("SmurfsLeaderboardPopup : Friend " + pair.Key + " has same rank as player.");
                    }
                    // Rows created in earlier calls only receive their new rank. Only the id that
                    // has no row yet is instantiated, using the record passed to this call.
                    CreateOrUpdateLeaderboardItem(pair.Key, pair.Value, counter, playerData, pair.Key == FbService.instance.UserID);
                    counter++;
                }
                ReorderLeaderboardItems();
            }
            catch (Exception e)
            {
                LogIt.Error(this, "HandlePlayerloadedById received " + e + ": " + e.Message);
            }
        }

        private void CreateOrUpdateLeaderboardItem(string fbId, int playerLevel, int playerRank, SmurfsPlayerData playerData, bool isActivePlayer)
        {
            // Null or empty ids are logged and get no row.
            if (string.IsNullOrEmpty(fbId))
            {
                LogIt.Error(this, "Cannot create LeaderboardItem for a null or empty fbId");
                return;
            }
            LeaderboardItem foundItem = null;
            if (_mLeaderboardItems.TryGetValue(fbId, out foundItem))
            {
                foundItem.UpdateRank(playerRank);
            }
            else
            {
                // A new row is parented under m_leaderboardItemParent, subscribed for click
                // forwarding, given a scale of one, and then keyed by its Facebook id.
                LeaderboardItem item = Instantiate(m_leaderboardItem, m_leaderboardItemParent);
                item.OpenSecondLeaderBoardPopupEvent += HandleOpenSecondLeaderBoardPopupEvent;
                item.transform.localScale = Vector3.one;
                item.Init(fbId, playerLevel, playerRank, playerData, isActivePlayer, playerData.challengeCrownsAcquired);
                _mLeaderboardItems.Add(fbId, item);
            }
        }

        /// <summary>
        /// The order comes from LeaderboardItem's own comparison via List.Sort. Each row's sibling
        /// index is then set to its sorted position, so the layout shows the rows in that order.
        /// </summary>
        private void ReorderLeaderboardItems()
        {           
            var cachedChildren = new List<LeaderboardItem>(_mLeaderboardItems.Values);
            cachedChildren.Sort();
            for (int i = cachedChildren.Count - 1; i >= 0; --i)
            {
                cachedChildren[i].transform.SetSiblingIndex(i);
            }
        }

        private void HandleOpenSecondLeaderBoardPopupEvent(LeaderboardUserInfoData data)
        {
            if (OpenSecondLeaderBoardPopupEvent != null)
            {
                OpenSecondLeaderBoardPopupEvent(data);
            }
        }
    }
}
