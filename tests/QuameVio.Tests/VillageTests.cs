using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The Collection scene's HUD over its placemat: a rewarded NPC placed on it, its camera (pinch zoom,
    /// centring as play is tapped).</summary>
    public class VillageTests : MetaTest
    {
        readonly PlacematViewModel m_placemat;
        readonly ScrollRect m_scroll;
        readonly PlayMakerFSM m_fsm;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts the game with a fresh
        /// placemat and FSM.
        /// </summary>
        public VillageTests()
        {
            StartGame();
            m_placemat = Placemat();
            m_scroll = Get<ScrollRect>(m_placemat, "m_scrollRect");
            m_fsm = CollectionFsm("m_placematGrid", m_placemat);
        }

        static CoinCountHud CountHud()
        {
            var hud = Wired<CoinCountHud>("Count");
            Set(hud, "m_countText", hud.gameObject.AddComponent<UITextInteger>());
            return hud;
        }

        CollectionHudManager Hud(params object[] fieldThenValue) { return Hud(m_placemat, fieldThenValue); }

        /// <summary>The Collection HUD as the scene holds it, over the placemat and its scroll view.</summary>
        internal static CollectionHudManager Hud(PlacematViewModel placemat, params object[] fieldThenValue)
        {
            var scroll = Get<ScrollRect>(placemat, "m_scrollRect");
            var go = new GameObject("CollectionHud", typeof(RectTransform));
            // The object is inactive while its fields are wired, so the manager's Awake runs with
            // them set.
            go.SetActive(false);
            var fields = new List<object> { "m_coinCountPrefab", CountHud(), "m_berryCountPrefab", CountHud(), "m_heartCounter", Wired<QuameVio.ExampleProject.HeartCounter>("Hearts"),
                "m_playButtonHud", Wired<PlayButtonHud>("Play"), "m_heartService", new GameObject("HeartService").AddComponent<QuameVio.ExampleProject.HeartService>(),
                "m_placematViewModel", placemat, "m_placematScrollView", scroll, "m_placeNpcToPlacematSequence", Wired<PlaceNpcToPlacematSequence>("PlaceNpc") };
            fields.AddRange(fieldThenValue);
            var hud = Wire(go.AddComponent<CollectionHudManager>(), fields.ToArray());
            go.SetActive(true);
            return hud;
        }

        [Fact]
        public void ARewardedNpcFliesToTheFreeTileNearestTheScreenCentreJoinsTheLocationAndPastItsLimitGoesToTheInventoryTab()
        {
            // The baker holds tile (24,14), so the reward has to pick the next free tile nearest
            // the centre, which is (22,14).
            Populate(m_fsm, Npc("baker", "npc_baker", 24, 14));
            var panes = Wired<CollectionPanesController>("Panes");
            var hud = Hud("m_panesController", panes);
            var events = new List<(int, int, string)>();
            QuameVio.Lannodex.QuestEventBus.EventPublished += (id, amount, param) => events.Add((id, amount, param));
            int done = 0;
            var sequence = hud.placeNpcToPlacematSequence;
            sequence.SequenceDoneEvent += () => done++;
            SmurfDatabase.Instance.TryGetBasePlaceableData("deco_mushroom", out BasePlaceableData mushroom);

            var flying = Wired<CollectNpcAnimController>("Reward");
            sequence.StartSequence(m_placemat, panes, hud, mushroom, NpcType.DECORATION, flying);
            // The placemat cannot be scrolled while the sequence runs; scrolling comes back when
            // it is done.
            Assert.False(m_scroll.enabled);
            Assert.True(PlayerLoop.RunUntil(() => done == 1, 200));
            Assert.True(m_scroll.enabled);
            var placed = m_placemat.Model.Npcs.Single(n => n.npcId == "deco_mushroom");
            Assert.Equal("villageLocation", placed.location);
            Assert.Equal(new int2(22, 14), placed.tilePosition);
            Assert.StartsWith("deco_mushroom", placed.uniqueNpcId);
            // The flying reward lands at (−80, 0) and becomes the placed NPC's controller; no new
            // controller is made.
            Assert.InRange(Vector2.Distance(new Vector2(-80, 0), flying.transform.position), 0f, 0.01f);
            Assert.Same(flying, m_placemat.GetUniqueNpc(placed.uniqueNpcId).ExistingAnimController);
            // Placing a decoration publishes one placeDecoration quest event with its id and an
            // amount of 1.
            Assert.Equal(new[] { ((int)QuestType.placeDecoration, 1, "deco_mushroom") }, events);

            // 32 decorations on a 4-tile grid, 10 to a row, fill x 0 to 36 and y 0 to 12, taking
            // the location past its limit.
            Populate(m_fsm, Enumerable.Range(0, 32).Select(i => Npc("deco" + i, "deco_mushroom", (i % 10) * 4, (i / 10) * 4)).ToArray());
            flying = Wired<CollectNpcAnimController>("Reward");
            SmurfDatabase.Instance.TryGetBasePlaceableData("npc_painter", out BasePlaceableData painter);
            sequence.StartSequence(m_placemat, panes, hud, painter, NpcType.SMURF, flying);
            Assert.True(PlayerLoop.RunUntil(() => done == 2, 200));
            // An NPC with no room goes to the inventory. Its flying controller is destroyed, it
            // has no placemat NPC, and no further quest event is published.
            Assert.False(flying);
            Assert.Equal("INVENTORY", m_placemat.Model.Npcs.Single(n => n.uniqueNpcId == "npc_painter").location);
            Assert.Null(m_placemat.GetUniqueNpc("npc_painter"));
            Assert.Single(events);
        }

        public override void Dispose()
        {
            // Touches are shared input, so they are cleared and no finger carries into the next
            // test.
            Input.SetTouches();
            base.Dispose();
        }

        static void Pinch(float apart)
        {
            // Two moving touches centred on (540, 960) and apart pixels from each other; only the
            // spacing changes between calls.
            Input.SetTouches(new Touch { position = new Vector2(540 - apart / 2, 960), phase = TouchPhase.Moved }, new Touch { position = new Vector2(540 + apart / 2, 960), phase = TouchPhase.Moved });
            PlayerLoop.Frame();
        }

        [Fact]
        public void TwoFingersZoomThePlacematWithinItsLimitsButNotUnderAPopupAndTappingPlayHalvesTheZoomAndStartsCentringIt()
        {
            var content = Get<RectTransform>(m_placemat, "m_scaler");
            // Content of 2000 × 1200 in a 1000 × 600 viewport, so it can scroll on both axes.
            content.sizeDelta = new Vector2(2000, 1200);
            m_scroll.content = content;
            m_scroll.viewport = new GameObject("Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
            m_scroll.viewport.sizeDelta = new Vector2(1000, 600);
            var hud = Hud();
            var zoom = Wired<PinchToZoom>("Zoom", "m_transformToScale", content, "m_scrollRectToDisable", m_scroll, "m_collectionHudManager", hud, "m_targetScale", 1f);
            Wired<PlacematReturnToCenterOnGameplay>("Centre", "m_hudManager", hud, "m_scrollRect", m_scroll);
            var zooming = new List<bool>();
            zoom.Zooming += zooming.Add;

            Pinch(300);
            // Doubling the spacing raises the target from 1 to 1.2.
            Pinch(600);
            Assert.Equal(1.2f, zoom.targetScale, 3);
            // A wide spread is capped at the upper limit of 3.
            Pinch(3000);
            Assert.Equal(3f, zoom.targetScale);
            PlayerLoop.RunUntil(() => false, 30);
            // The shown scale eases toward the target, so after 30 frames it is between 2 and 3.
            Assert.InRange(content.localScale.x, 2f, 3f);
            Input.SetTouches();
            PlayerLoop.Frame();
            // Zooming is raised with true as the pinch starts and with false once the fingers
            // lift.
            Assert.Equal(new[] { true, false }, zooming);

            var popup = NewPopupService.Instance.GetPopup<ClosePopup>("FbNoInternetPopup");
            NewPopupService.Instance.OpenAndCloseOthers(popup);
            // While a popup is open, a pinch leaves the target at 3.
            Pinch(300);
            Pinch(100);
            Assert.Equal(3f, zoom.targetScale);
            NewPopupService.Instance.ClosePopup(popup);
            Input.SetTouches();
            PlayerLoop.RunUntil(() => NewPopupService.Instance.activePopup == null, 30);

            // The view is at the top-left corner.
            m_scroll.normalizedPosition = new Vector2(0, 1);
            Get<Button>(Get<PlayButtonHud>(hud, "m_playButtonHud"), "m_playButton").onClick.Invoke();
            // Tapping play halves the target from 3 to 1.5 and starts moving the view toward the
            // centre, so just after the tap it is only a little way off the corner.
            Assert.Equal(1.5f, zoom.targetScale);
            Assert.InRange(m_scroll.horizontalNormalizedPosition, 0.01f, 0.1f);
            Assert.InRange(m_scroll.verticalNormalizedPosition, 0.9f, 0.99f);
            PlayerLoop.Frame();
            Assert.Equal("SmurfsGameplay", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheCharacterCounterCountsTheCoinCharactersOfThePlacematsModelSavesTheCountAndATapOpensTheCharactersPaneWithThem()
        {
            // Three ids are unlocked, but deco_well is not counted, so the counter ends at 2.
            Player.unlockedNPCs = new List<string> { "npc_baker", "npc_painter", "deco_well" };
            Player.placematPositions.npcs = new NpcPlacematData[0]; // a record with no placemat yet
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var cell = Wired<NpcItemView>("Cell");
            cell.transform.SetParent(prefabs.transform, false);
            var characters = Wired<SmurfsPaneView>("Characters", "m_npcItemView", cell, "m_columnCount", 3, "m_cellSize", new Vector2(100, 100), "m_padding", new RectOffset());
            var cells = Get<ScrollRect>(characters, "scrollRect");
            cells.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
            cells.viewport = (RectTransform)new GameObject("Viewport", typeof(RectTransform)).transform;
            cells.viewport.sizeDelta = new Vector2(400, 400);
            cells.viewport.pivot = cells.content.pivot = new Vector2(0, 1); // the grid hangs from the top left
            var panes = Wired<CollectionPanesController>("Panes", "m_smurfsPaneView", characters);
            Set(panes, "m_collectionHudManager", Hud("m_panesController", panes, "m_smurfDatabase", SmurfDatabase.Instance));
            var presenter = Wired<PlacematPresenter>("OldPlacemat", "m_smurfDatabase", SmurfDatabase.Instance); // its model made from the unlocked characters
            var count = Wired<Text>("Count");
            var counter = Wired<NpcCounter>("Counter", "m_npcCountText", count, "m_placematPresenter", presenter, "m_collectionPanesController", panes);
            // The text reads 0 until the presenter's model is built a few frames later.
            Assert.Equal("0", count.text);
            Assert.True(PlayerLoop.RunUntil(() => count.text == "2", 5));
            // The count is also saved on the player record.
            Assert.Equal(2, Player.unlockedNpcCount);

            var popup = NewPopupService.Instance.GetPopup<ClosePopup>("FbNoInternetPopup");
            NewPopupService.Instance.OpenAndCloseOthers(popup);
            // A tap while a popup is open does not open the pane.
            counter.OnPointerClick(null);
            Assert.False(panes.IsPaneOpen);
            NewPopupService.Instance.ClosePopup(popup);
            PlayerLoop.RunUntil(() => NewPopupService.Instance.activePopup == null, 30);
            counter.OnPointerClick(null);
            Assert.True(panes.IsPaneOpen);
            Assert.Equal(new[] { "npc_baker", "npc_painter" }, cells.content.GetComponentsInChildren<NpcItemView>().Where(c => c.IsUnlocked).Select(c => c.NpcData.id).OrderBy(id => id));
        }

        /// <summary>Settings, then its About button, as a player opens the about screen; returns it once it is on.</summary>
        internal static AboutPopup OpenAboutFromSettings(CollectionHudManager hud)
        {
            var about = NewPopupService.Instance.GetPopup<AboutPopup>("AboutPopup");
            var settings = NewPopupService.Instance.GetPopup<SmurfSettingsPopup>("SettingsPopup");
            hud.OpenSettingsPopup();
            PlayerLoop.RunUntil(() => false, 5);
            settings.DispatchAboutButtonClicked();
            // About replaces settings, so settings is off by the time about is on.
            Assert.True(PlayerLoop.RunUntil(() => about.isOn && !settings.isOn, 30));
            return about;
        }

        [Fact]
        public void TheAboutScreenFromTheSettingsShowsTheAdsGraceLeftTogglesTheGridSwapsToTheABCheatScreenWhereAForcedGroupShowsAndBackAndReloadsTheCollection()
        {
            var hud = Hud();
            var about = NewPopupService.Instance.GetPopup<AboutPopup>("AboutPopup");
            var grid = Get<Button>(about, "m_collectionGridButton");
            var label = grid.GetComponentInChildren<Text>(true);
            // 93810.5 s is 1 d + 2 h + 3 min + 30.5 s; as time passes before display, the seconds
            // show as 30 or 29.
            Player.interstitialGracePeriodEndDate = System.DateTime.UtcNow.AddSeconds(93810.5);

            OpenAboutFromSettings(hud);
            Assert.Matches(@"^1d02h03m(29|30)s$", Get<Text>(about, "m_adsGracePeriod").text);
            grid.onClick.Invoke();
            // Each tap flips the grid toggle, and its label shows the new value.
            Assert.Equal("True", label.text);
            grid.onClick.Invoke();
            Assert.Equal("False", label.text);

            about.DispatchCloseEvent();
            Assert.True(PlayerLoop.RunUntil(() => !about.isOn && NewPopupService.Instance.activePopup == null, 30));
            // A grace end in the past shows the ads message instead of a time.
            Player.interstitialGracePeriodEndDate = System.DateTime.UtcNow.AddSeconds(-1);
            OpenAboutFromSettings(hud);
            Assert.Equal("Ads Should Be Shown", Get<Text>(about, "m_adsGracePeriod").text);

            var cheat = NewPopupService.Instance.GetPopup<ABTestingCheatPopup>("ABTestingCheatPopup");
            about.DispatchABTestingClicked();
            // The cheat screen replaces about rather than stacking on it; closing the cheat screen
            // brings about back.
            Assert.True(PlayerLoop.RunUntil(() => cheat.isOn && !cheat.isTransitioningIn && !about.gameObjectActive, 30));
            cheat.ForceFTUECohort("B");
            Assert.Equal("B", Get<Text>(cheat, "m_ftueForcedCohortText").text);
            cheat.DispatchCloseEvent();
            Assert.True(PlayerLoop.RunUntil(() => about.isOn && !cheat.gameObjectActive, 30));

            Get<Button>(about, "m_resetCollectionSceneButton").onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Collection", 30));
            Assert.False(about.isOn);
        }

        [Fact]
        public void TheShippedFirstMissionOpensAsTheNewMissionAndIsAcceptedAsItsPopupClosesThenALoggedOutPlayerWithFiveLevelsDoneIsAskedToConnectBeforeTheStateEnds()
        {
            var fsm = CollectionFsm("m_hud", Hud("m_mainMissionHud", Wired<MainMissionHud>("MissionHud", "m_missionService", MissionService.Instance)));
            var prompt = NewPopupService.Instance.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            // Index 4 means five levels done.
            Player.highestLevelCompletedIndex = 4;
            var action = new NewMissionPopupAction();
            Enter(fsm, action);
            var mission = Assert.IsType<MissionProgressPopup>(NewPopupService.Instance.activePopup);
            Assert.Equal(("Collect these to find Smurfette!", "0/3"), (Get<Text>(mission, "m_missionBlurbText").text, Get<Text>(mission, "m_firstItemProgressText").text));
            // The mission is not accepted while its popup is showing.
            Assert.Null(Player.currentMissionId);

            mission.DispatchCloseEvent();
            // Closing the popup accepts the mission; a logged-out player with five levels done is
            // then asked to connect.
            Assert.Equal("FindSmurfette", Player.currentMissionId);
            Assert.True(PlayerLoop.RunUntil(() => prompt.isOn && !mission.isOn, 30));
            // The FSM action stays unfinished until the prompt is closed.
            Assert.False(action.Finished);
            Get<Button>(prompt, "closeButton").onClick.Invoke();
            Assert.True(action.Finished);
            Assert.False(prompt.isOn);
        }

        [Fact]
        public void TheMissionPopupRefusedWhileAnotherPopupClosesOpensOnTheNextTry()
        {
            var hud = Hud("m_mainMissionHud", Wired<MainMissionHud>("MissionHud", "m_missionService", MissionService.Instance));
            var prompt = NewPopupService.Instance.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            NewPopupService.Instance.OpenAndCloseOthers(prompt);
            PlayerLoop.Frame();
            // Closing starts a transition. An open asked for during it is refused, not queued.
            NewPopupService.Instance.ClosePopup(prompt);
            hud.mainMissionHud.OpenMissionProgressPopup();
            Assert.Null(NewPopupService.Instance.activePopup);

            Assert.True(PlayerLoop.RunUntil(() => !NewPopupService.Instance.isTransitioning, 30));
            // Once the transition has ended, the same call opens the popup.
            hud.mainMissionHud.OpenMissionProgressPopup();
            Assert.IsType<MissionProgressPopup>(NewPopupService.Instance.activePopup);
        }

        [Fact]
        public void TheMailButtonOpensTheMailboxWithItsConnectPromptAndEscapeAsksWhetherToQuit()
        {
            var hud = Hud("m_panesController", Wired<CollectionPanesController>("Panes"));
            var popups = NewPopupService.Instance;
            PlayerLoop.Frame();
            Get<Button>(hud, "m_mailButton").onClick.Invoke();
            var mailbox = Assert.IsType<MailboxPopup>(popups.activePopup);
            // A player who has never connected sees the connect prompt inside the mailbox.
            Assert.True(PlayerLoop.RunUntil(() => Get<Transform>(mailbox, "m_hasNotConnectedToFacebookBeforeParent").gameObject.activeInHierarchy, 10));
            Get<Button>(mailbox, "closeButton").onClick.Invoke();
            Assert.Null(popups.activePopup);

            // The mailbox's close is let finish before Escape is pressed.
            PlayerLoop.RunUntil(() => false, 10);
            // Escape is held for one frame only.
            Input.SetKey(KeyCode.Escape, true);
            PlayerLoop.Frame();
            Input.SetKey(KeyCode.Escape, false);
            Assert.True(PlayerLoop.RunUntil(() => popups.activePopup is ExitPopup, 10));
            Get<Button>((ExitPopup)popups.activePopup, "closeButton").onClick.Invoke();
            Assert.Null(popups.activePopup);
        }

        [Fact]
        public void TheHeartsPlusOffersARefillAtItsPriceAndPlayWithoutHeartsSellsThemForCoins()
        {
            var hearts = new GameObject("HeartService").AddComponent<QuameVio.ExampleProject.HeartService>();
            var counter = Wired<QuameVio.ExampleProject.HeartCounter>("Hearts", "m_heartService", hearts, "m_textColorComponent", Wired<GradientColor>("Gradient"),
                "m_outlineComponent", Wired<BetterOutline>("Outline"));
            var hud = Hud("m_heartCounter", counter, "m_heartService", hearts);
            Wired<RewardedVideoAttachment>("VideoAttachment"); // the scene's
            var popups = NewPopupService.Instance;
            // With no hearts and 500 coins, plus offers a refill and play offers hearts for coins.
            Player.hearts = 0;
            SmurfInventory.AddCoins(500, CoinEffector.OTHER);

            Get<Button>(counter, "m_plusButton").onClick.Invoke();
            var refill = Assert.IsType<BuyHeartRefillPopup>(popups.activePopup);
            Assert.Equal(GameConstants.GetInt("HEART_COST").ToString(), Get<Text>(refill, "m_heartsCostText").text);
            Get<Button>(refill, "closeButton").onClick.Invoke();
            Assert.Null(popups.activePopup);

            Get<Button>(Get<PlayButtonHud>(hud, "m_playButtonHud"), "m_playButton").onClick.Invoke();
            var noHearts = Assert.IsType<NoHeartsPopup>(popups.activePopup);
            Assert.True(PlayerLoop.RunUntil(() => Get<Text>(noHearts, "m_playerCoinText").text == "500", 10));
            Get<Button>(noHearts, "confirmButton").onClick.Invoke();
            // Confirming pays HEART_COST in coins and fills the hearts to the maximum.
            Assert.Equal((500 - GameConstants.GetInt("HEART_COST"), hearts.maxHearts), (Player.GetCoins(), Player.hearts));
        }

        [Fact]
        public void ALockedDecorationsTabShowsItsTooltipAndOnceOpenTooFewBerriesForADecorationShowTheirs()
        {
            var decorations = Wired<DecorationsPaneView>("Decorations");
            var panes = Wired<CollectionPanesController>("Panes", "m_decorationsPaneView", decorations);
            Set(panes, "m_collectionHudManager", Hud("m_panesController", panes, "m_smurfDatabase", SmurfDatabase.Instance));
            var tips = QuameVio.ToolTips.ToolTipService.instance;

            // Until the berry decorations FTUE has been shown, the tab stays shut and shows its
            // locked tooltip instead.
            panes.HandleDecorationsTabClick();
            var locked = tips.GetToolTip<QuameVio.ToolTips.ToolTipText>("DecorationTabLockedText");
            Assert.Equal(("DecorationSubTabLocked_Text", true, false), (locked.toolTipText.id, locked.GetComponent<CanvasGroup>().alpha > 0.9f, panes.IsPaneOpen));

            Player.smurfberryDecorationsFTUEShown = true;
            panes.HandleDecorationsTabClick();
            Assert.True(panes.IsPaneOpen);
            decorations.ShowNotEnoughCurrency(Vector3.zero);
            var berries = tips.GetToolTip<QuameVio.ToolTips.ToolTipText>("NotEnoughSmurfberriesText");
            Assert.Equal(("ToolTip_Not_Enough_Smurfberries", true), (berries.toolTipText.id, berries.GetComponent<CanvasGroup>().alpha > 0.9f));
        }

        [Fact]
        public void TheRKeyReloadsTheCollection()
        {
            var controller = Wired<CollectionController>("CollectionController", "m_hud", Hud(), "m_collectionFSM", m_fsm, "m_challengeModeHUD", Wired<ChallengeModeHUD>("Challenge"));
            PlayerLoop.RunUntil(() => false, 3);
            // The FSM is running before R is pressed.
            Assert.True(m_fsm.enabled);
            Input.SetKey(KeyCode.R, true);
            PlayerLoop.Frame();
            Input.SetKey(KeyCode.R, false);
            Assert.True(PlayerLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Collection", 5));
            // The controller goes with the old scene when the collection reloads.
            Assert.False(controller);
        }
    }
}

namespace QuameVio.Tests
{
    /// <summary>Play tapped in the village once the levels need the decoration downloads, over a launched program and the
    /// stand-in CDN.</summary>
    public class PlayDownloadTests : MetaTest
    {
        readonly Servers.StandInServers m_servers;

        public PlayDownloadTests()
        {
            UseCdnIdentifier();
            // The three decoration bundles the CDN serves, each with its content.
            CdnFolder("cdn-decoration-thumbnails-2.3.Android", "1", "cdn-collection-object-prefab-models-2.3.Android", "2", "cdn-collection-bg-textures.Android", "3");
            m_servers = Servers();
            Launch();
        }

        public override void Dispose()
        {
            m_servers.Dispose();
            // UNITY_REACHABILITY applies to the whole process, so it is reset for later tests.
            Environment.SetEnvironmentVariable("UNITY_REACHABILITY", null);
            base.Dispose();
        }

        [Fact]
        public void PlayOnceLevelsNeedTheDecorationDownloadsAsksForAConnectionThenShowsTheirBarWhoseOkStartsTheLevel()
        {
            // At index 47 the levels need the decoration downloads.
            Player.highestLevelCompletedIndex = 47;
            var popups = NewPopupService.Instance;
            var connect = popups.GetPopup<ClosePopup>("ConnectToInternetPopup");
            var bar = popups.GetPopup<LoadingBarPopup>("LoadingBarPopup");
            var hud = VillageTests.Hud(Placemat());
            PlayerLoop.Frame();
            Assert.False(EssentialCDNFilesManager.AreAllFilesDownloaded); // the launch has only just asked for them

            Get<Button>(Get<PlayButtonHud>(hud, "m_playButtonHud"), "m_playButton").onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => connect.isOn && !popups.isTransitioning, 30));
            // With no connection, closing the connect popup opens it again.
            Environment.SetEnvironmentVariable("UNITY_REACHABILITY", "NotReachable");
            connect.DispatchCloseEvent();
            PlayerLoop.RunUntil(() => false, 30);
            Assert.Same(connect, popups.activePopup); // asked again while there is no connection
            Assert.False(bar.isOn);
            // Back online, the next close goes on to the loading bar.
            Environment.SetEnvironmentVariable("UNITY_REACHABILITY", null);
            connect.DispatchCloseEvent();

            Assert.True(PlayerLoop.RunUntil(() => bar.isOn && !popups.isTransitioning, 60));
            var ok = Get<Button>(bar, "m_okButton");
            var message = Get<Text>(bar, "m_messageText");
            Assert.StartsWith("Loading", message.text);
            Assert.True(PlayerLoop.RunUntil(() => message.text == "", 30)); // all in
            // The bar is full and OK is shown, but the scene does not change until OK is tapped.
            Assert.Equal((1f, true), (Get<ImageFillMeter>(bar, "m_loadingBarMeter").fillAmount, ok.gameObject.activeSelf));
            Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            ok.onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "SmurfsGameplay", 60));
        }
    }

    /// <summary>The Collection scene's decorations tab over the shipped catalogue and the CDN's NPC price test.</summary>
    public class DecorationsTabTests : MetaTest
    {
        /// <summary>A scroll view as the scene holds it: a viewport and the content it scrolls.</summary>
        static ScrollRect Scroll(string name, float width, float height)
        {
            var scroll = Wired<ScrollRect>(name);
            scroll.viewport = Rect("Viewport", scroll.transform);
            scroll.viewport.sizeDelta = new Vector2(width, height);
            scroll.content = Rect("Content", scroll.viewport);
            return scroll;
        }

        static RectTransform Rect(string name, Transform parent = null)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            return rect;
        }

        [Fact]
        public void TheDecorationsTabOpensForANewPlayerOnItsThemesNewDecorationPricedByTheNpcPriceTest()
        {
            UseCdnIdentifier();
            using (Servers())
            {
                Launch();
                RunDownloads();
                Player.highestLevelCompletedIndex = -1; // a new player back from the intro's level
                var themes = Scroll("Themes", 1000f, 400f);
                Rect("Page", themes.content);
                var group = Wired<DecorationItemsLocationGroupView>("Group", "m_slotPrefab", Rect("Slot"));
                var scroll = Scroll("Items", 1000f, 1600f);
                var pane = Wired<DecorationsPaneView>("Decorations", "m_themeIds", new[] { "villageTheme" }, "scrollRect", scroll, "m_scrollParent", scroll.content,
                    "m_themeScroll", Wired<PageButtonHorizontalScroll>("ThemeScroll", "m_scrollRect", themes), "m_decorationDetailView", Wired<DecorationDetailView>("Detail"),
                    "m_decorationItemsLocationGroupView", group, "m_npcItemView", Wired<NpcItemView>("Item"));
                bool loaded = false;
                pane.PaneLoadedEvent += () => loaded = true;
                PlayerLoop.Frame(); // the pane hides itself once awake; the panes controller shows it with its data
                pane.gameObject.SetActive(true);
                pane.SetData(SmurfDatabase.Instance, Placemat(), CollectionFsm());
                // One unseen decoration for the theme, and it is the mushroom.
                Assert.Equal((1, "deco_mushroom"), (pane.GetUnseenNpcCountForTheme("villageTheme"), pane.GetRecentlyUnlockedId("villageTheme")));
                // The mushroom's price of 40 comes from the NPC price test the CDN serves.
                Assert.Equal(40, pane.GetDecorationsForLocation("villageLocation").Single(d => d.decorationId == "deco_mushroom").npcItemPrice);
                Assert.True(PlayerLoop.RunUntil(() => loaded, 120), "the tab did not load");
            }
        }
    }
}
