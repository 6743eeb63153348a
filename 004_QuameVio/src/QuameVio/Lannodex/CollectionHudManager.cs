/*
 * Runs the collection screen's HUD as one Unity component: coin and berry counters, the play
 * button, heart purchasing, mailbox, leaderboard, settings, streak events and the Escape key.
 * Awake builds the counter HUDs and OnEnable subscribes to them, so both must run before Start
 * sets their values, fetches the inbox and sends the login notification. Most popups follow one
 * pattern: a method gets the popup by name from the popup service, subscribes handlers and opens
 * it, and a matching Close method removes the same handlers before closing. The shared state is
 * the static inbox, one Facebook login controller reused by five popups, and a few flags for the
 * free-heart and back-button flows.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Serialization;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using QuameVio.Purchasing;
using ZendeskSDK;
using WaitForEndOfFrame = UnityEngine.WaitForEndOfFrame;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Every serialized reference used without a null check must be set in the inspector. These
    /// include the heart service, counter prefabs and parents, heart counter, play button, mail
    /// button, badge objects, graphic raycaster and panes controller. Otherwise Awake, OnEnable or
    /// Start throws.
    /// </summary>
    public class CollectionHudManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so one inbox is shared by every instance and survives scene reloads.
        /// InitializeInbox creates it only while it is null. The mailbox handlers and badge code
        /// read it without checks and so depend on Start having run first.
        /// </summary>
        private static Inbox s_inbox;

        [SerializeField] private HeartService m_heartService;

        [SerializeField]
        private CoinCountHud m_coinCountPrefab;
        [SerializeField]
        private CoinCountHud m_berryCountPrefab;
        [SerializeField]
        private CoinFloatHud m_berryFloat;
        [SerializeField]
        private CoinFloatHud m_coinFloat;

        [SerializeField]
        private Transform m_coinCountParent;
        [SerializeField]
        private Transform m_berryCountParent;
        [SerializeField]
        private Transform m_floaterParent;

        [SerializeField]
        private HeartCounter m_heartCounter;

        [SerializeField]
        private PlayButtonHud m_playButtonHud;

        [SerializeField]
        private Button m_mailButton;

        [SerializeField]
        private GameObject m_mailboxBadgeObject;

        [SerializeField]
        private Text m_mailboxBadgeText;

        [SerializeField]
        private MissionGoalHud m_missionGoalHud;

        [SerializeField]
        private MissionCompleteHud m_missionCompleteHud;

        /// <summary>
        /// Cached in Awake so that UpdateMissionGoalHud and the mission goal popup can use it
        /// before Start runs.
        /// </summary>
        private MissionService m_missionService;

        public MissionGoalHud MissionGoalRef
        {
            get
            {
                return m_missionGoalHud;
            }
        }

        public MissionService MissionServiceRef
        {
            get
            {
                return m_missionService;
            }
        }

        /// <summary>
        /// Scene loaded by HandleOpenFriendsCollectionScreen after the chosen player's data is
        /// saved to prefs.
        /// </summary>
        [SerializeField]
        private string collectionFriendsSceneName = "CollectionFriend";

        [SerializeField]
        private SeasonalEventHUD m_seasonalEventHud;

        [SerializeField]
        private ChallengeModeHUD m_challengeModeHud;

        [SerializeField]
        private LannodexMinimapEventHUD m_minimapHud;

        [SerializeField]
        private MainMissionHud m_mainMissionHud;

        [SerializeField]
        private IconDatabase m_iconDatabase;

        [SerializeField]
        private SmurfDatabase m_smurfDatabase;
        public SeasonalEventHUD seasonalEventHud { get { return m_seasonalEventHud; } }
        public ChallengeModeHUD challengeModeHud { get { return m_challengeModeHud; } }
        public LannodexMinimapEventHUD minimapHud { get { return m_minimapHud; } }
        public MainMissionHud mainMissionHud { get { return m_mainMissionHud; } }
        /// <summary>
        /// Reads from the counter instantiated in Awake, so it throws a null reference if used
        /// before Awake has run.
        /// </summary>
        public Transform CoinIconTransformRef { get { return m_coinCountHud.GetIconTransform(); } }

        /// <summary>
        /// Raised by PlayLevel after the save and before BaseGameInitializer loads the gameplay
        /// scene, so listeners still run inside this scene.
        /// </summary>
        public event Action GoingToGameplayStarted;
        /// <summary>
        /// Raised by CloseStreakEventPopup after the popup has been closed.
        /// </summary>
        public event Action StreakEventPopupCloseAction;
        /// <summary>
        /// Raised by CloseStreakEventEndedPopup before it checks whether a new streak event should
        /// be shown.
        /// </summary>
        public event Action StreakEventEndedPopupCloseAction;

        public IconDatabase IconDB { get { return m_iconDatabase; } }
        public SmurfDatabase SmurfDB { get { return m_smurfDatabase; } }

        /// <summary>
        /// FormerlySerializedAs is Unity's attribute for keeping inspector values stored under the
        /// older field name, so renaming the field does not drop the assigned reference.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_smurfsPlacematGrid")]
        private PlacematViewModel m_placematViewModel;
        public PlacematViewModel PlacematViewModel { get { return m_placematViewModel; } }

        [SerializeField]
        private PlaceNpcToPlacematSequence m_placeNpcToPlacematSequence;

        public PlaceNpcToPlacematSequence placeNpcToPlacematSequence
        {
            get
            {
                return m_placeNpcToPlacematSequence;
            }
        }

        [SerializeField]
        private ScrollRect m_placematScrollView;

        [SerializeField]
        private CollectionPanesController m_panesController;
        public CollectionPanesController panesController { get { return m_panesController; } }

        [SerializeField]
        private StreakEventHUD m_streakEventHud;

        public StreakEventHUD StreakEventHudRef
        {
            get
            {
                return m_streakEventHud;
            }
        }

        /// <summary>
        /// Each of these three properties calls its singleton or constant lookup on every access,
        /// so no value is cached. A change to HEART_COST is therefore picked up the next time a
        /// price is read.
        /// </summary>
        private SmurfsSaveService saveService { get { return SmurfsSaveService.Instance; } }
        private IPopupService m_popupService { get { return NewPopupService.Instance; } }
        private int m_refillHeartCoinPrice { get { return GameConstants.GetInt("HEART_COST"); } }

        /// <summary>
        /// Created in Start and shared by the no-hearts, buy-refill, mailbox, leaderboard and
        /// settings popups. Each popup adds its own FinishEvent handler before StartFlow and
        /// removes it in its finish handler, which keeps one flow from calling another popup's
        /// handler.
        /// </summary>
        private FacebookLoginFlowController m_facebookLoginFlowController;
        /// <summary>
        /// Looks up the attachment in the scene on first use and caches it. Because Unity's null
        /// check treats a destroyed object as null, the lookup runs again if the cached one has
        /// been destroyed.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (m_rewardedVideoAttachment == null)
                {
                    m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }
        private RewardedVideoAttachment m_rewardedVideoAttachment;
        /// <summary>
        /// Set to true only in HandleGameplayRequested once hearts are available. Nothing here
        /// clears it, so it stays true for the rest of this instance's life.
        /// </summary>
        private bool m_isGameLaunching;

        /// <summary>
        /// False when no scroll view is assigned. HandleGameplayRequested refuses to start a level
        /// while this is false, so ModifyScrollInput(false) also blocks the play button.
        /// </summary>
        public bool IsScrollEnabled
        {
            get
            {
                return m_placematScrollView != null && m_placematScrollView.enabled;
            }
        }

        [SerializeField]
        private GraphicRaycaster m_graphicRaycaster;
        private bool m_isInteractable;

        /// <summary>
        /// The setter also enables or disables the GraphicRaycaster, so setting this to false stops
        /// all UI clicks under that canvas. It needs m_graphicRaycaster to be assigned.
        /// </summary>
        public bool isInteractable
        {
            get
            {
                return m_isInteractable;
            }
            set
            {
                m_isInteractable = value;
                m_graphicRaycaster.enabled = value;
            }
        }

        [SerializeField]
        private IamLocationSaleButton m_iamLocationSaleButton;
        public IamLocationSaleButton IamLocationSaleButtonRef { get { return m_iamLocationSaleButton; } }

        [SerializeField]
        private IamSaleButton m_iamSaleButton;
        public IamSaleButton IamSaleButtonRef { get { return m_iamSaleButton; } }

        public bool IsGameLaunching
        {
            get
            {
                return m_isGameLaunching;
            }
        }

        /// <summary>
        /// Replaced with a new controller each time a coin store flow starts. Only the most recent
        /// flow is referenced.
        /// </summary>
        private CoinStoreFlowController m_coinStoreFlowController;

        /// <summary>
        /// Set in OpenNoHeartsPopup only when an ad placement is ready. The cancel and confirm
        /// handlers read it to pick which analytics event to send.
        /// </summary>
        private bool wasOfferedFreeHeart;

        /// <summary>
        /// Instances created from the prefabs in Awake. The subscriptions and the Init calls in
        /// Start use these, not the prefab fields.
        /// </summary>
        private CoinCountHud m_coinCountHud;
        private CoinCountHud m_berryCountHud;

        /// <summary>
        /// Unity runs Awake before OnEnable, so the counter HUDs exist before OnEnable subscribes
        /// to their shop buttons. Setting isInteractable here also switches the raycaster on at
        /// start.
        /// </summary>
        private void Awake()
        {
            m_missionService = MissionService.Instance;
            isInteractable = true;
            m_coinCountHud = Instantiate(m_coinCountPrefab, m_coinCountParent, false);
            m_berryCountHud = Instantiate(m_berryCountPrefab, m_berryCountParent, false);
        }

        /// <summary>
        /// When the scene-change leaderboard pref is set, it is cleared first so the leaderboard
        /// opens only once, and opening is delayed by the coroutine.
        /// </summary>
        private void Start()
        {
            if (LeaderboardUserInfoData.PrefSetForSceneChange())
            {
                LeaderboardUserInfoData.ClearPrefForSceneChange();
                StartCoroutine(WaitThenOpenLeaderboard());
            }

            m_coinCountHud.Init(SmurfInventory.coinCount);
            m_berryCountHud.Init(SmurfInventory.smurfBerryCount);

            // Shows the level after the saved index plus one. Example: highestLevelCompletedIndex
            // 4 gives level 6, and HandleGameplayRequested later passes levelIndex 5 to the game.
            m_playButtonHud.level = saveService.playerData.highestLevelCompletedIndex + 2;

            m_facebookLoginFlowController = new FacebookLoginFlowController();

            if (m_missionGoalHud)
            {
                m_missionGoalHud.gameObject.SetActive(false);
            }

            // Hides the mission complete HUD until ShowMissionCompleteHud is called.
            HideMissionCompleteHud();

            // Creates the shared inbox if needed, shows the cached unread count at once, then
            // fetches and updates the badge again when the fetch completes.
            InitializeInbox();

			// Covers a user who was already logged in before this scene started. OnEnable's
			// LoginSuccessEvent subscription only catches logins that happen later.
			if (FbService.instance.IsLoggedIn)
			{
				HandleLoginSuccess();
			}
        }

        /// <summary>
        /// Guards ProcessBackButton so that repeated Escape presses during its two-frame wait start
        /// only one coroutine.
        /// </summary>
        private bool backButtonProcessing;
        
        /// <summary>
        /// Escape is polled every frame. On Android the system back button is reported as
        /// KeyCode.Escape.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                OnBackButton();
            }
        }

        /// <summary>
        /// Shows the goal HUD with a one-based level number when a next mission exists and hides it
        /// otherwise. Example: a next mission level index of 9 is shown as level 10. It uses
        /// m_missionGoalHud without a null check, unlike Start.
        /// </summary>
        public void UpdateMissionGoalHud()
        {
            bool hasNextMission = m_missionService.HasNextMission();

            if (hasNextMission)
            {
                int nextMissionLevelIndex = (int)m_missionService.GetNextMissionLevelIndex();
                int nextMissionLevelNumber = nextMissionLevelIndex + 1;

                m_missionGoalHud.gameObject.SetActive(true);
                m_missionGoalHud.SetUI(nextMissionLevelNumber, m_missionService.GetMissionRewardIcon());
            }
            else
            {
                m_missionGoalHud.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Removing and then adding the callback keeps repeated calls from stacking duplicate
        /// handlers on ClickEvent.
        /// </summary>
        public void ShowMissionCompleteHud(Action Callback)
        {
            if (m_missionCompleteHud)
            {
                m_missionCompleteHud.gameObject.SetActive(true);
                m_missionCompleteHud.ClickEvent -= Callback;
                m_missionCompleteHud.ClickEvent += Callback;
            }
        }

        public void HideMissionCompleteHud()
        {
            if (m_missionCompleteHud)
            {
                m_missionCompleteHud.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Each subscription here has a matching removal in OnDisable. Keep the two lists in step,
        /// or a disabled HUD will still get static inventory events.
        /// </summary>
        private void OnEnable()
        {
            m_coinCountHud.ShopButtonClickAction += HandleCoinShopRequested;
            m_berryCountHud.ShopButtonClickAction += HandleCoinConversionShop;

            // These are static events, so without the removal in OnDisable a destroyed HUD would
            // keep receiving coin and berry changes.
            SmurfInventory.CoinCountChanged += HandleCoinUpdate;
            SmurfInventory.SmurfBerryCountChanged += HandleBerryUpdate;

            m_heartCounter.PlusClickEvent += OnHeartCounterPlusClicked;
            m_playButtonHud.PlayGameplayRequested += HandleGameplayRequested;

            // The floaters push the final count into the counter HUDs when their animation
            // updates, which is why HandleCoinUpdate does not also set the count on positive
            // changes.
            if (m_berryFloat)
            {
                m_berryFloat.CoinFloatUpdate += m_berryCountHud.HandleNewCoinCount;
            }
            if (m_coinFloat)
            {
                m_coinFloat.CoinFloatUpdate += m_coinCountHud.HandleNewCoinCount;
            }

            if (m_streakEventHud)
            {
                m_streakEventHud.ClickEvent += OnStreakEventHudClicked;
            }

            if (m_missionGoalHud)
            {
                m_missionGoalHud.ClickEvent += OnMissionGoalHudClicked;
            }

            m_mailButton.onClick.AddListener(OnMailButtonClicked);

            // Fires HandleLoginSuccess for logins that finish while the screen is enabled.
            FbService.instance.LoginSuccessEvent += HandleLoginSuccess;
        }

        /// <summary>
        /// Mirrors OnEnable. Only the mail button is null-checked here, and the other serialized
        /// references are assumed to still exist.
        /// </summary>
        private void OnDisable()
        {
            m_coinCountHud.ShopButtonClickAction -= HandleCoinShopRequested;
            m_berryCountHud.ShopButtonClickAction -= HandleCoinConversionShop;

            SmurfInventory.CoinCountChanged -= HandleCoinUpdate;
            SmurfInventory.SmurfBerryCountChanged -= HandleBerryUpdate;

            m_heartCounter.PlusClickEvent -= OnHeartCounterPlusClicked;
            m_playButtonHud.PlayGameplayRequested -= HandleGameplayRequested;

            if (m_berryFloat)
            {
                m_berryFloat.CoinFloatUpdate -= m_berryCountHud.HandleNewCoinCount;
            }
            if (m_coinFloat)
            {
                m_coinFloat.CoinFloatUpdate -= m_coinCountHud.HandleNewCoinCount;
            }

            if (m_streakEventHud)
            {
                m_streakEventHud.ClickEvent -= OnStreakEventHudClicked;
            }

            if (m_missionGoalHud)
            {
                m_missionGoalHud.ClickEvent -= OnMissionGoalHudClicked;
            }

			FbService.instance.LoginSuccessEvent -= HandleLoginSuccess;

			if (m_mailButton)
            {
                m_mailButton.onClick.RemoveListener(OnMailButtonClicked);
            }
        }

        /// <summary>
        /// Asks TransactionalManager to send the NewFriendPlaying notification. It runs from Start
        /// when already logged in and on each later login success.
        /// </summary>
        private void HandleLoginSuccess()
        {
			TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.NewFriendPlaying, null, null);
		}

        private void OnMissionGoalHudClicked()
        {
            OpenMissionGoalPopup();
        }

        /// <summary>
        /// The displayed goal is the next mission's zero-based index plus one, and the same index
        /// is used to look up the NPC reward. OpenAndGoToFrontOfQueue puts the popup ahead of
        /// queued popups without closing them.
        /// </summary>
        private void OpenMissionGoalPopup()
        {
            int nextMissionLevelIndex = (int)m_missionService.GetNextMissionLevelIndex();
            int nextMissionLevelNumber = nextMissionLevelIndex + 1;

            MissionGoalPopup popup = m_popupService.GetPopup<MissionGoalPopup>("MissionGoalPopup");
            popup.SetGoalLevel(nextMissionLevelNumber);
            popup.SetRewardIcon(m_missionService.GetMissionRewardIcon());
            var npcReward = m_missionService.GetNpcRewardForMission(nextMissionLevelIndex);
            // The reward tooltip is enabled only when the reward NPC's type is not NpcType.SMURF.
            bool showToolTip = m_smurfDatabase.GetNpcType(npcReward) == NpcType.SMURF;
            popup.SetRewardToolTipEnabled(!showToolTip);

            popup.ConfirmEvent += OnMissionGoalPopupConfirmClicked;
            popup.CancelEvent += OnMissionGoalPopupCloseClicked;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// Closes the goal popup before requesting gameplay, so the play checks and any no-hearts
        /// popup run with the goal popup already gone.
        /// </summary>
        private void OnMissionGoalPopupConfirmClicked()
        {
            CloseMissionGoalPopup();
            HandleGameplayRequested();
        }

        private void OnMissionGoalPopupCloseClicked()
        {
            CloseMissionGoalPopup();
        }

        /// <summary>
        /// Gets the popup by the same name used to open it, so the handler removal reaches the same
        /// instance.
        /// </summary>
        private void CloseMissionGoalPopup()
        {
            MissionGoalPopup popup = m_popupService.GetPopup<MissionGoalPopup>("MissionGoalPopup");
            popup.ConfirmEvent -= OnMissionGoalPopupConfirmClicked;
            popup.CancelEvent -= OnMissionGoalPopupCloseClicked;
            m_popupService.ClosePopup(popup);
        }

        public void PlayCoinCollectAnim()
        {
            m_coinCountHud.PlayCoinCollectAnim();
        }

        private ConfirmPopup m_ftuePlayPopup;
        /// <summary>
        /// The popup's confirm goes straight to HandleGameplayRequested. That method removes this
        /// subscription once it gets past the lock, scroll, max-level and in-app message checks.
        /// </summary>
        public void OpenFTUEPlayButtonPopup()
        {
            m_ftuePlayPopup = m_popupService.GetPopup<ConfirmPopup>("PressPlayFTUE");
            m_ftuePlayPopup.ConfirmEvent += HandleGameplayRequested;

            m_popupService.OpenAndCloseOthers(m_ftuePlayPopup);
        }

        /// <summary>
        /// Does nothing while OTHER input is locked. It shows the generic no-internet error when
        /// there is no network or purchasing is disabled. Otherwise it starts the coin store at the
        /// Normal view.
        /// </summary>
        public void HandleCoinShopRequested()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.OTHER))
            {
                LogIt.Log(this, "Blocked coin shop because InputLocker.allowedInputs: " + InputLocker.allowedInputs);
                return;
            }

            bool hasNoInternet = Application.internetReachability == NetworkReachability.NotReachable;
            if (hasNoInternet || !PurchaseService.Instance.PurchaseEnabled())
            {
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                return;
            }

            m_coinStoreFlowController = new CoinStoreFlowController(panesController);
            m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.Normal);
        }

        /// <summary>
        /// Same as HandleCoinShopRequested except that it skips the InputLocker check.
        /// </summary>
        public void DeeplinkCoinShop()
        {
            bool hasNoInternet = Application.internetReachability == NetworkReachability.NotReachable;
            if (hasNoInternet || !PurchaseService.Instance.PurchaseEnabled())
            {
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                return;
            }

            m_coinStoreFlowController = new CoinStoreFlowController(panesController);
            m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.Normal);
        }

        /// <summary>
        /// Same checks as HandleCoinShopRequested, but the store opens at the CoinConversion view.
        /// </summary>
        public void HandleCoinConversionShop()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.OTHER))
            {
                LogIt.Log(this, "Blocked coin shop because InputLocker.allowedInputs: " + InputLocker.allowedInputs);
                return;
            }

            bool hasNoInternet = Application.internetReachability == NetworkReachability.NotReachable;
            if (hasNoInternet || !PurchaseService.Instance.PurchaseEnabled())
            {
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                return;
            }

            m_coinStoreFlowController = new CoinStoreFlowController(panesController);
            m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.CoinConversion);
        }


        /// <summary>
        /// Removing the close handler before adding it keeps repeated grants from stacking handlers
        /// on the shared popup.
        /// </summary>
        public void OpenBoosterGrantedPopup(BoosterType rewardType, int rewardAmount)
        {
            PurchaseSuccessPopup popup =
                m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            popup.CloseEvent -= CloseBoosterGrantedPopup;
            popup.CloseEvent += CloseBoosterGrantedPopup;
            popup.quantity = rewardAmount;
            popup.productIcon = m_iconDatabase.GetIcon(rewardType);
            m_popupService.OpenAndCloseOthers(popup);

            // The booster is added to the saved inventory after the popup opens. No save call is
            // made here.
            saveService.playerData.boosterInventory.Add(rewardType, rewardAmount);
        }

        private void CloseBoosterGrantedPopup()
        {
            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            popup.CloseEvent -= CloseBoosterGrantedPopup;
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Each call builds a new LowItemPurchaseFlow from the icon database, save service, popup
        /// service and panes controller, then hands the booster purchase to it.
        /// </summary>
        public void OpenPurchaseBoosterPopup(BoosterType boosterType, int quantity, int cost)
        {
            var lowItemPurchaseFlow = new LowItemPurchaseFlow(m_iconDatabase, saveService, m_popupService, panesController);
            lowItemPurchaseFlow.StartBoosterFlow(boosterType, quantity, cost);
        }

        /// <summary>
        /// Same flow object, started at the CoinConversion view.
        /// </summary>
        public void OpenCoinSmurfberryConversionPopup()
        {
            var lowItemPurchaseFlow = new LowItemPurchaseFlow(m_iconDatabase, saveService, m_popupService, panesController);
            lowItemPurchaseFlow.StartCoinSmurfberryConversionFlow(CoinStorePopupV2.ViewLocation.CoinConversion);
        }
        /// <summary>
        /// Same as OpenCoinSmurfberryConversionPopup but started at the Normal view.
        /// </summary>
        public void OpenNormalShopPopup()
        {
            var lowItemPurchaseFlow = new LowItemPurchaseFlow(m_iconDatabase, saveService, m_popupService, panesController);
            lowItemPurchaseFlow.StartCoinSmurfberryConversionFlow(CoinStorePopupV2.ViewLocation.Normal);
        }

        #region Play Button

        public void DisableMissionsPlayButton()
        {
            m_playButtonHud.DisableButton();
        }
        /// <summary>
        /// The checks run in order and each can stop the launch: the PLAY_LEVEL input lock, a
        /// disabled scroll view, a level past MaxPlayableLevel (coming-soon popup), and an in-app
        /// message that is not IDLE. Only after these does it use hearts, either launching the
        /// level or opening the no-hearts popup.
        /// </summary>
        public void HandleGameplayRequested()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL))
            {
                return;
            }

            if (!IsScrollEnabled)
            {
                return;
            }

            // Example: if MaxLevelNumber is 200 and the button shows level 201, the coming-soon
            // popup opens instead of a level. Removing and re-adding the close handler keeps it
            // from being subscribed twice.
            if (m_playButtonHud.level > MaxPlayableLevel.MaxLevelNumber)
            {
                m_comingSoonPopup = m_popupService.GetPopup<SmurfsComingSoonPopup>("ComingSoonPopup");
                m_comingSoonPopup.CloseEvent -= HandleCloseComingSoonEvent;
                m_comingSoonPopup.CloseEvent += HandleCloseComingSoonEvent;
                m_popupService.OpenAndCloseOthers(m_comingSoonPopup);
                return;
            }

            // Gameplay is not started until in-app messages report IDLE.
            if (Sony.IAM.InAppMessageStatus != Sony.IAMState.IDLE)
            {
                return;
            }

            // Drops the FTUE popup's link to this method so a later confirm on that reused popup
            // does not request gameplay again.
            if (m_ftuePlayPopup != null)
            {
                m_ftuePlayPopup.ConfirmEvent -= HandleGameplayRequested;
            }

            bool hasHearts = m_heartService.HasHearts;
            if (hasHearts)
            {
                m_isGameLaunching = true;
                // The game expects a zero-based index while the button holds a one-based number,
                // so 1 is subtracted. Example: button level 6 becomes levelIndex 5.
                BaseGameInitializer.SetLevelConfiguration("levelIndex", m_playButtonHud.level - 1);
                BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
                BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);

                // The level configuration is set before TryPlayLevel because PlayLevel may run
                // later, after a download flow finishes.
                TryPlayLevel();

                Sony.Analytics.Basic_Event("collection_play");
                Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.COLLECTION_GAME);
            }
            else
            {
                OpenNoHeartsPopup();
                Sony.Analytics.Basic_Event("collection_play_noHearts");
            }
        }

        /// <summary>
        /// Only a gain with floaters requested starts the float animation. The animation's
        /// CoinFloatUpdate, wired in OnEnable, then updates the counter. Zero or negative changes,
        /// or showFloaters false, set the counter at once. Example: delta 50 with floaters
        /// animates; delta -100 writes newValue straight away.
        /// </summary>
        private void HandleCoinUpdate(
            int deltaValue,
            int newValue,
            bool showFloaters,
            Vector3 worldPos)
        {
            if (deltaValue > 0 && showFloaters != false)
            {
                m_coinFloat.StartFloat(
                    deltaValue,
                    newValue,
                    m_floaterParent,
                    worldPos,
                    m_coinCountHud.GetIconTransform());
            }
            else
            {
                m_coinCountHud.HandleNewCoinCount(newValue);
            }
        }

        /// <summary>
        /// The same rule as HandleCoinUpdate, applied to the berry counter and berry floater.
        /// </summary>
        private void HandleBerryUpdate(
            int deltaValue,
            int newValue,
            bool showFloaters,
            Vector3 worldPos)
        {
            if (deltaValue > 0 && showFloaters != false)
            {
                m_berryFloat.StartFloat(
                    deltaValue,
                    newValue,
                    m_floaterParent,
                    worldPos,
                    m_berryCountHud.GetIconTransform());
            }
            else
            {
                m_berryCountHud.HandleNewCoinCount(newValue);
            }
        }

        /// <summary>
        /// Loads the next infinity level from saved progress. GetInfinityLevel takes
        /// infinityLevelsPlayed by ref, so it may update that saved list. A null result logs an
        /// error and stops before anything is saved.
        /// </summary>
        public void HandleHeftysChallengeGameplayRequested()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL))
            {
                return;
            }

            if (m_ftuePlayPopup != null)
            {
                m_ftuePlayPopup.ConfirmEvent -= HandleGameplayRequested;
            }

            var levelData = InfinityModeLevelDatabase.GetInfinityLevel(
                saveService.playerData.highestInfinityLevelCompleted,
                ref saveService.playerData.infinityLevelsPlayed,
                saveService.playerData.currentInfinityLevelInfo);

            if (levelData == null)
            {
                LogIt.Error("CollectionHudManager", "Infinity Leveldata is null");
                return;
            }

            // The loaded level info is stored and saved before the heart check, so it is kept even
            // when the player has no hearts.
            saveService.playerData.currentInfinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo;
            saveService.Save(false);

            bool hasHearts = m_heartService.HasHearts;
            if (hasHearts)
            {
                BaseGameInitializer.SetLevelConfiguration("isInfinity", true);
                BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
                // Infinity mode passes highestLevelCompletedIndex as levelIndex, not the play
                // button's level.
                BaseGameInitializer.SetLevelConfiguration("levelIndex", saveService.playerData.highestLevelCompletedIndex);
                TryPlayLevel();
            }
            else
            {
                OpenNoHeartsPopup();
                Sony.Analytics.Basic_Event("collection_play_noHearts");
            }

        }

        /// <summary>
        /// When decoration asset bundles are needed and the essential CDN files are not all
        /// downloaded, the download flow runs with PlayLevel as its callback. Otherwise the level
        /// starts at once.
        /// </summary>
        private void TryPlayLevel()
        {
            var downloadFlowController = new EssentialCDNFilesPopupFlowController();
            if (downloadFlowController.AreDecorationAssetBundlesRequired() && !EssentialCDNFilesManager.AreAllFilesDownloaded)
            {
                downloadFlowController.StartFlow(PlayLevel);
            }
            else
            {
                PlayLevel();
            }
        }

        private const string gameplaySceneName = "SmurfsGameplay";
        /// <summary>
        /// Saves first, with argument true, then clears the replay flag and raises
        /// GoingToGameplayStarted before loading the gameplay scene.
        /// </summary>
        private void PlayLevel()
        {
            saveService.Save(true);

            BaseGameInitializer.SetLevelConfiguration("replayLevel", false);
            GoingToGameplayStarted?.Invoke();
            BaseGameInitializer.PlayLevel(gameplaySceneName);

            Sony.Analytics.Basic_Event("collection_play");
        }

        private SmurfsComingSoonPopup m_comingSoonPopup;

        /// <summary>
        /// Unsubscribes before closing so the reused coming-soon popup does not call this method
        /// twice on its next close.
        /// </summary>
        private void HandleCloseComingSoonEvent()
        {
            m_comingSoonPopup.CloseEvent -= HandleCloseComingSoonEvent;
            m_popupService.ClosePopup(m_comingSoonPopup);
        }

        #endregion

        #region No Hearts popup

        /// <summary>
        /// Resets the ad flag, wires the popup's buttons and timer, and opens it over all others.
        /// The rewarded video is attached only when the OUTOFHEARTS placement is ready.
        /// CloseNoHeartsPopup undoes every one of these hooks.
        /// </summary>
        public void OpenNoHeartsPopup()
        {
            wasOfferedFreeHeart = false;

            NoHeartsPopup popup = m_popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            popup.FacebookButtonClickedEvent += OnFacebookConnectConfirmClicked_NoHeartsPopup;
            popup.ConfirmEvent += HandleNoHeartsConfirmHeartSale;
            popup.CancelEvent += HandleNoHeartsCancelEvent;
            // The popup calls PrettyHeartTime to show the countdown to the next heart. The
            // delegate is cleared on close.
            popup.prettyHeartTimerDelegate = PrettyHeartTime;
            popup.EarnedFacebookIncent = saveService.playerData.earnedFacebookIncent;
            m_popupService.OpenAndCloseOthers(popup);

            if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.OUTOFHEARTS))
            {
                wasOfferedFreeHeart = true;
                // A completed video is handled by the same confirm path as a coin purchase, with
                // isRewardingFreeHeart changing the outcome.
                rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatched;
                rewardedVideoAttachment.Attach(popup.attachPoint, Sony.AdLocation.OUTOFHEARTS, "HEART");
            }
        }

        /// <summary>
        /// Only a fully watched video sets the reward flag and grants a heart. A skipped video
        /// leaves the popup as it is.
        /// </summary>
        private void HandleRewardedVideoWatched(bool didCompleteVideo)
        {
            if (didCompleteVideo)
            {
                isRewardingFreeHeart = true;
                HandleNoHeartsConfirmHeartSale();
            }
        }

        /// <summary>
        /// Sends the declined-ad analytics event only when a video had been offered.
        /// </summary>
        private void HandleNoHeartsCancelEvent()
        {
            if (wasOfferedFreeHeart)
            {
                Sony.Analytics.Basic_Event("collection_freeHeartAd_declined");
            }

            CloseNoHeartsPopup();
        }

        /// <summary>
        /// Disables the popup while the login flow runs. OnFacebookLoginFlowFinished_NoHeartsPopup
        /// turns it back on.
        /// </summary>
        private void OnFacebookConnectConfirmClicked_NoHeartsPopup()
        {
            NoHeartsPopup popup = m_popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            popup.interactable = false;
            
            FacebookLoginFlowStart_NoHeartsPopup();
        }

        private void FacebookLoginFlowStart_NoHeartsPopup()
        {
            m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowFinished_NoHeartsPopup;
            m_facebookLoginFlowController.StartFlow();
        }

        /// <summary>
        /// The finish handler is removed first so that the shared login controller no longer calls
        /// it. After a successful login, the current scene is reloaded through LoadingScreen.
        /// </summary>
        private void OnFacebookLoginFlowFinished_NoHeartsPopup(FacebookLoginFlowController controller)
        {
            FacebookLoginFlowEnd_NoHeartsPopup();

            NoHeartsPopup popup = m_popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful)
            {
                CloseNoHeartsPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
        }

        private void FacebookLoginFlowEnd_NoHeartsPopup()
        {
            m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowFinished_NoHeartsPopup;
        }

        /// <summary>
        /// Detaches the rewarded video and removes its handler on every close, even when no video
        /// was attached.
        /// </summary>
        private void CloseNoHeartsPopup()
        {
            NoHeartsPopup popup = m_popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            popup.FacebookButtonClickedEvent -= OnFacebookConnectConfirmClicked_NoHeartsPopup;
            popup.ConfirmEvent -= HandleNoHeartsConfirmHeartSale;
            popup.CancelEvent -= HandleNoHeartsCancelEvent;
            popup.prettyHeartTimerDelegate = null;
            rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
            rewardedVideoAttachment.Detach();
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Set by HandleRewardedVideoWatched just before HandleNoHeartsConfirmHeartSale runs. That
        /// method turns it off again after granting the heart.
        /// </summary>
        private bool isRewardingFreeHeart;

        /// <summary>
        /// The popup is closed first, which also detaches the video. Then one of three things
        /// happens: too few coins and no video reward opens the coin store; otherwise coins buy a
        /// full refill, or a watched video adds a single heart. Example: HEART_COST 100 with 60
        /// coins and no video opens the store.
        /// </summary>
        private void HandleNoHeartsConfirmHeartSale()
        {
            if (wasOfferedFreeHeart)
            {
                Sony.Analytics.Basic_Event("collection_freeHeartAd_used");
            }

            CloseNoHeartsPopup();

            int heartRefillPrice = m_refillHeartCoinPrice;

            // The video reward skips the coin check, so a player with no coins still gets the free
            // heart.
            if ((SmurfInventory.coinCount < heartRefillPrice) && !isRewardingFreeHeart)
            {
                OpenCoinStorePopupForNoHearts();
                Sony.IAM.Request("iam.shop.noCoinsPopup");
            }
            else
            {
                if (!isRewardingFreeHeart)
                {
                    Sony.Analytics.Lives_Event(LifeEffector.PURCHASED, -1);
                    SmurfInventory.RemoveCoins(heartRefillPrice, CoinEffector.BUYHEARTS);
                    m_heartService.FillHearts();
                }
                else
                {
                    Sony.Analytics.Lives_Event(LifeEffector.VIDEO, -1);
                    OpenPurchaseSuccessPopup(BoosterType.ExtraHearts, 1);
                    m_heartService.AddHeart();
                    isRewardingFreeHeart = false;
                }

                // Saving happens only on the purchase and video branches. The store branch has
                // changed nothing to save.
                saveService.Save(false);
            }
        }

        private void OpenCoinStorePopupForNoHearts()
        {
            m_coinStoreFlowController = new CoinStoreFlowController(panesController);
            m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.Normal);
        }

        private void OpenCoinStorePopupForHeartRefill()
        {
            m_coinStoreFlowController = new CoinStoreFlowController(panesController);
            m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.Normal);
        }

        #endregion
        /// <summary>
        /// Returns "MAX" when the heart service has no time until the next heart. Otherwise it
        /// returns the remaining time formatted by ToPrettyString.
        /// </summary>
        private string PrettyHeartTime()
        {
            TimeSpan? timeUntilNextHeart = m_heartService.timeUntilNextHeart;
            return timeUntilNextHeart.HasValue ? m_heartService.timeUntilNextHeart.Value.ToPrettyString() : "MAX";
        }

        #region Heart Refill Status Popup
        /// <summary>
        /// The plus button on the heart counter shows the unlimited-hearts event popup while that
        /// mode is active. Otherwise it shows the refill purchase popup.
        /// </summary>
        private void OnHeartCounterPlusClicked()
        {
            if (m_heartService.isUnlimitedHeartsActive)
            {
                OpenUnlimitedHeartsEventPopup();
            }
            else
            {
                OpenBuyHeartRefillPopup();
            }
        }

        private void OpenUnlimitedHeartsEventPopup()
        {
            UnlimitedHeartsEventPopup popup = m_popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
            var currentEvent = UnlimitedHeartsEventManager.GetCurrentEvent();
            // Falls back to the "UH_EventDesc" localization id when no event is current.
            var message = currentEvent == null ? "UH_EventDesc" : currentEvent.messageLocalizationId;
            popup.Init(m_heartService, message);
            popup.ConfirmEvent += OnUnlimitedHeartsEventPopupConfirmClicked;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnUnlimitedHeartsEventPopupConfirmClicked()
        {
            CloseUnlimitedHeartsEventPopup();
        }

        private void CloseUnlimitedHeartsEventPopup()
        {
            UnlimitedHeartsEventPopup popup =
                m_popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
            popup.ConfirmEvent -= OnUnlimitedHeartsEventPopupConfirmClicked;
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Returns without doing anything while OTHER input is locked. The popup gets the current
        /// HEART_COST and the Facebook incentive flag before it opens over all others.
        /// </summary>
        private void OpenBuyHeartRefillPopup()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.OTHER))
            {
                return;
            }

            BuyHeartRefillPopup popup = m_popupService.GetPopup<BuyHeartRefillPopup>("BuyHeartRefillPopup");
            popup.FacebookButtonClickedEvent += OnFacebookConnectClicked_BuyHeartRefillPopup;
            popup.ConfirmEvent += AttemptBuyHearts;
            popup.RequestEvent += HandleHeartRefillRequestClicked;
            popup.SendEvent += HandleHeartRefillSendClicked;
            popup.AcceptEvent += HandleHeartRefillAcceptClicked;
            popup.CancelEvent += CloseBuyHeartRefillPopup;
            popup.UpdatePopupData(GameConstants.GetInt("HEART_COST"), saveService.playerData.earnedFacebookIncent);

            m_popupService.OpenAndCloseOthers(popup);
        }

        private void OnFacebookConnectClicked_BuyHeartRefillPopup()
        {
            BuyHeartRefillPopup popup = m_popupService.GetPopup<BuyHeartRefillPopup>("BuyHeartRefillPopup");
            popup.interactable = false;
            FacebookLoginFlowStart_BuyHeartRefillPopup();
        }

        private void FacebookLoginFlowStart_BuyHeartRefillPopup()
        {
            m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowFinished_BuyHeartRefillPopup;
            m_facebookLoginFlowController.StartFlow();
        }

        /// <summary>
        /// Same pattern as the no-hearts login flow: unsubscribe, make the popup clickable again,
        /// and on success close it and reload the current scene.
        /// </summary>
        private void OnFacebookLoginFlowFinished_BuyHeartRefillPopup(FacebookLoginFlowController controller)
        {
            FacebookLoginFlowEnd_BuyHeartRefillPopup();

            BuyHeartRefillPopup popup = m_popupService.GetPopup<BuyHeartRefillPopup>("BuyHeartRefillPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful)
            {
                CloseBuyHeartRefillPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
        }

        private void FacebookLoginFlowEnd_BuyHeartRefillPopup()
        {
            m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowFinished_BuyHeartRefillPopup;
        }

        private void CloseBuyHeartRefillPopup()
        {
            BuyHeartRefillPopup popup = m_popupService.GetPopup<BuyHeartRefillPopup>("BuyHeartRefillPopup");
            popup.FacebookButtonClickedEvent -= OnFacebookConnectClicked_BuyHeartRefillPopup;
            popup.AcceptEvent -= HandleHeartRefillAcceptClicked;
            popup.SendEvent -= HandleHeartRefillSendClicked;
            popup.RequestEvent -= HandleHeartRefillRequestClicked;
            popup.ConfirmEvent -= AttemptBuyHearts;
            popup.CancelEvent -= CloseBuyHeartRefillPopup;
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Stops early when saved hearts already reach the maximum. With enough coins it charges
        /// HEART_COST, adds hearts one at a time up to the maximum, saves, and shows the success
        /// popup with the count added. Otherwise it opens the coin store and leaves this popup
        /// open.
        /// </summary>
        private void AttemptBuyHearts()
        {
            if (saveService.playerData.hearts >= m_heartService.maxHearts)
            {
                LogIt.Log("Player already has max hearts. No need to refill");
                CloseBuyHeartRefillPopup();
                return;
            }

            int heartRefillPrice = GameConstants.GetInt("HEART_COST");

            if (SmurfInventory.coinCount >= heartRefillPrice)
            {
                SmurfInventory.RemoveCoins(heartRefillPrice, CoinEffector.BUYHEARTS);

                // Example: maxHearts 5 and heartsRemaining 2 gives Min(5, 3) = 3, so three
                // AddHeart calls are made and the popup shows 3.
                int heartsRefilled = Mathf.Min(m_heartService.maxHearts,  m_heartService.maxHearts - m_heartService.heartsRemaining);

                for (int i = 0; i < heartsRefilled; i++)
                {
                    m_heartService.AddHeart();
                }

                saveService.Save(false);

                CloseBuyHeartRefillPopup();
                OpenPurchaseSuccessPopup(BoosterType.ExtraHearts, heartsRefilled);
            }
            else
            {
                LogIt.Warn("Not enough coins! Need to show coin store popup!");
                OpenCoinStorePopupForHeartRefill();
            }
        }

        /// <summary>
        /// Asks friends for hearts only when logged in. Otherwise the click does nothing.
        /// </summary>
        private void HandleHeartRefillRequestClicked()
        {
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.AskFriendsForHearts();
            }
        }

        /// <summary>
        /// Closes the refill popup before opening the send-lives popup.
        /// </summary>
        private void HandleHeartRefillSendClicked()
        {
            CloseBuyHeartRefillPopup();
            OpenSendLivesPopup();
        }

        /// <summary>
        /// Opens the mailbox over the refill popup without closing it.
        /// </summary>
        private void HandleHeartRefillAcceptClicked()
        {
            OpenMailboxPopup();
        }
        #endregion

        #region Purchase Success Popup

        /// <summary>
        /// Each call adds another close handler, and ClosePurchaseSuccessPopup removes only one.
        /// Callers here include the free-heart video reward and AttemptBuyHearts.
        /// </summary>
        public void OpenPurchaseSuccessPopup(BoosterType boosterType, int quantityRewarded)
        {
            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            popup.CloseEvent += ClosePurchaseSuccessPopup;
            popup.quantity = quantityRewarded;
            popup.productIcon = m_iconDatabase.GetIcon(boosterType);
            m_popupService.OpenAndCloseOthers(popup);
        }

        private void ClosePurchaseSuccessPopup()
        {
            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            popup.CloseEvent -= ClosePurchaseSuccessPopup;
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Opens in front of the queue without closing other popups. Its close handler is removed
        /// in ClosePurchaseFailedPopup.
        /// </summary>
        public void OpenPurchaseFailedPopup()
        {
            ExtraClosePopup popup = m_popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
            popup.CloseEvent += HandleFailPopupCloseEvent;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void HandleFailPopupCloseEvent()
        {
            ClosePurchaseFailedPopup();

        }

        private void ClosePurchaseFailedPopup()
        {
            ExtraClosePopup popup = m_popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
            popup.CloseEvent -= HandleFailPopupCloseEvent;
            m_popupService.ClosePopup(popup);
        }
        #endregion

        #region Mailbox Popup
        /// <summary>
        /// When logged in with no network, only the no-internet error is shown. Logged-out users
        /// open the mailbox even offline.
        /// </summary>
        private void OnMailButtonClicked()
        {
            if (FbService.instance.IsLoggedIn && ShownNoInternetConnection())
            {
                // Do Nothing
            }
            else
            {
                OpenMailboxPopup();
            }
        }

        /// <summary>
        /// The popup gets the shared inbox and the Facebook incentive flag. CloseMailboxPopup
        /// removes all five handlers added here.
        /// </summary>
        public void OpenMailboxPopup()
        {
            MailboxPopup mailboxPopup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            mailboxPopup.Init(s_inbox, saveService.playerData.earnedFacebookIncent);
            mailboxPopup.CloseEvent += OnMailboxPopupCloseClicked;
            mailboxPopup.SendLivesClicked += OnMailboxPopupSendLivesClicked;
            mailboxPopup.FacebookClickEvent += OnMailboxPopupFacebookClicked;
            mailboxPopup.MailItemAcceptClickEvent += OnMailboxItemAcceptClicked;
            mailboxPopup.MailItemSendClickEvent += OnMailboxItemSendClicked;
            m_popupService.OpenAndGoToFrontOfQueue(mailboxPopup);

            Sony.Analytics.Basic_Event("collection_inboxOpened");
        }

        private void OnMailboxPopupCloseClicked()
        {
            CloseMailboxPopup();
        }

        private void OnMailboxPopupSendLivesClicked()
        {
            CloseMailboxPopup();
            OpenSendLivesPopup();
        }

        /// <summary>
        /// A logged-in user is logged out straight away. A logged-out user goes through the shared
        /// login flow with the popup disabled until it finishes.
        /// </summary>
        private void OnMailboxPopupFacebookClicked()
        {
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.LogOut();
            }
            else
            {
                MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
                popup.interactable = false;
                m_facebookLoginFlowController.FinishEvent += OnFacebookMailboxLoginFlowEnd;
                m_facebookLoginFlowController.StartFlow();
            }
        }

        /// <summary>
        /// This handler is not removed from FinishEvent here, so it stays on the shared login
        /// controller after the flow ends.
        /// </summary>
        private void OnFacebookMailboxLoginFlowEnd(FacebookLoginFlowController controller)
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful)
            {
                CloseMailboxPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>
        /// Accepting a heart while hearts are full returns early, so the message stays and nothing
        /// is recorded. Otherwise it adds one heart, records when hearts from that friend were
        /// received, lowers the static mailbox heart count, deletes the message and removes its
        /// row.
        /// </summary>
        private void OnMailboxItemAcceptClicked(MailItem mailItem)
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");

            if (m_heartService.heartsRemaining >= m_heartService.maxHearts)
            {
                return;
            }

            m_heartService.AddHeart();

            // Remember the time + 24 hours at which hearts were last received from this user.
            saveService.playerData.recentHeartsRecieved[mailItem.friendUserId] = DateTimeOffset.Now.AddDays(1);

            // HeartsInMailbox is static on MailboxPopup and is lowered by one for each accepted
            // heart.
            MailboxPopup.HeartsInMailbox -= 1;

            Sony.Analytics.Lives_Event(LifeEffector.RECEIVED, -1);
            s_inbox.DeleteMessage(mailItem.mailId);

            popup.RemoveMailItem(mailItem);
        }

        /// <summary>
        /// The popup stays disabled until the send request calls back, which keeps a second send
        /// from starting meanwhile.
        /// </summary>
        private void OnMailboxItemSendClicked(MailItem mailItem)
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            popup.interactable = false;

            List<string> friendId = new List<string>();
            friendId.Add(mailItem.friendUserId);

            FbService.instance.SendHeartsToListOfFriends(friendId,
                delegate (IAppRequestResult result) {
                    popup.interactable = true;

                    // The message is deleted only when the request returned no error and was not
                    // cancelled. On failure the row stays so the user can retry.
                    if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
                    {
                        s_inbox.DeleteMessage(mailItem.mailId);
                        popup.RemoveMailItem(mailItem);
                    }
                }
            );
        }

        /// <summary>
        /// Closing marks every inbox message as read and then recounts the badge, so the badge
        /// clears after any visit to the mailbox.
        /// </summary>
        private void CloseMailboxPopup()
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            popup.CloseEvent -= OnMailboxPopupCloseClicked;
            popup.SendLivesClicked -= OnMailboxPopupSendLivesClicked;
            popup.FacebookClickEvent -= OnMailboxPopupFacebookClicked;
            popup.MailItemAcceptClickEvent -= OnMailboxItemAcceptClicked;
            popup.MailItemSendClickEvent -= OnMailboxItemSendClicked;
            m_popupService.ClosePopup(popup);

            MarkInboxMessagesAsRead();
            UpdateMailboxBadge();

            Sony.Analytics.Basic_Event("collection_inboxClosed");
        }

        /// <summary>
        /// Iterates all messages returned by GetMessages, not only unread ones, and marks each one
        /// read by id.
        /// </summary>
        private void MarkInboxMessagesAsRead()
        {
            IEnumerable<Inbox.InboxMessage> unreadMessages = s_inbox.GetMessages();

            foreach (Inbox.InboxMessage msg in unreadMessages)
            {
                s_inbox.MarkMessageAsRead(msg.id);
            }
        }
        #endregion

        #region Send Lives Popup
        /// <summary>
        /// Adds a close handler each time it opens. CloseSendLivesPopup removes one.
        /// </summary>
        public void OpenSendLivesPopup()
        {
            SendLivesPopup popup = m_popupService.GetPopup<SendLivesPopup>("SendLivesPopup");
            popup.CloseEvent += OnSendLivesPopupCloseClicked;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }
        private void OnSendLivesPopupCloseClicked()
        {
            CloseSendLivesPopup();
        }

        private void CloseSendLivesPopup()
        {
            SendLivesPopup popup = m_popupService.GetPopup<SendLivesPopup>("SendLivesPopup");
            popup.CloseEvent -= OnSendLivesPopupCloseClicked;
            m_popupService.ClosePopup(popup);
        }
        #endregion
        #region Leaderboard Popup
        /// <summary>
        /// Returns at once for users not marked ThirteenOrOver under CoppaCompliance. Logged-in
        /// users with no network see only the no-internet error, and the analytics event is sent
        /// only when the popup opens.
        /// </summary>
        public void HandleLeaderboardButtonClicked()
        {
            if(!CoppaCompliance.ThirteenOrOver)
            {
                return;
            }

            if (FbService.instance.IsLoggedIn && ShownNoInternetConnection())
            {
                // Do Nothing
            }
            else
            {
                OpenLeaderboardPopup();
                Sony.Analytics.Basic_Event("collection_leaderboard");
            }
        }

        /// <summary>
        /// Does nothing when no streak event is active. A missing or non-positive time remaining
        /// opens the ended popup, and any positive time opens the progress popup.
        /// </summary>
        private void OnStreakEventHudClicked()
        {
            StreakEventData? streakEvent = StreakEventsManager.GetActiveEvent();

            if (streakEvent == null)
            {
                return;
            }

            if (!streakEvent.Value.TimeRemaining.HasValue || streakEvent.Value.TimeRemaining.Value.TotalSeconds <= 0)
            {
                OpenStreakEventEndedPopup();
            }
            else
            {
                OpenStreakEventPopup();
            }
        }

        /// <summary>
        /// When isFirstTime is true and an event is active, sends the IN_PROGRESS streak analytics
        /// event. The view model gets PlayButtonClickAction so that its play button can start a
        /// level.
        /// </summary>
        public void OpenStreakEventPopup(bool isFirstTime = false)
        {
            if (isFirstTime && StreakEventsManager.GetActiveEvent() != null)
            {
                Sony.Analytics.Streak_Event(
                    StreakEffector.IN_PROGRESS,
                    StreakEventsManager.GetActiveEvent().Value.Id,
                    StreakEventsManager.GetActiveEvent().Value.BoostersInOrder,
                    saveService.playerData.currentStreakProgress);
            }

            StreakEventPopupView popup = m_popupService.GetPopup<StreakEventPopupView>("StreakEventPopup");
            StreakEventPopupViewModel viewModel = new StreakEventPopupViewModel(isFirstTime, true, IconDB, PlayButtonClickAction);
            popup.ViewModel = viewModel;
            popup.CloseEvent += CloseStreakEventPopup;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// Resets the InputLocker first, so a lock left by the popup cannot make
        /// HandleGameplayRequested return early.
        /// </summary>
        private void PlayButtonClickAction()
        {
            InputLocker.Reset();
            CloseStreakEventPopup();
            HandleGameplayRequested();
        }

        /// <summary>
        /// Raises StreakEventPopupCloseAction after the popup has been closed.
        /// </summary>
        private void CloseStreakEventPopup()
        {
            StreakEventPopupView popup = m_popupService.GetPopup<StreakEventPopupView>("StreakEventPopup");
            popup.CloseEvent -= CloseStreakEventPopup;
            m_popupService.ClosePopup(popup);
            StreakEventPopupCloseAction?.Invoke();
        }

        /// <summary>
        /// Sends the ENDED analytics event while the event is still active. CompleteCurrentEvent
        /// then runs right after the popup opens, so the close handler sees whatever event is
        /// active next.
        /// </summary>
        public void OpenStreakEventEndedPopup()
        {
            if (StreakEventsManager.GetActiveEvent() != null)
            {
                Sony.Analytics.Streak_Event(
                    StreakEffector.ENDED,
                    StreakEventsManager.GetActiveEvent().Value.Id,
                    StreakEventsManager.GetActiveEvent().Value.BoostersInOrder,
                    saveService.playerData.currentStreakProgress);
            }
            ClosePopup popup = m_popupService.GetPopup<ClosePopup>("StreakEventEndedPopup");
            popup.CloseEvent += StreakPopupEndedOnCloseEvent;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
            StreakEventsManager.CompleteCurrentEvent();
        }

        private void StreakPopupEndedOnCloseEvent()
        {
            CloseStreakEventEndedPopup();
        }

        /// <summary>
        /// After closing, checks for a newly active streak event with time left. If one exists, it
        /// starts the HUD on it, saves its id and opens its popup as a first-time view.
        /// </summary>
        private void CloseStreakEventEndedPopup()
        {
            ClosePopup popup = m_popupService.GetPopup<ClosePopup>("StreakEventEndedPopup");
            popup.CloseEvent -= StreakPopupEndedOnCloseEvent;
            m_popupService.ClosePopup(popup);
            StreakEventEndedPopupCloseAction?.Invoke();

            StreakEventData? currentStreakEvent = StreakEventsManager.GetActiveEvent();
            if (currentStreakEvent != null && currentStreakEvent.Value.TimeRemaining != null && currentStreakEvent.Value.TimeRemaining.Value.TotalSeconds > 0)
            {
                StreakEventHudRef.Init(currentStreakEvent);
                saveService.playerData.currentStreakEventId = currentStreakEvent.Value.Id;
                saveService.Save(false);
                OpenStreakEventPopup(true);
            }
        }

        /// <summary>
        /// Waits four end-of-frame yields, then takes the same path as a leaderboard button click,
        /// including the age and network checks.
        /// </summary>
        private IEnumerator WaitThenOpenLeaderboard()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            HandleLeaderboardButtonClicked();
        }

        /// <summary>
        /// The popup is initialized with the SmurfsDynamoDB instance before it opens in front of
        /// the queue.
        /// </summary>
        private void OpenLeaderboardPopup()
        {
            SmurfsLeaderboardPopup popup = m_popupService.GetPopup<SmurfsLeaderboardPopup>("LeaderboardPopup");
            popup.FacebookButtonClicked += OnLeaderboardPopupFacebookButtonClicked;
            popup.CloseEvent += OnLeaderboardPopupCloseClicked;
            popup.OpenSecondLeaderBoardPopupEvent += HandleOpenLeaderBoardInfoPopupEvent;
            popup.Init(SmurfsDynamoDB.Instance);
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnLeaderboardPopupFacebookButtonClicked()
        {
            SmurfsLeaderboardPopup popup = m_popupService.GetPopup<SmurfsLeaderboardPopup>("LeaderboardPopup");
            popup.interactable = false;
            m_facebookLoginFlowController.FinishEvent += OnLeaderboardPopupFacebookLoginFlowFinished;
            m_facebookLoginFlowController.StartFlow();
        }

        /// <summary>
        /// Removes its own FinishEvent handler first. On a successful login it closes the
        /// leaderboard and reloads the current scene.
        /// </summary>
        private void OnLeaderboardPopupFacebookLoginFlowFinished(FacebookLoginFlowController controller)
        {
            m_facebookLoginFlowController.FinishEvent -= OnLeaderboardPopupFacebookLoginFlowFinished;

            SmurfsLeaderboardPopup popup = m_popupService.GetPopup<SmurfsLeaderboardPopup>("LeaderboardPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful)
            {
                CloseLeaderboardPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>
        /// Closes the leaderboard before opening the user info popup, so only one of the two is
        /// open at a time.
        /// </summary>
        private void HandleOpenLeaderBoardInfoPopupEvent(LeaderboardUserInfoData data)
        {
            CloseLeaderboardPopup();
            OpenLeaderboardUserInfoPopup(data);
        }

        private void OnLeaderboardPopupCloseClicked()
        {
            CloseLeaderboardPopup();
        }

        private void CloseLeaderboardPopup()
        {
            SmurfsLeaderboardPopup popup = m_popupService.GetPopup<SmurfsLeaderboardPopup>("LeaderboardPopup");
            popup.FacebookButtonClicked -= OnLeaderboardPopupFacebookButtonClicked;
            popup.CloseEvent -= OnLeaderboardPopupCloseClicked;
            popup.OpenSecondLeaderBoardPopupEvent -= HandleOpenLeaderBoardInfoPopupEvent;
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Init receives the chosen player's data. CloseLeaderboardUserInfoPopup removes both
        /// handlers added here.
        /// </summary>
        private void OpenLeaderboardUserInfoPopup(LeaderboardUserInfoData data)
		{
			SmurfsLeaderboardUserInfoPopup popup =
				m_popupService.GetPopup<SmurfsLeaderboardUserInfoPopup>("LeaderboardUserInfoPopup");
			popup.CloseEvent += OnLeaderboardUserInfoPopupCloseClicked;
			popup.OpenCollectionFriendsEvent += HandleOpenFriendsCollectionScreen;
			popup.Init(data);
			m_popupService.OpenAndGoToFrontOfQueue(popup);
		}

        /// <summary>
        /// For players at level 99 or above whose essential CDN files are not all downloaded, a
        /// dismissible download flow starts instead of the scene change. Otherwise it publishes a
        /// quest event, saves the player data to prefs for the next scene, starts load-time
        /// tracking and loads the friends scene.
        /// </summary>
        private void HandleOpenFriendsCollectionScreen(LeaderboardUserInfoData playerData)
        {
            CloseLeaderboardUserInfoPopup();

            if (playerData.Level >= 99 && !EssentialCDNFilesManager.AreAllFilesDownloaded)
            {
                EssentialCDNFilesPopupFlowController popupController = new EssentialCDNFilesPopupFlowController();
                popupController.isDismissableBeforeFinishing = true;
                popupController.StartFlow();
            }
            else
            {
                QuestEventBus.Publish(1002, 1, null);
                LeaderboardUserInfoData.SaveDataToPref(playerData);
                Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.COLLECTION_FRIEND);
                LoadingScreen.LoadLevel(collectionFriendsSceneName);
            }
        }

        /// <summary>
        /// Going back from user info reopens the leaderboard popup.
        /// </summary>
        private void OnLeaderboardUserInfoPopupCloseClicked()
        {
            CloseLeaderboardUserInfoPopup();
            OpenLeaderboardPopup();
        }

        private void CloseLeaderboardUserInfoPopup()
        {
            SmurfsLeaderboardUserInfoPopup popup =
                m_popupService.GetPopup<SmurfsLeaderboardUserInfoPopup>("LeaderboardUserInfoPopup");
            popup.CloseEvent -= OnLeaderboardUserInfoPopupCloseClicked;
            popup.OpenCollectionFriendsEvent -= HandleOpenFriendsCollectionScreen;
            m_popupService.ClosePopup(popup);
        }
        #endregion

        #region Settings Popup
        /// <summary>
        /// Opens over all other popups. CloseSettingsPopup, further down, removes each of the six
        /// handlers added here.
        /// </summary>
        public void OpenSettingsPopup()
        {
            SmurfSettingsPopup popup = m_popupService.GetPopup<SmurfSettingsPopup>("SettingsPopup");
            popup.CloseEvent += CloseSettingsPopup;
            popup.BgmToggleEvent += ToggleBgm;
            popup.SfxToggleEvent += ToggleSfx;
            popup.SupportClickEvent += HandleSupportClickEvent;
            popup.AboutButtonClicked += OnAboutButtonClickedFromSettingsPopup;
            popup.FacebookClickEvent += OnFacebookButtonClickedFromSettings;
            m_popupService.OpenAndCloseOthers(popup);

            Sony.Analytics.Basic_Event("collection_settingsOpened");
        }

        /// <summary>
        /// Works like the mailbox Facebook button: logged-in users are logged out, and others start
        /// the shared login flow with the settings popup disabled.
        /// </summary>
        private void OnFacebookButtonClickedFromSettings()
        {
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.LogOut();
            }
            else
            {
                SmurfSettingsPopup popup = m_popupService.GetPopup<SmurfSettingsPopup>("SettingsPopup");
                popup.interactable = false;
                m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
                m_facebookLoginFlowController.StartFlow();
            }
        }

        /// <summary>
        /// This handler is not removed from FinishEvent, so it stays on the shared login controller
        /// after the flow ends.
        /// </summary>
        private void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller)
        {
            SmurfSettingsPopup popup = m_popupService.GetPopup<SmurfSettingsPopup>("SettingsPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful)
            {
                CloseSettingsPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
        }

        private void OnAboutButtonClickedFromSettingsPopup()
        {
            CloseSettingsPopup();
            OpenAboutPopup();
        }

        /// <summary>
        /// Opens over all others and adds seven handlers. CloseAboutPopup removes all of them.
        /// </summary>
        private void OpenAboutPopup()
        {
            AboutPopup popup = m_popupService.GetPopup<AboutPopup>("AboutPopup");
            popup.CloseEvent += OnAboutPopupCloseClicked;
            popup.NewDailyGiftRequested += HandleNewDailyGiftRequested;
            popup.SupportClickEvent += HandleSupportClickEvent;
            popup.ABTestingCheatClickedEvent += HandleABTestingCheatClicked;
            popup.GymLevelsClickedEvent += HandleGymLevelsClicked;
            popup.GoToTitleClickedEvent += HandleGoToTitleClicked;
            popup.ResetCollectionScreenClickedEvent += HandleResetCollectionScreenClicked;
            m_popupService.OpenAndCloseOthers(popup);
        }

        private void OnAboutPopupCloseClicked()
        {
            CloseAboutPopup();
        }

        
        /// <summary>
        /// Closes the about popup before loading the title scene.
        /// </summary>
        private void HandleGoToTitleClicked()
        {
            CloseAboutPopup();
            LoadingScreen.LoadLevel("SmurfsTitle");
        }

        /// <summary>
        /// Reloads the Collection scene through LoadingScreen after closing the about popup.
        /// </summary>
        private void HandleResetCollectionScreenClicked()
        {
            CloseAboutPopup();
            LoadingScreen.LoadLevel("Collection");
        }

        private void CloseAboutPopup()
        {
            AboutPopup popup = m_popupService.GetPopup<AboutPopup>("AboutPopup");
            popup.CloseEvent -= OnAboutPopupCloseClicked;
            popup.NewDailyGiftRequested -= HandleNewDailyGiftRequested;
            popup.SupportClickEvent -= HandleSupportClickEvent;
            popup.ABTestingCheatClickedEvent -= HandleABTestingCheatClicked;
            popup.GymLevelsClickedEvent -= HandleGymLevelsClicked;
            popup.GoToTitleClickedEvent -= HandleGoToTitleClicked;
            popup.ResetCollectionScreenClickedEvent -= HandleResetCollectionScreenClicked;
            m_popupService.ClosePopup(popup);
        }

        private void HandleABTestingCheatClicked()
        {
            CloseAboutPopup();
            OpenABTestingCheatPopup();
        }

        /// <summary>
        /// Opens over all others. Closing it returns the user to the about popup.
        /// </summary>
        private void OpenABTestingCheatPopup()
        {
            ABTestingCheatPopup popup = m_popupService.GetPopup<ABTestingCheatPopup>("ABTestingCheatPopup");
            popup.CloseEvent += OnCloseABTestingCheatPopupClicked;

            m_popupService.OpenAndCloseOthers(popup);
        }

        private void OnCloseABTestingCheatPopupClicked()
        {
            CloseABTestingCheatPopup();
            OpenAboutPopup();
        }

        private void CloseABTestingCheatPopup()
        {
            ABTestingCheatPopup popup = m_popupService.GetPopup<ABTestingCheatPopup>("ABTestingCheatPopup");
            popup.CloseEvent -= OnCloseABTestingCheatPopupClicked;
            m_popupService.ClosePopup(popup);
        }

        private void HandleGymLevelsClicked()
        {
            OpenGymLevelsPopup();
        }

        /// <summary>
        /// Unlike the cheat popup, this opens in front of the about popup without closing it.
        /// </summary>
        private void OpenGymLevelsPopup()
        {
            GymLevelsPopup popup = m_popupService.GetPopup<GymLevelsPopup>("GymLevelsPopup");
            popup.CloseEvent += OnCloseGymLevelsPopupClicked;

            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnCloseGymLevelsPopupClicked()
        {
            CloseGymLevelsPopupPopup();
        }

        private void CloseGymLevelsPopupPopup()
        {
            GymLevelsPopup popup = m_popupService.GetPopup<GymLevelsPopup>("GymLevelsPopup");
            popup.CloseEvent -= OnCloseGymLevelsPopupClicked;
            m_popupService.ClosePopup(popup);
        }

        private void HandleNewDailyGiftRequested()
        {
        }

        /// <summary>
        /// With no network it shows the generic error and stops. When GameConstants
        /// USE_ZENDESK_CLIENT is 1, the SDK help center opens. Any other value builds a mailto link
        /// whose body contains Facebook login state, device model, OS and app version.
        /// </summary>
        private void HandleSupportClickEvent()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                return;
            }

            if (GameConstants.GetInt("USE_ZENDESK_CLIENT") == 1)
            {
                ZDKHelpCenter.ShowHelpCenter();
            }
            else
            {
                String subject = WWW.EscapeURL("Smurfs Bubble Story");
                subject = subject.Replace("+", "%20");
                // Uses the live user id when logged in, the saved id marked "(Not Logged In)" when
                // one is stored, and just "(Not Logged In)" otherwise.
                String fbId = string.Empty;

                if (FbService.instance.IsLoggedIn)
                {
                    fbId = FbService.instance.UserID + " (Logged In)";
                }
                else if (!String.IsNullOrEmpty(SmurfsSaveService.Instance.playerData.facebookId))
                {
                    //Logged out by user, id was saved
                    fbId = SmurfsSaveService.Instance.playerData.facebookId + " (Not Logged In)";
                }
                else
                {
                    fbId = "(Not Logged In)";
                }

                String body = "Add any additional details of the issue here" +
                            "\n\n" +
                            "\n\nPLEASE DO NOT DELETE THIS INFORMATION!" +
                            "\nDevice ID: " + SystemInfo.deviceUniqueIdentifier +
                            "\nFacebook ID: " + fbId +
                            "\nDevice Version: " + SystemInfo.deviceModel +
                            "\nOS: " + SystemInfo.operatingSystem +
                            "\nApp Version: " + CurrentBundleVersion.version +
			              "\nPLEASE DO NOT DELETE THIS INFORMATION!";

                // The body is escaped and its '+' signs replaced, the same way as the subject, so
                // line breaks and spaces survive in the link.
                body = WWW.EscapeURL(body);
                body = body.Replace("+", "%20");
                const string emailAddress = "support@help-desk.example";

                string url = "mailto:" + emailAddress + "?subject=" +
                            subject + "&body=" + body;
                Application.OpenURL(url);
            }
        }
        #endregion

        #region Mailbox Helpers
        /// <summary>
        /// The inbox is built once and then reused. The badge is updated both before the fetch,
        /// from cached data, and again in the fetch callback.
        /// </summary>
        private void InitializeInbox()
        {
            if (s_inbox == null)
            {
                s_inbox = new Inbox(FbService.instance);
            }
            UpdateMailboxBadge();
            s_inbox.FetchMessages(OnInboxFetchMessagesDone);
        }

        private void OnInboxFetchMessagesDone()
        {
            UpdateMailboxBadge();
        }

        /// <summary>
        /// Counts by walking the unread enumeration, and a null result counts as 0. The badge is
        /// hidden at 0, but its text is still set, so "0" is stored while hidden.
        /// </summary>
        private void UpdateMailboxBadge()
        {
            IEnumerable<Inbox.InboxMessage> unreadMessages = s_inbox.GetUnreadMessages();

            // Get count
            int theCount = 0;

            if (unreadMessages != null)
            {
                foreach (Inbox.InboxMessage msg in unreadMessages)
                {
                    ++theCount;
                }
            }

            m_mailboxBadgeObject.SetActive(theCount > 0);
            m_mailboxBadgeText.text = theCount.ToString();
        }
        #endregion

        #region Toggles
        /// <summary>
        /// A true value sets full sound-effect volume (1) and false mutes it (0). No level in
        /// between is kept.
        /// </summary>
        private void ToggleSfx(bool on)
        {
            AudioManager.instance.SetSoundEffectsVolume(!on ? 0f : 1f);
        }

        /// <summary>
        /// A true value sets full music volume (1) and false mutes it (0).
        /// </summary>
        private void ToggleBgm(bool on)
        {
            AudioManager.instance.SetBackgroundMusicVolume(!on ? 0f : 1f);
        }
        #endregion

        /// <summary>
        /// Removes the six handlers added in OpenSettingsPopup, then sends the settings-closed
        /// analytics event.
        /// </summary>
        private void CloseSettingsPopup()
        {
            SmurfSettingsPopup popup = m_popupService.GetPopup<SmurfSettingsPopup>("SettingsPopup");
            popup.CloseEvent -= CloseSettingsPopup;
            popup.AboutButtonClicked -= OnAboutButtonClickedFromSettingsPopup;
            popup.BgmToggleEvent -= ToggleBgm;
            popup.SfxToggleEvent -= ToggleSfx;
            popup.SupportClickEvent -= HandleSupportClickEvent;
            popup.FacebookClickEvent -= OnFacebookButtonClickedFromSettings;
            m_popupService.ClosePopup(popup);

            Sony.Analytics.Basic_Event("collection_settingsClosed");
        }

        #region Exit Popup

        /// <summary>
        /// Set each time ProcessBackButton opens the exit popup. Both exit handlers read it.
        /// </summary>
        private ExitPopup m_exitPopup;

        /// <summary>
        /// Cancel removes both handlers and closes the popup, leaving the screen as it was.
        /// </summary>
        private void HandleCancelExitPopup()
        {
            m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
            m_exitPopup.CancelEvent -= HandleCancelExitPopup;
            m_popupService.ClosePopup(m_exitPopup);
        }

        /// <summary>
        /// Handlers are removed and the popup closed before Application.Quit. On platforms where
        /// Quit is ignored, such as the editor, the screen stays usable.
        /// </summary>
        private void HandleConfirmExitPopup()
        {
            m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
            m_exitPopup.CancelEvent -= HandleCancelExitPopup;
            m_popupService.ClosePopup(m_exitPopup);
            Application.Quit();
        }

        #endregion Exit Popup

        #region Handle Back Button
        /// <summary>
        /// Ignored while a scene is loading or an in-app message is displayed. Otherwise the
        /// coroutine runs only when none is already in progress.
        /// </summary>
        private void OnBackButton()
		{
            if (LoadingScreen.isLoading)
            {
                return;
            }
            
            if (Sony.IAM.InAppMessageStatus == Sony.IAMState.DISPLAYED)
            {
                return;
            }
            
			if (backButtonProcessing == false)
			{
				backButtonProcessing = true;
				StartCoroutine(ProcessBackButton());
			}
        }

		/// <summary>
		/// The two end-of-frame waits let open popups react to Escape first. If the IsInShopFTUE
		/// check passes, an open pane is closed first. An exit prompt opens only when no popup is
		/// active and the popup service is not transitioning.
		/// </summary>
		private IEnumerator ProcessBackButton()
		{
			// Wait for popups to process escape key themselves
			yield return new WaitForEndOfFrame();

			// Wait a frame for the scrollRect elements to be disabled
			yield return new WaitForEndOfFrame();

            // During the shop first-time tutorial the back button is ignored, and only the flag
            // reset below runs.
            if (!m_panesController.IsInShopFTUE)
            {
                if (m_panesController != null && m_panesController.IsPaneOpen)
                {
                    m_panesController.ClosePane();
                }
                else if ((m_popupService.activePopup == null) && !m_popupService.isTransitioning)
                {
                    m_exitPopup = m_popupService.GetPopup<ExitPopup>("ExitPopup");
                    // The exit popup is reused, so each handler is removed before it is added to
                    // keep repeated Escape presses from stacking subscriptions.
                    m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
                    m_exitPopup.ConfirmEvent += HandleConfirmExitPopup;
                    m_exitPopup.CancelEvent -= HandleCancelExitPopup;
                    m_exitPopup.CancelEvent += HandleCancelExitPopup;
                    m_popupService.OpenAndCloseOthers(m_exitPopup);
                }
            }

            // Cleared on every path so that the next Escape press can start a new coroutine.
            backButtonProcessing = false;
		}
		#endregion

        #region Network Service
        /// <summary>
        /// Raises the generic no-internet event and returns true when the network is unreachable.
        /// The caller uses true to skip its own action.
        /// </summary>
        private bool ShownNoInternetConnection()
        {
            bool hasNoInternet = Application.internetReachability == NetworkReachability.NotReachable;

            if (hasNoInternet)
            {
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
            }

            return hasNoInternet;
        }
		#endregion

		/// <summary>
		/// Turns the placemat scroll view on or off. IsScrollEnabled reads this state, so turning
		/// scrolling off also stops HandleGameplayRequested from launching a level.
		/// </summary>
		public void ModifyScrollInput(bool isEnabled)
        {
            if (m_placematScrollView)
            {
                m_placematScrollView.enabled = isEnabled;
            }
        }
    }
}
