/*
 * Shows one row of a player-level leaderboard. Init stores the Facebook id and displays the level
 * plus 2, and sets the rank with its top-three medal. It then requests the name and profile
 * picture asynchronously, and toggles the crown display and the animator's "Small" flag by crown
 * count. Clicking the name of a row that is not the active player raises
 * OpenSecondLeaderBoardPopupEvent with the id, displayed name, rank and level. CompareTo orders
 * rows by ascending rank.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LeaderboardItem : MonoBehaviour, IComparable<LeaderboardItem>
    {
        /// <summary>
        /// Raised only for rows that do not belong to the active player.
        /// </summary>
        public event Action<LeaderboardUserInfoData> OpenSecondLeaderBoardPopupEvent;

        public int PlayerRank { get; set; }

        /// <summary>
        /// Holds the displayed level, which is already offset by 2 in Init, and is passed on in the
        /// click event.
        /// </summary>
        private int PlayerLevel { get; set; }

        [SerializeField]
        Text m_playerRank;
        [SerializeField]
        Text m_playerName;
        [SerializeField]
        Text m_playerLevel;
        [SerializeField]
        Image m_playerImage;
        [SerializeField]
        Button m_nameButton;
        [SerializeField]
        Image m_firstPlace;
        [SerializeField]
        Image m_secondPlace;
        [SerializeField]
        Image m_thirdPlace;
        [SerializeField]
        Button m_crownTextButton;
        [SerializeField]
        GameObject m_crownObject;
        [SerializeField]
        Text m_numberOfCrowns;
        [SerializeField]
        Animator m_rankAnimator;
        [SerializeField]
        GameObject m_shareButton;

        /// <summary>
        /// Empty until Init; it is both the key for the name and picture requests and the id sent
        /// in the click event.
        /// </summary>
        string m_facebookId = string.Empty;
        SmurfsPlayerData m_playerData;

        bool m_isActivePlayer;

        public LeaderboardItem()
        {
            this.PlayerLevel = 0;
            this.PlayerRank = 0;
        }

        /// <summary>
        /// The listener added here is removed in OnDestroy, so it lives as long as the object.
        /// </summary>
        private void Start()
        {
            m_nameButton.onClick.AddListener(HandleNameButtonClicked);
        }

        private void OnDestroy()
        {
            m_nameButton.onClick.RemoveListener(HandleNameButtonClicked);
        }

        public void Init(string fbId, int playerLevel, int playerRank, SmurfsPlayerData playerData, bool isActivePlayer, int numberOfCrowns)
        {
            this.FacebookId = fbId;

            // The incoming level is shifted before it is stored and shown; for example 5 displays
            // and stores 7.
            playerLevel += 2;
            this.PlayerLevel = playerLevel;
            m_playerLevel.text = playerLevel.ToString();
            UpdateRank(playerRank);

            // The name and picture arrive through callbacks; until the name arrives, the name text
            // keeps whatever it showed before.
            FbService.instance.GetFirstLastName(fbId, HandleFirstLastNameCallback);

            FbService.instance.GetProfilePicture(fbId, HandlePictureCallback);

            PlayerData = playerData;

            IsActivePlayer = isActivePlayer;
			
			// The share button is hidden on the active player's own row; the button reference may
			// be unassigned, so it is null-checked.
			if (IsActivePlayer && m_shareButton != null)
            {
                m_shareButton.SetActive(false);
            }

            // HANDLE CROWNS
            if (numberOfCrowns > 0)
            {
                // Each crown-related reference is optional and checked on its own, so a prefab can
                // omit any of them.
                if (m_crownObject)
                {
                    m_crownObject.SetActive(true);
                }
                if (m_numberOfCrowns)
                {
                    m_numberOfCrowns.text = numberOfCrowns.ToString();
                }
                if (m_crownTextButton)
                {
                    m_crownTextButton.gameObject.SetActive(true);
                }
                if (m_rankAnimator)
                {
                    // The rank animator's "Small" flag is true exactly when crowns are shown.
                    m_rankAnimator.SetBool("Small", true);
                }
            }
            else
            {
                if (m_crownObject)
                {
                    m_crownObject.SetActive(false);
                }
                if (m_numberOfCrowns)
                {
                    m_numberOfCrowns.text = string.Empty;
                }
                if (m_crownTextButton)
                {
                    m_crownTextButton.gameObject.SetActive(false);
                }
                if (m_rankAnimator)
                {
                    m_rankAnimator.SetBool("Small", false);
                }
            }
        }

        /// <summary>
        /// Medal images are cleared first, then at most one is shown for ranks 1 to 3; for example
        /// rank 4 shows only the number.
        /// </summary>
        public void UpdateRank(int playerRank)
        {
            m_firstPlace.gameObject.SetActive(false);
            m_secondPlace.gameObject.SetActive(false);
            m_thirdPlace.gameObject.SetActive(false);
            PlayerRank = playerRank;
            m_playerRank.text = PlayerRank.ToString();
            switch (PlayerRank)
            {
                case 1:
                    m_firstPlace.gameObject.SetActive(true);
                    break;
                case 2:
                    m_secondPlace.gameObject.SetActive(true);
                    break;
                case 3:
                    m_thirdPlace.gameObject.SetActive(true);
                    break;
            }
        }

        string FacebookId
        {
            get { return m_facebookId; }
            set { m_facebookId = value; }
        }

        /// <summary>
        /// Turns the returned texture into a sprite covering the whole image with a centred pivot;
        /// a null texture or a missing image target stops early after logging.
        /// </summary>
        void HandlePictureCallback(string s, Texture2D image)
        {
            if (image == null || m_playerImage == null)
            {
                LogIt.Error(this, "null image or m_playerImage");

                return;
            }

            if (image.width <= 0 || image.height <= 0)
            {
                LogIt.Error(this, "unexpected negative width or height");
            }

            Rect r = new Rect(0, 0, image.width, image.height);
            Vector2 center = new Vector2(0.5f, 0.5f);
            var playerSprite = Sprite.Create(image, r, center);
            if (playerSprite == null)
            {
                LogIt.Error(this, "null playerSprite");

                return;
            }

            try
            {
                m_playerImage.sprite = playerSprite;
            }
            catch (NullReferenceException)
            {
                LogIt.Error(this, "Caught a NullReferenceException from setting a sprite.");
            }
        }

        void HandleUsernameCallback(string name)
        {
            if (m_playerName != null)
            {
                m_playerName.text = name;
            }
        }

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
                // Example: "Ann","Lee" gives "Ann L."; "Ann","L" gives "Ann L".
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

        SmurfsPlayerData PlayerData
        {
            get { return m_playerData; }
            set { m_playerData = value; }
        }

        bool IsActivePlayer
        {
            get { return m_isActivePlayer; }
            set { m_isActivePlayer = value; }
        }

        /// <summary>
        /// Clicking the active player's own name does nothing.
        /// </summary>
        void HandleNameButtonClicked()
        {
            if (!IsActivePlayer)
            {
                if (OpenSecondLeaderBoardPopupEvent != null)
                {
                    // Sends the name text currently shown, which may still be the earlier text if
                    // the name callback has not arrived yet.
                    OpenSecondLeaderBoardPopupEvent(LeaderboardUserInfoData.GetInstance(this.FacebookId, m_playerName.text, this.PlayerRank, this.PlayerLevel));
                }
            }
        }

        /// <summary>
        /// A null other, or one whose transform is null, sorts first and this item after it.
        /// Otherwise a lower rank sorts first; for example, this rank 1 against other rank 3
        /// returns -1.
        /// </summary>
        public int CompareTo(LeaderboardItem other)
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
