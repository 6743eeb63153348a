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
            // The static flag would otherwise carry over from an earlier test and suppress the
            // once-per-run prompt.
            ResetStatic(typeof(FacebookConnectAction), "_sHasLoadedFromTitle");
            // The French push text is appended so the push test can check the localized message.
            ResourcesFolder("Localization.csv", System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Localization.csv")).TrimEnd()
                    + "\nPUSH_PassedLevel,{name} passed you on level {level}!,{name} vous a dépassé au niveau {level} !,,,,,,\n");
            UseCdnIdentifier();
            var now = DateTime.UtcNow;
            // The only challenge runs from yesterday to tomorrow, in the list's date format, so it
            // is active.
            CdnFolder("ChallengeList.json", "{\"data\":[{\"ID\":\"current\",\"missionType\":0,\"MinVersion\":\"1.0.0\",\"numberOfPlayersToGetCrown\":100,\"startDateTime\":\""
                + now.AddDays(-1).ToString("MM-dd-yyyy HH:mm:ss") + "\",\"endDateTime\":\"" + now.AddDays(1).ToString("MM-dd-yyyy HH:mm:ss") + "\",\"rewards\":[]}]}");
            m_servers = Servers();
            Launch();
            FbService.instance.InitService(); // as the title's Facebook button does
        }

        public override void Dispose()
        {
            // The servers go first so nothing in base teardown reaches them.
            m_servers.Dispose();
            base.Dispose();
        }

        [Fact]
        public void TheFacebookPromptOpensOncePerRunAndARefusedLoginClosesItWithNoIdOrReward()
        {
            UpdateRemoteSettings(("FBCONNECT_INITIAL_COLLECTION_LOAD", new[] { "value", "1" }));
            Player.highestLevelCompletedIndex = 2;
            int coins = Player.GetCoins();
            var popup = NewPopupService.Instance.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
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
            // The prompt opens once per run, so a second entry finishes at once without showing
            // it.
            Enter(fsm, again);
            Assert.True(again.Finished);
        }

        [Fact]
        public void ANoInternetEventOpensItsPopupWhoseCloseButtonClosesItAndCallsBack()
        {
            bool closed = false;
            NetworkServiceErrorHandler.CallGenericNoInternetEvent(() => closed = true); // as the challenge leaderboard does when its scores fail
            var popup = NewPopupService.Instance.GetPopup<ClosePopup>("FbNoInternetPopup");
            Assert.True(popup.isOn);
            PlayerLoop.RunUntil(() => false, 3);
            Get<Button>(popup, "closeButton").onClick.Invoke();
            Assert.True(closed);
            Assert.False(popup.isOn);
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

            // The login button stays locked while the login runs and is given back once the login
            // is refused.
            badge.OnLoginClicked();
            Assert.False(button.interactable);
            Assert.True(PlayerLoop.RunUntil(() => button.interactable, 30));
            Assert.True(badge.gameObject.activeSelf);
            Assert.True(string.IsNullOrEmpty(Player.facebookId));
        }

        [Fact]
        public void TheChallengeLeaderboardShowsTheTopHundredOfTheCheatsPlayersAndThePlayersOwnRankBelow()
        {
            bool synced = false;
            // The sync registers the player with the server before the challenge scores are read.
            SmurfsSaveService.Instance.SyncPlayerData(ok => synced = ok); // as the title screen does
            RunDownloads();
            Assert.True(PlayerLoop.RunUntil(() => synced, 20));
            Player.highestLevelCompletedIndex = MaxPlayableLevel.MaxLevelNumber - 1;
            ChallengeManager.CheckWhichChallengeIsActive();
            var challenge = ChallengeManager.GetCurrentChallengeState();
            challenge.progress = 40;
            ChallengeManager.SaveChallengeProgress(challenge);

            new GameObject("Cheats").AddComponent<AddPlayersInChallengeCheat>().AddPlayers();
            PlayerLoop.RunUntil(() => false, 260);

            var popup = NewPopupService.Instance.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");
            popup.InitPopup(challenge, Player.playerId, false);
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
            var play = Get<Button>(popup, "m_playButton");
            Assert.True(PlayerLoop.RunUntil(() => play.interactable, 30));

            var rows = Get<Transform>(Get<HeftysChallengeLeaderboard>(popup, "m_heftysLeaderboard"), "m_content").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<HeftysLeaderboardItem>()).ToList();
            // There are 100 top rows plus the player's own row below them. The player's score of
            // 40 ranks 204th.
            Assert.Equal(101, rows.Count);
            Assert.Equal("1", Get<Text>(rows[0], "m_playerRank").text);
            Assert.Equal("204", Get<Text>(rows[100], "m_playerRank").text);
            Assert.Equal("40", Get<Text>(rows[100], "m_playerScore").text);
        }

        [Fact]
        public void FriendPushesWaitForTheRefusedLoginAndANotifierPostsItsFriendsTextToThePushServiceForAnIdOfAPlatform()
        {
            var console = Console.Out;
            var log = new System.IO.StringWriter();
            Console.SetOut(log);
            try
            {
                TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.PassedFriend); // as a won level does
                PlayerLoop.RunUntil(() => false, 10);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<TransactionalNotification>());

                // a notifier, as the manager makes one for each id of a friend
                foreach (var id in new[] { "android:friend-1", "web:friend-2" })
                    new GameObject().AddComponent<TransactionalNotification>().SendPassedFriend(id, "French", "Ana", 13);
                new GameObject().AddComponent<TransactionalNotification>().SendNewSmurf("android:friend-3", null, "Ana", "Baker"); // a text the game lacks
                Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectsOfType<TransactionalNotification>().Length == 0, 60));
            }
            finally
            {
                Console.SetOut(console);
            }
            // Only the android id is pushed, in French. The web id and the new-character text
            // missing from the game send nothing.
            Assert.Equal(new[] { "[push] push to user friend-1 (key YOUR_ANDROID_PASSED_FRIEND_PUSH_KEY): Ana vous a dépassé au niveau 13 !" },
                log.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[push] push")));
        }

        [Fact]
        public void AButtonWaitsForTheCloudSyncAtMostFiveSecondsAndIsFreeOnceItHasSucceeded()
        {
            Button Locked(string name)
            {
                var button = Wired<Button>(name);
                Wired<CloudSaveSyncButtonLock>(name + "Lock", "m_buttonLocker", Wired<ButtonLocker>(name + "Locker", "m_button", button));
                PlayerLoop.Frame();
                return button;
            }
            var early = Locked("Early");
            Assert.False(early.interactable);
            // The lock waits for the sync no longer than five seconds of frames, then frees the
            // button.
            Assert.False(PlayerLoop.RunUntil(() => early.interactable, 5 * 60 - 5));
            Assert.True(PlayerLoop.RunUntil(() => early.interactable, 10));

            var waiting = Locked("Waiting");
            SmurfsSaveService.Instance.SyncPlayerData(ok => { }); // as the title screen does
            Assert.True(PlayerLoop.RunUntil(() => SmurfsSaveService.cloudSyncSuccessful, 4 * 60));
            Assert.True(waiting.interactable);
            // After a successful sync a newly made lock frees its button at once.
            Assert.True(Locked("Late").interactable);
        }

        [Fact]
        public void SelectingAllFriendsInTheSendLivesPopupThenDeselectingOneSendsAHeartOnlyToTheOthers()
        {
            FbService.instance.Friends["ana"] = "Ana"; // the friends a login reads (the stand-in refuses logins)
            FbService.instance.Friends["bo"] = "Bo";
            var popup = NewPopupService.Instance.GetPopup<SendLivesPopup>("SendLivesPopup");
            VillageTests.Hud(Placemat()).OpenSendLivesPopup();
            PlayerLoop.Frame();
            var items = Get<GridLayoutGroup>(popup, "m_sendLivesGrid").GetComponentsInChildren<SendLivesItem>();
            foreach (var item in items) // each item's toggle calls it back, as the item prefab wires it
                Get<Toggle>(item, "m_toggleItem").onValueChanged.AddListener(item.HandleToggleClicked);

            // Select all checks both friends, then Ana is unchecked.
            Get<Toggle>(popup, "m_selectAllToggle").isOn = true;
            Get<Toggle>(items.Single(i => Get<Text>(i, "m_playerName").text == "Ana"), "m_toggleItem").isOn = false;
            popup.HandleSendLivesButtonClick(); // as the Send button does
            Assert.True(FbService.instance.CanSendLifeToFriend("ana"));
            // Only Bo was sent a heart, so only Bo can no longer be sent one.
            Assert.False(FbService.instance.CanSendLifeToFriend("bo"));
        }

        [Fact]
        public void TheFriendsLeaderboardShowsThePlayersHouseStackAndWithTheLoginRefusedAsksToConnect()
        {
            Player.highestLevelCompletedIndex = 7; // 8 levels: 4 of the 9 shipped characters
            var house = Wired<HouseStack>("You");
            GameObject connect = new GameObject("Connect"), friends = new GameObject("Friends");
            Wired<LeaderboardController>("Leaderboard", "m_houseStack", house, "m_smurfDatabase", SmurfDatabase.Instance,
                "m_connectToFacebookParent", connect.transform, "m_blockedParent", friends.transform);
            PlayerLoop.Frame();
            Assert.Equal(("You", "4"), (Get<Text>(house, "m_nameText").text, Get<Text>(house, "m_countText").text));
            // The blend is the share of characters unlocked: 4 of 9.
            Assert.Equal(4f / 9f, Get<Animator>(house, "m_animator").GetFloat("Blend"));
            Assert.True(connect.activeSelf);
            Assert.False(friends.activeSelf);
        }
    }
}
