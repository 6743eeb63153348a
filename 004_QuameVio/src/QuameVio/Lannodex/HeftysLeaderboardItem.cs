/*
 * Fills one row of a challenge leaderboard from a HeftysChallengeLeaderboard.HeftyItemData.
 * ScrollCellContent sets the name, score, rank, crowns and active-player border. It also sets an
 * animator "State" integer (0 start, 1 active, 2 disabled), which OnEnable applies again. When the
 * player is logged in to Facebook and not a minor, names come from an asynchronous first and last
 * name request and are cached on the data object. Otherwise the name is a "player#" label built
 * from the player id. CompareTo orders rows by ascending PlayerRank.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class HeftysLeaderboardItem : MonoBehaviour, IComparable<HeftysLeaderboardItem>
    {
        /// <summary>
        /// Set only through UpdateRank; CompareTo sorts on it.
        /// </summary>
        public int PlayerRank { get; set; }

        /// <summary>
        /// These values are written to the animator's "State" integer parameter.
        /// </summary>
        const int DeactiveState = 2;
        const int ActiveState = 1;
        const int StartState = 0;
        [SerializeField]
        Text m_playerRank;
        [SerializeField]
        Text m_playerName;
        [SerializeField]
        Text m_playerScore;
        [SerializeField]
        Image m_starIconImage;
        [SerializeField]
        Animator m_leaderboardAnimator;
        [SerializeField]
        Text m_playerCrowns;
        [SerializeField]
        GameObject m_playerCrownsObject;
        [SerializeField]
        GameObject m_activePlayerBorderObject;
        [SerializeField]
        RewardChestTooltipButton m_tooltipButton;

        /// <summary>
        /// Kept so that OnEnable can push the last state to the animator again.
        /// </summary>
        int currentAnimatorState = StartState;
        bool m_isActivePlayer;
        /// <summary>
        /// The asynchronous name callback compares this reference with its captured data to tell
        /// whether the row now shows different data.
        /// </summary>
        HeftysChallengeLeaderboard.HeftyItemData m_currentData;

        void OnEnable()
        {
            RefreshAnimator();
        }

        void ScrollCellIndex(int index)
        {
        }

        /// <summary>
        /// Null data or a rank of -1 blanks the row and shows the disabled state. If such an entry
        /// belongs to the active player, the whole row is hidden as well.
        /// </summary>
        void ScrollCellContent(HeftysChallengeLeaderboard.HeftyItemData data)
        {
            m_currentData = data;
            if (data == null || data.playerRank == -1)
            {
                ResetData();
                DisableLeaderboardItem();
                if (data != null && data.isActivePlayer)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                // Reactivates a row that an earlier active-player entry with rank -1 hid.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }

                // An expired challenge still shows the row's data, but with the disabled animator
                // state.
                if (data.isTimeExpired == false)
                {
                    ActivateLeaderboardItem();
                }
                else
                {
                    DisableLeaderboardItem();
                }

                if (FbService.instance.IsLoggedIn && !CoppaCompliance.IsMinor)
                {
                    // Without a Facebook id the label uses up to five characters of the player id;
                    // for example "abc" gives "player#abc" and "abcdefgh" gives "player#abcde".
                    if (string.IsNullOrEmpty(data.facebookId))
                    {
                        // The name uses at most the first 5 characters of playerId.
                        m_playerName.text = string.IsNullOrEmpty(data.playerId) ? "unknownID" : "player#" + data.playerId.Substring(0, Math.Min(5, data.playerId.Length));
                    }
                    else if (string.IsNullOrEmpty(data.playerName))
                    {
                        // Placeholder shown until the name request calls back.
                        m_playerName.text = "Loading ...";
                        if (!string.IsNullOrEmpty(data.facebookId))
                        {
                            FbService.instance.GetFirstLastName(data.facebookId, (string firstName, string lastName) =>
                            {
                                string combinedLastName = null;

                                if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
                                {
                                    LogIt.Error(this, "Got no first name or last name");
                                    combinedLastName = string.Empty;
                                }
                                else if (string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
                                {
                                    combinedLastName = lastName;
                                }
                                else if (!string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
                                {
                                    combinedLastName = firstName;
                                }
                                else if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
                                {
                                    // Both names present gives the first name plus the last
                                    // initial; for example "Ann","Lee" gives "Ann L." and
                                    // "Ann","L" gives "Ann L", with no dot for a one-letter last
                                    // name.
                                    combinedLastName = firstName + " " + lastName[0];
                                    if (lastName.Length > 1)
                                    {
                                        combinedLastName += ".";
                                    }
                                }

                                // The text is written only if the row still shows the same data
                                // object, so a row that was reused for another player keeps its
                                // label.
                                if (m_playerName != null && m_currentData == data)
                                {
                                    m_playerName.text = combinedLastName;
                                }

                                // Cached on the data so that the next ScrollCellContent for this
                                // entry takes the else branch and shows it without another
                                // request.
                                data.playerName = combinedLastName;
                            });
                        }
                    }
                    else
                    {
                        m_playerName.text = data.playerName;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(data.playerId))
                    {
                        m_playerName.text = "unknownID";
                    }
                    else
                    {
                        // Not logged in, or a minor: the label is "player#" plus the first five
                        // characters of the id, for example "abcdefgh" gives "player#abcde".
                        m_playerName.text = "player#" + data.playerId.Substring(0, 5);
                    }
                }

                m_playerScore.text = data.playerScore.ToString();
                UpdateRank(data.playerRank);

                // The crown badge is shown only for a positive crown count.
                if (data.playerCrowns > 0)
                {
                    m_playerCrownsObject.SetActive(true);
                    m_playerCrowns.text = data.playerCrowns.ToString();
                }
                else
                {
                    m_playerCrownsObject.SetActive(false);
                }

                IsActivePlayer = data.isActivePlayer;
                if (data.isActivePlayer)
                {
                    m_activePlayerBorderObject.SetActive(true);
                }
                else
                {
                    m_activePlayerBorderObject.SetActive(false);
                }
            }
        }

        public void DisableLeaderboardItem()
        {
            currentAnimatorState = DeactiveState;
            RefreshAnimator();
        }

        public void ActivateLeaderboardItem()
        {
            currentAnimatorState = ActiveState;
            RefreshAnimator();
        }

        private void RefreshAnimator()
        {
            m_leaderboardAnimator.SetInteger("State", currentAnimatorState);
        }

        /// <summary>
        /// Blanks the row; rank 0 keeps the star hidden, though a chest tooltip is still set for
        /// rank 0.
        /// </summary>
        public void ResetData()
        {
            m_activePlayerBorderObject.SetActive(false);

            m_playerName.text = string.Empty;
            m_playerScore.text = string.Empty;
            UpdateRank(0);
            m_playerCrownsObject.SetActive(false);
        }

        public void UpdateRank(int playerRank)
        {
            m_starIconImage.gameObject.SetActive(false);
            PlayerRank = playerRank;
            m_playerRank.text = PlayerRank.ToString();
            // The star appears for ranks up to 100 except 0; for example 100 shows it, while 101
            // and 0 do not.
            if (PlayerRank <= 100 && PlayerRank != 0)
            {
                m_starIconImage.gameObject.SetActive(true);
            }

            // The tooltip chest type is set for every rank, including the 0 that ResetData passes.
            ChestType chestType = RewardSystemService.Instance.GetChestTypeForHeftyRank(playerRank);
            m_tooltipButton.SetChestType(chestType);
        }

        /// <summary>
        /// Builds the same name format as the inline callback in ScrollCellContent, but without the
        /// row-reuse check or caching on the data.
        /// </summary>
        void HandleFirstLastNameCallback(string firstName, string lastName)
        {
            string combinedLastName = null;

            if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
            {
                LogIt.Error(this, "Got no first name or last name");
                combinedLastName = string.Empty;
            }
            else if (string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
            {
                combinedLastName = lastName;
            }
            else if (!string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
            {
                combinedLastName = firstName;
            }
            else if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
            {
                combinedLastName = firstName + " " + lastName[0];
                if (lastName.Length > 1)
                {
                    combinedLastName += ".";
                }
            }

            if (m_playerName != null)
            {
                m_playerName.text = combinedLastName;
            }
        }

        bool IsActivePlayer
        {
            get { return m_isActivePlayer; }
            set { m_isActivePlayer = value; }
        }

        /// <summary>
        /// A null other, or one whose transform is null, sorts first and this item after it.
        /// Otherwise a lower rank sorts first; for example, this rank 2 against other rank 5
        /// returns -1.
        /// </summary>
        public int CompareTo(HeftysLeaderboardItem other)
        {
            if (other == null || other.transform == null)
            {
                return 1;
            }

            if (other.PlayerRank == this.PlayerRank)
            {
                return 0;
            }
            else if (other.PlayerRank < this.PlayerRank)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
