using System;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>Facebook, leaderboards and mail of the Collection scene, over a launched program and the stand-in
    /// servers (the sign-in service refuses every login).</summary>
    public class SocialTests : MetaTest
    {
        readonly Servers.StandInServers m_servers;

        public SocialTests()
        {
            ResetStatic(typeof(FacebookConnectAction), "_sHasLoadedFromTitle");
            GameResources("PopupSettings.json", "{\"m_popupConfigs\":[{\"Key\":\"FacebookConnectPopup\",\"ResourcePath\":\"Popups/Connect\"}]}",
                "Popups/Connect.json", "{\"active\":false,\"components\":[{\"$type\":\"UnityEngine.CanvasGroup\"},{\"$type\":\"QuameVio.BubbleShooter.ConfirmCancelPopup\"}]}");
            UseCdnIdentifier();
            CdnFolder();
            m_servers = Servers();
            Launch();
            FbService.instance.InitService(); // as the title's Facebook button does
        }

        public override void Dispose()
        {
            m_servers.Dispose();
            base.Dispose();
        }

        [Fact]
        public void TheFacebookPromptOpensOncePerRunAndARefusedLoginClosesItWithNoIdOrReward()
        {
            UpdateRemoteSettings(("FBCONNECT_INITIAL_COLLECTION_LOAD", new[] { "value", "1" }));
            Player.highestLevelCompletedIndex = 2;
            int coins = Player.GetCoins();
            var popup = Wire(NewPopupService.Instance.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup")); // as its prefab holds it
            var fsm = CollectionFsm();
            var connect = new FacebookConnectAction();
            Enter(fsm, connect);
            Assert.True(popup.isOn);
            PlayerLoop.RunUntil(() => false, 5);

            Get<Button>(popup, "confirmButton").onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => connect.Finished, 30));
            Assert.False(popup.isOn);
            Assert.False(FbService.instance.IsLoggedIn);
            Assert.True(string.IsNullOrEmpty(Player.facebookId));
            Assert.Equal(coins, Player.GetCoins());
            Assert.False(Player.earnedFacebookIncent);

            var again = new FacebookConnectAction();
            Enter(fsm, again);
            Assert.True(again.Finished);
        }

        [Fact]
        public void TheFacebookBadgeWaitsForTheSaleButtonAndItsRefusedLoginGivesItsButtonBack()
        {
            Player.highestLevelCompletedIndex = 2;
            Wired<IamSaleButton>("SaleButton");
            var badge = SceneObject<FacebookBadge>("FacebookBadge");
            var button = new GameObject("Login", typeof(RectTransform)).AddComponent<Button>();
            button.transform.SetParent(badge.transform, false);
            PlayerLoop.RunUntil(() => false, 5);
            Assert.NotNull(Get<FacebookLoginFlowController>(badge, "m_facebookLoginFlowController"));

            badge.OnLoginClicked();
            Assert.False(button.interactable);
            Assert.True(PlayerLoop.RunUntil(() => button.interactable, 30));
            Assert.True(badge.gameObject.activeSelf);
            Assert.True(string.IsNullOrEmpty(Player.facebookId));
        }
    }
}
