/*
 * Shows one leaderboard entry's name, rank, level and Facebook profile picture, all taken from the
 * LeaderboardUserInfoData passed to Init. The heart button sends that friend a life, but only if
 * FbService allows it, and then sends a HeartSent notification. The home button raises
 * OpenCollectionFriendsEvent with the same data. Both listeners are added at intro start and
 * removed at outro start, so the buttons respond only while the popup is showing. Init must run
 * first, because both handlers read PlayerData.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfsLeaderboardUserInfoPopup : ClosePopup
    {
        public event Action<LeaderboardUserInfoData> OpenCollectionFriendsEvent;

        [SerializeField]
        private Text m_userName = null;

        [SerializeField]
        private Text m_userRank = null;

        [SerializeField]
        private Image m_userFBSprite = null;

        [SerializeField]
        private Text m_userLevel = null;

        [SerializeField]
        private Button m_heartButton = null;

        [SerializeField]
        private Button m_homeButton = null;

        private LeaderboardUserInfoData PlayerData { get; set; }

        public void Init(LeaderboardUserInfoData data)
        {
            PlayerData = data;
            m_userName.text = PlayerData.FbUserName;
            m_userRank.text = PlayerData.Rank.ToString();
            m_userLevel.text = PlayerData.Level.ToString();
            // The picture arrives later through HandlePictureCallback. Until then, the image keeps
            // whatever sprite it already had.
            FbService.instance.GetProfilePicture(PlayerData.FacebookId, HandlePictureCallback);
        }

        protected override void OnIntroStart()
        {
            m_heartButton.onClick.AddListener(HandleHeartButtonClick);
            m_homeButton.onClick.AddListener(HandleHomeButtonClick);
            base.OnIntroStart();
        }

        protected override void OnOutroStart()
        {
            m_heartButton.onClick.RemoveListener(HandleHeartButtonClick);
            m_homeButton.onClick.RemoveListener(HandleHomeButtonClick);
            base.OnOutroStart();
        }

        private void HandleHeartButtonClick()
        {
            // Does nothing when FbService refuses a life for this friend.
            if (FbService.instance.CanSendLifeToFriend(PlayerData.FacebookId))
            {
                // The heart request goes out before the TransactionalManager check, so a missing
                // manager skips only the notification.
                FbService.instance.SendHeartsToListOfFriends(new List<string>(new[] { PlayerData.FacebookId }), HandleHeartsSendToFriends);
                if (TransactionalManager.instance == null)
                {
                    LogIt.Error(this, "null TransactionalManager");
                    return;
                }
                TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.HeartSent,
                        new List<string>() { PlayerData.FacebookId }, null);
            }
        }

        private void HandleHomeButtonClick()
        {
            if (OpenCollectionFriendsEvent != null)
            {
                OpenCollectionFriendsEvent(PlayerData);
            }
        }

        private void HandlePictureCallback(string s, Texture2D image)
        {
            if (image != null)
            {
                // Builds a sprite covering the whole texture with a centred pivot. A null image
                // leaves the current sprite unchanged.
                m_userFBSprite.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
        }

        private void HandleHeartsSendToFriends(IAppRequestResult result)
        {
            LogIt.Log("Heart sent. error = (" + result.Error + ")");
        }
    }
}
