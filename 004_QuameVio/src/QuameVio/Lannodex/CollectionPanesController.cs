/*
 * Drives the collections HUD side pane. The tab and close buttons go through SwitchOrOpenPane and
 * ClosePane, which slide the pane with an Animator bool and show or hide one content view at a
 * time, tracked in m_lastOpenedTab. Hiding a view recomputes the tab badge counts from save data
 * through InitBadges. Drop requests from the views are checked against the placemat grid.
 * TweenAnimToPlacemat then animates the character from the screen centre onto its tile and updates
 * placemat data, quests and requests, while m_isNpcBeingPlaced keeps placements to one at a time.
 */
namespace QuameVio.Lannodex {

  using System.Collections;
  using System.Collections.Generic;
  using HutongGames.PlayMaker;
  using Newtonsoft.Json.Utilities;
  using QuameVio.Lannodex.Collection;
  using QuameVio.ToolTips;
  using UnityEngine;
  using UnityEngine.UI;

  /// <summary>
  /// This class manages all the control events for the various menu panes available in the collections hud
  /// </summary>
  public class CollectionPanesController : MonoBehaviour {

    /// <summary>
    /// Animator parameter that slides the pane in and out
    /// </summary>
    private const string PANESLIDINGKEY = "SlideIn";

    /// <summary>
    /// Singleton reference assigned in Awake. It is null until then, and if several instances wake,
    /// the last one wins.
    /// </summary>
    private static        CollectionPanesController s_instance       = null;
    /// <summary>
    /// Full-path hashes of the base layer states, compared against AnimatorStateInfo.fullPathHash.
    /// IdleOut marks a finished close, and the two slide states mark a transition in progress.
    /// </summary>
    private static readonly int                       IdleInState      = Animator.StringToHash("Base Layer.IdleIn");
    private static readonly int                       IdleOutState     = Animator.StringToHash("Base Layer.IdleOut");
    private static readonly int                       SlideInState     = Animator.StringToHash("Base Layer.SlideIn");
    private static readonly int                       SlideOutState    = Animator.StringToHash("Base Layer.SlideOut");
    /// <summary>
    /// Tab whose content view is currently shown, where NONE means no content view is active. After
    /// a close it returns to NONE only once the animator reaches IdleOut.
    /// </summary>
    private              Tabs                      m_lastOpenedTab  = Tabs.NONE;
    /// <summary>
    /// Guard that lets only one TweenAnimToPlacemat run at a time. Each exit of that coroutine
    /// clears it, as do the lookup failures in PlaceNpc and OnNpcPlaceEvent.
    /// </summary>
    private              bool                      m_isNpcBeingPlaced = false;

    /// <summary>
    /// NONE must stay distinct from the four content tabs, because SwitchOrOpenPane and
    /// HideLastOpenedTab read it as nothing being shown.
    /// </summary>
    private enum Tabs {
      MISSION,
      SMURFS,
      DECORATION,
      LOCATION,
      NONE,
    }

    [SerializeField] private Button               m_smurfsTabButton     = null;
    [SerializeField] private SmurfsPaneView       m_smurfsPaneView      = null;
    [SerializeField] private Button               m_decorationsTabButton       = null;
    [SerializeField] private DecorationsPaneView  m_decorationsPaneView = null;
    [SerializeField] private Button               m_locationsTabButton   = null;
    [SerializeField] private LocationsPaneView    m_locationsPaneView   = null;
    [SerializeField] private Button               m_missionTabButton       = null;
    [SerializeField] private MissionPaneView      m_missionPaneView      = null;
    [SerializeField] private GameObject           m_pinnedQuestBadge            = null;
    [SerializeField] private Animator             m_paneAnimator        = null;
    [SerializeField] private Button               m_closeButton         = null;
    [SerializeField] private Button               m_closeScrimButton    = null;
    [SerializeField] private CollectionHudManager m_collectionHudManager= null;

    [SerializeField] private GameObject           m_smurfsTabBadge = null;
    [SerializeField] private Text                 m_smurfsBadgeValue = null;

    [SerializeField] private GameObject           m_decorationsTabBadge      = null;
    [SerializeField] private Text                 m_decorationBadgeValue = null;
    [SerializeField] private GameObject           m_locationsTabBadge    = null;
    [SerializeField] private Text                 m_locationBadgeValue = null;
    [SerializeField] private GameObject           m_FTUEPurchase_DecorationObject = null;
    [SerializeField] private Button               m_FTUEPurchase_DecorationButton = null;
                     /// <summary>
                     /// Badge counts are computed by InitBadges and read by the Refresh badge
                     /// methods. A count of zero or less hides its badge.
                     /// </summary>
                     private int                  SmurfsBadgeCount = 0;
                     private int                  DecorationsBadgeCount   = 0;
                     private int                  LocationsBadgeCount = 0;
    /// <summary>
    /// Sound to be played when the NPC is dropped. Can be played for Create or Place flow.
    /// </summary>
    [SerializeField] private AudioClip            m_npcDropSFX = null;
    [SerializeField] private GameObject           m_decorationTabLockedObject = null;

    /// <summary>
    /// Found lazily by RefreshFSM and handed to each pane view that is shown. It stays null if no
    /// matching FSM is registered.
    /// </summary>
    PlayMakerFSM m_collectionFsm = null;


    /// <summary>
    /// The property of the instance being retrieved
    /// </summary>
    public static CollectionPanesController       Instance {
      get {
        // instance is set in awake
        return s_instance;
      }
    }

    /// <summary>
    /// Public access to the locations pane view (which is fullscreen)
    /// </summary>
    public LocationsPaneView                      locationsPaneView {
      get {
        return m_locationsPaneView;
      }
    }

    /// <summary>
    /// Toggles when the pane opens and closes
    /// </summary>
    public bool                                   IsPaneOpen { get; private set; }

    /// <summary>
    /// Attempt at a check for panel transition
    /// </summary>
    private bool                                  IsPaneTransitioning {
      get {
        AnimatorStateInfo currentTransition = m_paneAnimator.GetCurrentAnimatorStateInfo(0);
        // In the idle states this returns false, so tab clicks are ignored only while a slide
        // animation is playing.
        return currentTransition.fullPathHash == SlideInState || currentTransition.fullPathHash == SlideOutState;
      }
    }

    /// <summary>
    /// Toggles whether to show the new locations pane tooltip
    /// </summary>
    public bool                                   ShouldShowLocationFTUE { private get; set; }

    public bool                                   OverrideShopFtueBool { private get; set; }

    public bool                                   IsInShopFTUE { get; set; }

    //To allow unconventional closing of collection menu for tutorial purposes
    public bool                                   ForceLockCloseTab { get; set; }

    private bool                                  IsDecorationTabUnlocked {
      get {
        // The tab is unlocked when the override is set, or when the shop FTUE is not running and
        // the saved FTUE-shown flag is true. For example, with the flag true but IsInShopFTUE set
        // and no override, the tab counts as locked.
        return (!IsInShopFTUE && SmurfsSaveService.Instance.playerData.smurfberryDecorationsFTUEShown) || OverrideShopFtueBool;
      }
    }


    /// <summary>
    /// Called when decorations pane has loaded
    /// </summary>
    public event System.Action                    DecorationsPaneLoadedEvent;

    /// <summary>
    /// Returns the transform of the smurfs tab for announcements
    /// </summary>
    public Transform GetTransformOfSmurfsTab() {
      return m_smurfsTabButton.transform;
    }

    public Transform GetTransformOfMissionTab()
    {
        return m_missionTabButton.transform;
    }

    /// <summary>
    /// Returns the transform of the decorations tab for announcements
    /// </summary>
    public Transform GetTransformOfDecorationsTab() {
      return m_decorationsTabButton.transform;
    }

    public Transform GetTransformOfLocationsTab() {
      return m_locationsTabButton.transform;
    }

    public GameObject GetGameObjectOfFTUEPurchase_DecorationTab()
    {
        return m_FTUEPurchase_DecorationObject;
    }

    //Get decoration  sub pane button obj for announcement
    public Button GetButtonOfFTUEPurchase_DecorationTab()
    {
        return m_FTUEPurchase_DecorationButton;
    }

    public DecorationsPaneView GetPaneOfFTUEPurchase_DecorationTab()
    {
        return m_decorationsPaneView;
    }

    /// <summary>
    /// Event listeners setup
    /// </summary>
    private void OnEnable() {
      // Each listener added here is removed in OnDisable. The FTUE purchase button shares the
      // decorations tab handler, so both buttons lead to the same pane.
      QuestManager.RefreshEvent         += OnNewQuest;

      if (m_smurfsTabButton)         m_smurfsTabButton.onClick.AddListener(HandleSmurfsTabClick);
      if (m_decorationsTabButton)         m_decorationsTabButton.onClick.AddListener(HandleDecorationsTabClick);
      if (m_FTUEPurchase_DecorationButton)         m_FTUEPurchase_DecorationButton.onClick.AddListener(HandleDecorationsTabClick);
      if (m_locationsTabButton)        m_locationsTabButton.onClick.AddListener(HandleLocationsTabClick);
      if (m_missionTabButton)         m_missionTabButton.onClick.AddListener(HandleMissionTabClick);
      if (m_closeButton)    m_closeButton.onClick.AddListener(HandleCloseButtonClick);
      if (m_closeScrimButton)    m_closeScrimButton.onClick.AddListener(HandleCloseButtonClick);
    }

    /// <summary>
    /// Event listeners cleanup
    /// </summary>
    private void OnDisable() {
      QuestManager.RefreshEvent         -= OnNewQuest;

      if (m_smurfsTabButton)         m_smurfsTabButton.onClick.RemoveListener(HandleSmurfsTabClick);
      if (m_decorationsTabButton)         m_decorationsTabButton.onClick.RemoveListener(HandleDecorationsTabClick);
      if (m_FTUEPurchase_DecorationButton)         m_FTUEPurchase_DecorationButton.onClick.RemoveListener(HandleDecorationsTabClick);
      if (m_locationsTabButton)        m_locationsTabButton.onClick.RemoveListener(HandleLocationsTabClick);
      if (m_missionTabButton)         m_missionTabButton.onClick.RemoveListener(HandleMissionTabClick);
      if (m_closeButton)    m_closeButton.onClick.RemoveListener(HandleCloseButtonClick);
      if (m_closeScrimButton)    m_closeScrimButton.onClick.RemoveListener(HandleCloseButtonClick);
    }

    /// <summary>
    /// Sets the instance
    /// </summary>
    private void Awake() {
      s_instance = this;
    }

    private void Start(){
      InitBadges();
    }

    /// <summary>
    /// Initialize badge numbers
    /// </summary>
    public void InitBadges() {
      // Builds the unlocked list, then derives the three tab counts from it and from the seen
      // inventories, and finally redraws all four badges.
      List<string> unlockedNPCs = SmurfsSaveService.Instance.playerData.unlockedNPCs;
      int initialUnlockedNPCCount = unlockedNPCs.Count;
      List<string> locationIds = CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(SmurfsSaveService.Instance.playerData);
      // Buyable decoration ids for the unlocked locations are appended with AddRangeDistinct, so
      // ids already present are not added twice. If the list grew, the analytics inventory is
      // updated.
      unlockedNPCs.AddRangeDistinct(SmurfDatabase.Instance.GetBuyableDecorationIds(locationIds, SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex + 2, false));
      if (unlockedNPCs.Count != initialUnlockedNPCCount) {
        Sony.Analytics.UpdatePlayerInventory();
      }

      List<DecorationData> Decors = new List<DecorationData>(SmurfDatabase.Instance.GetAllDecorations());
      List<SmurfData> Smurfs = new List<SmurfData>(SmurfDatabase.Instance.GetAllSmurfs());
      SmurfsBadgeCount = 0;
      DecorationsBadgeCount = 0;

      if (unlockedNPCs != null && unlockedNPCs.Count > 0) {
        // The first tab's count is the number of saved decoration requests, and it is set only
        // when the unlocked list is non-empty.
        SmurfsBadgeCount = SmurfsSaveService.Instance.playerData.smurfDecorRequests.Count;
        // Counts unlocked decorations that are not yet in the seen inventory, skipping mystery
        // items. For example, three unlocked decorations, one a mystery item and one already seen,
        // give a count of 1.
        for(int i =0; i < Decors.Count; i++){
          if(unlockedNPCs.Contains(Decors[i].id)){
            if(Decors[i].isMysteryItem){
              continue;
            }

            if(!SmurfsSaveService.Instance.playerData.decorationsSeenInventory.Contains(Decors[i].id)){
              DecorationsBadgeCount++;
            }
          }
        }
      }

      // Unlocked locations minus seen ones, so 5 unlocked and 3 seen give 2. A result of zero or
      // less hides the badge.
      LocationsBadgeCount = locationIds.Count - SmurfsSaveService.Instance.playerData.locationsSeenInventory.Count;

      RefreshSmurfsBadge();
      RefreshDecorationsBadge();
      RefreshLocationsBadge();
      RefreshMissionsBadge();
    }

    /// <summary>
    /// Opens the pane with the slide-out animation
    /// </summary>
    private void OpenPane() {
      // IsPaneOpen becomes true at once, before the slide animation has finished.
      m_paneAnimator.SetBool(PANESLIDINGKEY, true);
      IsPaneOpen                          = true;
    }

    /// <summary>
    /// Public access to close pane
    /// </summary>
    public void ClosePane() {
      // During the shop FTUE nothing that routes through here can close the pane. That includes
      // the close buttons, location clicks and successful placements.
      if(IsInShopFTUE){ return; }
      m_paneAnimator.SetBool(PANESLIDINGKEY, false);
      IsPaneOpen                          = false;
      // The content view stays visible while the pane slides away, and WaitForPaneClose hides it
      // afterwards.
      StartCoroutine( WaitForPaneClose() );
    }

    private IEnumerator WaitForPaneClose() {
      // Polling starts only after this frame ends, then reads the base layer once per frame until
      // the IdleOut state is reported. Only then is the shown view hidden, which also recounts
      // badges, and the tab reset to NONE.
      yield return new WaitForEndOfFrame();
      bool isInIdleState = false;
      float time = Time.time;
      while ( !isInIdleState ) {
        AnimatorStateInfo currentBaseState = m_paneAnimator.GetCurrentAnimatorStateInfo(0);

        if ( currentBaseState.fullPathHash == IdleOutState ) {
          isInIdleState = true;
        }
        yield return null;
      }

      HideLastOpenedTab();
      m_lastOpenedTab = Tabs.NONE;
    } // End of WaitForPaneClose method


    /// <summary>
    /// Shows and hides the pane
    /// </summary>
    /// <param name="tab">The tab to switch to or open</param>
    private void SwitchOrOpenPane(Tabs tab) {
      // Clicks that arrive during a slide are dropped rather than queued.
      if (IsPaneTransitioning) return;
      // With ForceLockCloseTab set, a tab click cannot open a closed pane, but an open pane can
      // still switch tabs or close.
      if (ForceLockCloseTab && m_lastOpenedTab == Tabs.NONE) { return; }

      // Clicking the tab that is already shown acts as a toggle and closes the pane.
      if (m_lastOpenedTab == tab) {
        ClosePane();
        return;
      }

      if (!IsPaneOpen) {
        OpenPane();
      }

      // The previous view is hidden before the new one is shown, so at most one content view is
      // active. The hide also reruns InitBadges.
      HideLastOpenedTab();

      switch (tab) {
        case Tabs.MISSION:
          m_lastOpenedTab = tab;
          ShowMissionPane();
          break;
        case Tabs.SMURFS:
          m_lastOpenedTab  = tab;
          ShowSmurfsPane();
          break;
        case Tabs.DECORATION:
          m_lastOpenedTab  = tab;
          ShowDecorationsPane();
          break;
        case Tabs.LOCATION:
          m_lastOpenedTab = tab;
          ShowLocationsPane();
          break;
      }
    }

    private void HideLastOpenedTab() {
      // NONE matches no branch, so nothing is hidden and no badge recount happens.
      if (m_lastOpenedTab == Tabs.SMURFS) {
        HideSmurfsPane();
      } else if (m_lastOpenedTab == Tabs.DECORATION) {
        HideDecorationsPane();
      } else if (m_lastOpenedTab == Tabs.LOCATION) {
        HideLocationsPane();
      } else if (m_lastOpenedTab == Tabs.MISSION)
      {
          HideMissionPane();
      }
    }

    /// <summary>
    /// Displays SmurfsPane
    /// </summary>
    private void ShowSmurfsPane() {
      if (m_smurfsPaneView) {
        RefreshFSM();
        m_smurfsPaneView.gameObject.SetActive(true);
        // A fresh view model is built on each opening. It receives whether the tab badge is active
        // at this moment, the cached FSM and OnNpcPlaceEvent as the drop callback.
        SmurfsPaneViewModel viewModel = new   SmurfsPaneViewModel(m_collectionHudManager.SmurfDB, m_smurfsTabBadge.activeSelf, m_collectionFsm, OnNpcPlaceEvent);
        m_smurfsPaneView.ViewModel    = viewModel;
        // Subscribed here and removed in HideSmurfsPane; a location click in this view closes the
        // pane.
        m_smurfsPaneView.LocationClickedEvent += LocationsPaneViewModelOnLocationClickedEvent;
      }
    }

    private void HideSmurfsPane() {
      if (m_smurfsPaneView) {
        m_smurfsPaneView.HidePane();
        m_smurfsPaneView.gameObject.SetActive(false);
        m_smurfsPaneView.LocationClickedEvent -= LocationsPaneViewModelOnLocationClickedEvent;
      }
      InitBadges();
    }

    /// <summary>
    /// Displays shop pane
    /// </summary>
    private void ShowDecorationsPane() {
      if (m_decorationsPaneView) {
        RefreshFSM();
        m_decorationsPaneView.gameObject.SetActive(true);
        // These four subscriptions are undone one for one in HideDecorationsPane, and showing
        // twice without a hide would register each handler twice. DecorationsPaneLoadedEvent is
        // added as the delegate stands now, so handlers subscribed to it later are not reached
        // through this opening.
        m_decorationsPaneView.NpcPlaceAction        += OnNpcPlaceEvent;
        m_decorationsPaneView.PaneLoadedEvent       += DecorationsPaneLoadedEvent;
        // A tab click inside the decorations view recounts all badges.
        m_decorationsPaneView.TabClickedEvent       += InitBadges;
        m_decorationsPaneView.NotEnoughSmurfberriesEvent        += DecorationsPaneOpenCoinShopEvent;
        m_decorationsPaneView.SetData(m_collectionHudManager.SmurfDB, m_collectionHudManager.PlacematViewModel, m_collectionFsm);
      }
    }

    private void HideDecorationsPane() {
      if (m_decorationsPaneView) {
        m_decorationsPaneView.NpcPlaceAction        -= OnNpcPlaceEvent;
        m_decorationsPaneView.PaneLoadedEvent       -= DecorationsPaneLoadedEvent;
        m_decorationsPaneView.TabClickedEvent       -= InitBadges;
        m_decorationsPaneView.NotEnoughSmurfberriesEvent        -= DecorationsPaneOpenCoinShopEvent;
        m_decorationsPaneView.HidePane();
        m_decorationsPaneView.gameObject.SetActive(false);
      }
      InitBadges();
    }

    /// <summary>
    /// Displays LocationsPane
    /// </summary>
    private void ShowLocationsPane() {
      if (m_locationsPaneView) {
        RefreshFSM();
        m_locationsPaneView.gameObject.SetActive(true);
        m_locationsPaneView.LocationClickedEvent += LocationsPaneViewModelOnLocationClickedEvent;
        // The FTUE flag is consumed here: it is passed to the view and then cleared, so it affects
        // only the next opening of the locations pane.
        m_locationsPaneView.SetData(m_collectionFsm, ShouldShowLocationFTUE);
        ShouldShowLocationFTUE  = false;
      }
    }

    /// <summary>
    /// Extraneous method to re-register the FSM if one has not stuck around
    /// </summary>
    private void RefreshFSM() {
      // Scans PlayMakerFSM.FsmList only while nothing is cached and takes the first FSM named
      // "FSM". Once found, that FSM is reused for later panes.
      if (m_collectionFsm == null) {
        List<PlayMakerFSM> fsms = PlayMakerFSM.FsmList;
        for (int i = 0; i < fsms.Count; ++i) {
          if (fsms[i].FsmName == "FSM") {
            m_collectionFsm = fsms[i];
            break;
          }
        }
      }
    }

    /// <summary>
    /// Shared by the smurfs and locations views, so choosing a location in either one closes the
    /// pane.
    /// </summary>
    private void LocationsPaneViewModelOnLocationClickedEvent() {
      ClosePane();
    }

    private void HideLocationsPane() {
      if (m_locationsPaneView) {
        m_locationsPaneView.HidePane();
        m_locationsPaneView.LocationClickedEvent -= LocationsPaneViewModelOnLocationClickedEvent;
        m_locationsPaneView.gameObject.SetActive(false);
      }
      InitBadges();
    }

    private void ShowMissionPane()
    {
        m_missionPaneView.ShowPane();
        // The pinned quest badge depends on whether this view is active, so it is refreshed after
        // the view is shown.
        RefreshMissionsBadge();
    }

    private void MissionPaneViewModelOnHeftysPlayButtonClick()
    {
        if (m_collectionHudManager)
        {
            m_collectionHudManager.challengeModeHud.OpenHeftysChallengeLeaderboard(null);
        }
    }

    private void MissionPaneViewModelOnMissionPlayButtonClick() {
      if (m_collectionHudManager) {
        m_collectionHudManager.HandleGameplayRequested();
      }
    }

    private void HideMissionPane()
    {
        // Unlike the other views, the mission view is hidden through HidePane alone rather than by
        // deactivating its GameObject.
        m_missionPaneView.HidePane();
        InitBadges();
    }

    private void DisplayNoSpace(Vector2 position) {
      // The tooltip is fetched by key, and if it or its text is missing the method only logs.
      // Otherwise the text id is set and the tooltip opens at the drop position.
      ToolTipText textTip = ToolTips.ToolTipService.instance.GetToolTip<ToolTipText>("MaxSmurfText");
      if (textTip == null || textTip.toolTipText == null) {
        LogIt.Error(this, "null textTip or toolTipText");
        return;
      }
      textTip.toolTipText.id = "ToolTip_No_Space";

      ToolTips.ToolTipService.instance.OpenAt(textTip, position);
    }


    /// <summary>
    /// Places the character at a tile chosen by the caller. Unlike OnNpcPlaceEvent, it does no
    /// capacity or vacancy check and does not close the pane. An unknown id logs an error and
    /// clears the placement guard.
    /// </summary>
    public void PlaceNpc(string npcId, int2 tilePosition)
    {
        BasePlaceableData npcData;
        if (!m_collectionHudManager.SmurfDB.TryGetBasePlaceableData(npcId, out npcData))
        {
            LogIt.Error(this, "null npcData");
            m_isNpcBeingPlaced = false;
            return;
        }

        StartCoroutine(TweenAnimToPlacemat(npcId, npcData, tilePosition));
    }


    /// <summary>
    /// Handles a drop from the smurfs or decorations view. The drop position only anchors tooltips,
    /// and the tile search starts from the screen centre.
    /// </summary>
    private void OnNpcPlaceEvent(Vector3 position, string npcId) {
      if (m_collectionHudManager == null || m_collectionHudManager.PlacematViewModel == null || ToolTips.ToolTipService.instance == null) {
        LogIt.Error(this, "null m_collectionHudManager or PlacematViewModel or ToolTipService");
        return;
      }

      if (string.IsNullOrEmpty(npcId)) {
        LogIt.Error(this, "missing npcId");
        return;
      }

      // For example, 31 characters on the grid plus the dragged one make 32, which passes. With 32
      // already on the grid the count becomes 33 and the drop is refused.
      int cntNpcs = m_collectionHudManager.PlacematViewModel.GetNpcsCountOnGrid();
      cntNpcs++; //add one because the dragged npc isn't in the grid
      // 32 is hard max as there are 32 assigned tile positions
      if (cntNpcs > 32) {
        DisplayNoSpace(position);
        return;
      }

      BasePlaceableData npcData;
      if (!m_collectionHudManager.SmurfDB.TryGetBasePlaceableData(npcId, out npcData)) {
        LogIt.Error(this, "null npcData");
        m_isNpcBeingPlaced = false;
        return;
      }

      // We don't pass in the position (which is the drop location) because we always want to place npcs at the center of the screen
      Vector3 screenPosition = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, Camera.main.nearClipPlane);
      Vector3 worldCenterScreenPosition = Camera.main.ScreenToWorldPoint(screenPosition);

      PlacematViewModel placematViewModel = m_collectionHudManager.PlacematViewModel;
      HashSet<int2> blockedTilePositions = new HashSet<int2>();

      // Initialize startTilePosition to be near the screen center.
      Vector3 startLocalPosition = placematViewModel.NpcParentTransform.InverseTransformPoint(worldCenterScreenPosition);

      // The screen centre is converted to the NPC parent's local space and then to a tile for this
      // character's tile size. Occupied tiles from the model are collected, and the nearest vacant
      // tile that fits is searched outward from there.
      int2 startTilePosition = placematViewModel.GetTilePositionFromLocalPosition(startLocalPosition, npcData.tileSize);
      BasePlacematGrid.FillBlockedTilePositions(ref blockedTilePositions, placematViewModel.Model);
      System.Nullable<int2> vacantTilePosition = BasePlacematGrid.GetNearestVacantTilePosition(startTilePosition, npcData.tileSize, placematViewModel.GridSize, blockedTilePositions);
      // When no tile fits, the pane stays open and the no-space tooltip appears instead.
      if (vacantTilePosition == null) {
        DisplayNoSpace(position);
        return;
      }
      // Closing starts before the tween, so the slide and the placement animation run together.
      ClosePane();
      StartCoroutine(TweenAnimToPlacemat(npcId, npcData, vacantTilePosition.Value));
    }

    private void DecorationsPaneOpenCoinShopEvent(Vector3 position) {
      // Only shows a not-enough-currency tooltip at the given position; nothing else is opened
      // here.
      ToolTipText textTip = ToolTips.ToolTipService.instance.GetToolTip<ToolTipText>("NotEnoughSmurfberriesText");
      if (textTip == null || textTip.toolTipText == null) {
        LogIt.Error(this, "null textTip or toolTipText");
        return;
      }
      textTip.toolTipText.id = "ToolTip_Not_Enough_Smurfberries";

      ToolTips.ToolTipService.instance.OpenAt(textTip, position);
    }

    /// <summary>
    /// Animates the npc from the screen center onto its tile on the placemat and adds it there
    /// </summary>
    /// <param name="npcId"></param>
    /// <param name="npcData"></param>
    /// <param name="tilePosition"></param>
    /// <param name="smurfAnim"></param>
    /// <returns></returns>
    public IEnumerator TweenAnimToPlacemat(string npcId, BasePlaceableData npcData, int2 tilePosition, CollectNpcAnimController smurfAnim = null){
      // A second placement requested while one is running is logged and dropped, not queued.
      if (m_isNpcBeingPlaced) {
        LogIt.Warn(this, "Existing animation being placed is already running");
        yield break;
      }
      m_isNpcBeingPlaced = true;
      if (smurfAnim == null){
        CollectionNpcAnimationLoader animLoader = new CollectionNpcAnimationLoader(this);
        // When no animation controller is passed in, one is loaded asynchronously. A null request
        // or a null result ends the coroutine and clears the guard.
        var animRequest = animLoader.GetAnimInstanceAsync(npcId, npcData.modelData, null);
        if(animRequest == null){
          LogIt.Error("SmurfUnlockPopup", "null animRequest");
          m_isNpcBeingPlaced = false;
          yield break;
        }
        yield return animRequest;
        smurfAnim = animRequest.anim;
      }
      if (smurfAnim == null) {
        LogIt.Error(this, "error getting anim instance");
        m_isNpcBeingPlaced = false;
        yield break;
      }
      // Reparenting keeps the world position because the second argument is true. The local scale
      // of 22 applies under the placemat's NPC parent and is reset to one after a successful add.
      smurfAnim.transform.SetParent(m_collectionHudManager.PlacematViewModel.NpcParentTransform, true);
      smurfAnim.transform.localScale = new Vector3(22f, 22f, 22f);
      // We don't pass in the position (which is the drop location) because we always want to place npcs at the center of the screen
      Vector3 screenPosition = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, Camera.main.nearClipPlane);
      smurfAnim.transform.position = Camera.main.ScreenToWorldPoint(screenPosition);
      // Ensure this is on the same layer as our gameobject (hud).
      smurfAnim.gameObject.SetLayerForChildren(gameObject.layer);
      if (smurfAnim.ArtScalerRoot != null) {
        // This 1.25 art scale is the starting scale for the grow-and-shrink tween below.
        smurfAnim.ArtScalerRoot.localScale = Vector3.one * 1.25f;
      }
      smurfAnim.SetSortingLayer("OnTop");

      //Disable drag input on placemat during animation
      m_collectionHudManager.ModifyScrollInput(false);

      float elapsedTime = 0.0f;
      Vector3 startPosition = smurfAnim.transform.position;
      // endPosition is the screen centre in world space and is used only for PanTo. The tween
      // itself runs in local space, from the screen centre to the centre of the target tile.
      Vector3 endPosition = Camera.main.ScreenToWorldPoint(screenPosition);
      PlacematViewModel placematViewModel  = m_collectionHudManager.PlacematViewModel;
      Vector3 startLocalPosition = placematViewModel.NpcParentTransform.InverseTransformPoint(startPosition);
      Vector3 endLocalPosition = placematViewModel.GetLocalCenterPositionFromTilePosition(tilePosition, npcData.tileSize);
      // don't want to tween any position other than x-y
      endPosition.z = startPosition.z;
      endLocalPosition.z = startPosition.z;
      m_collectionHudManager.PlacematViewModel.PanTo(endPosition);

      if (smurfAnim.ArtScalerRoot != null) {
        Vector3 startScale = smurfAnim.ArtScalerRoot.localScale;
        Vector3 targetScale = Vector3.one;
        Vector3 maxScale = startScale + targetScale;

        // The tween lasts 1.25 seconds and runs only when ArtScalerRoot exists; otherwise the
        // character is added without moving. From a start of 1.25, the art grows toward 2.25
        // during the first third, about 0.42 s. It then shrinks to 1 over the remaining 0.83 s,
        // while the position moves over the full 1.25 s.
        while (elapsedTime < 1.25f) {
          // Then scale up the npc and shrink to the placemat
          float scaleT = 0.0f;
          if (elapsedTime < 1.25f/3f) {
            scaleT = Interpolate.EaseOutQuad(0.0f, 1.0f, elapsedTime, 1.25f/3f);
            smurfAnim.ArtScalerRoot.localScale = Vector3.Lerp(startScale, maxScale, scaleT);
          } else {
            // The shrink phase is timed from its own start. At 0.5 s in total it is about 0.083 s
            // into its 0.833 s span.
            float shrinkElapsedTime = elapsedTime - 1.25f/3f;
            scaleT = Interpolate.EaseInQuad(0.0f, 1.0f, shrinkElapsedTime, (1.25f/3f)*2f);
            smurfAnim.ArtScalerRoot.localScale = Vector3.Lerp(maxScale, targetScale, scaleT);
          }

          // First tween the npc to the center
          float t = Interpolate.Linear(0.0f, 1.0f, elapsedTime, 1.25f);
          Vector3 updatedLocalPosition = Vector3.Lerp(startLocalPosition, endLocalPosition, t);
          smurfAnim.transform.localPosition = updatedLocalPosition;
          elapsedTime += Time.deltaTime;
          yield return null;
        }
      }

      // The sorting layer is reset and one frame passes before the placemat model is read and
      // changed.
      smurfAnim.SetSortingLayer("Default");
      yield return null;
      NpcPlacematData[] currentNpcs = m_collectionHudManager.PlacematViewModel.Model.Npcs;
      NpcType smurfType = SmurfDatabase.Instance.GetNpcType(npcId);
      string uniqueNpcId = npcId;
      // For decorations, the unique id is resolved to a stored inventory copy. Other types use
      // npcId itself as the unique id.
      if (smurfType == NpcType.DECORATION) {
        //Try to find an existing uniqueNpcId if this is decoration and is existing in the inventory
        uniqueNpcId = FindUniqueIdStored(npcId, currentNpcs);
      }

      // Null means the model has no entry with that unique id. In that case the data, sound, quest
      // and request steps below are skipped, but input is still re-enabled.
      NpcPlacematData? tempNpcPlacematData = AddNpcToPlacemat(uniqueNpcId, npcId, tilePosition, m_collectionHudManager.PlacematViewModel.Model, smurfAnim);

      if (tempNpcPlacematData != null) {
        smurfAnim.transform.localScale = Vector3.one;
        string locationId = SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
        m_collectionHudManager.PlacematViewModel.SetNpcLocationInData(uniqueNpcId, locationId, tilePosition);

        if (m_npcDropSFX != null) {
          AudioManager.instance.PlaySoundEffect(m_npcDropSFX);
        }

        NpcType type = SmurfDatabase.Instance.GetNpcType(npcId);
        if (type == NpcType.DECORATION) {
          //Quest event (decoration placed)
          QuestEventBus.Publish(2000, 1, npcId);

          //refund bonus coin if placed decoration is from purchase. To prevent unlimited payout
          if (tempNpcPlacematData.Value.wasPurchased && !tempNpcPlacematData.Value.wasRefunded) {
            // The refunded flag is set before paying, so a purchased decoration pays its coin
            // bonus at most once.
            m_collectionHudManager.PlacematViewModel.SetNpcIsRefunded(uniqueNpcId, true);
            RefundCoin(npcId, smurfAnim.transform.position);
          }

          string requestNpcId = null;
          // If a character's request matches this decoration, that request is marked fulfilled
          // both on the placemat and in the request service. The requesting character's id is the
          // key.
          if (SmurfsRequestService.Instance.TryGetSmurfNpcIdByDecorRequest(npcId, out requestNpcId)) {
            m_collectionHudManager.PlacematViewModel.SetNpcRequestFulfilled(requestNpcId);
            SmurfsRequestService.Instance.FulfillSmurfDecorRequest(requestNpcId, uniqueNpcId);
          }
        }
        if (type == NpcType.SMURF){
          // A placed character is made to wave on arrival.
          m_collectionHudManager.PlacematViewModel.ForceWaveNpc(uniqueNpcId);
        }
      }

      //Re-enable drag input on placemat after animation
      m_collectionHudManager.ModifyScrollInput(true);
      // The guard is cleared and the mission badge refreshed on every path that reached the tween,
      // whether or not the add succeeded.
      m_isNpcBeingPlaced = false;
      RefreshMissionsBadge();
    }

    /// <summary>
    /// Finds the model entry whose unique id matches, moves it to the tile and the current
    /// location, and builds its view with the supplied controller. The model is then reassigned to
    /// the view model. The returned value is a copy of the entry, which the caller reads for
    /// wasPurchased and wasRefunded.
    /// </summary>
    private NpcPlacematData? AddNpcToPlacemat(string uniqueNpcId, string npcTypeId, int2 tilePosition, IPlacematModel placematModel, CollectNpcAnimController animController = null){
      if (placematModel.Npcs != null) {
        for(int i = 0; i < placematModel.Npcs.Length; i++){
          if (placematModel.Npcs[i].uniqueNpcId == uniqueNpcId) {
            placematModel.Npcs[i].tilePosition = tilePosition;
            placematModel.Npcs[i].location = SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
            m_collectionHudManager.PlacematViewModel.CreateNpc(placematModel.Npcs[i], animController);
            m_collectionHudManager.PlacematViewModel.Model = placematModel;
            return placematModel.Npcs[i];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Gives the first unique id stored in the inventory given a npcId
    /// </summary>
    /// <param name="npcId"></param>
    /// <param name="npcs"></param>
    /// <returns></returns>
    private string FindUniqueIdStored(string npcId, NpcPlacematData[] npcs){
      // An entry matches when its type id equals npcId, its unique id differs from the type id,
      // and it sits in INVENTORY. The first match wins; with none, an error is logged and npcId is
      // returned unchanged.
      for(int i = 0; i < npcs.Length; i++){
        if (npcs[i].npcId == npcId && npcs[i].npcId != npcs[i].uniqueNpcId && npcs[i].location == "INVENTORY") {
          return npcs[i].uniqueNpcId;
        }
      }
      LogIt.Error(this, "Not able to find unique npc id for :" + npcId);
      return npcId;
    }

    private static bool ModelContainsId(string idToCheck, IPlacematModel placematModel) {
      if (placematModel.Npcs == null) {
        return false;
      }
      for (int i = 0; i < placematModel.Npcs.Length; i++) {
        if (placematModel.Npcs[i].uniqueNpcId == idToCheck) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Event Handler for clicking the smurf tab menu option
    /// </summary>
    public void HandleSmurfsTabClick() {
      // During the shop FTUE these tab handlers return at once. They also do nothing while
      // placemat scrolling is disabled, as it is during a placement tween.
      if(IsInShopFTUE){ return; }
      if(m_collectionHudManager.IsScrollEnabled){ SwitchOrOpenPane(Tabs.SMURFS); }
    }

    /// <summary>
    /// Event Handler for clicking the decorations tab menu option
    /// </summary>
    public void HandleDecorationsTabClick() {
      // The decorations handler has no early FTUE return. While locked, it shows the locked
      // tooltip just right of the tab button, except during the shop FTUE, when the click is
      // ignored.
      if(m_collectionHudManager.IsScrollEnabled){
        if (IsDecorationTabUnlocked) {
          SwitchOrOpenPane(Tabs.DECORATION);
        } else if (!IsInShopFTUE) {
          ToolTipText textTip = ToolTips.ToolTipService.instance.GetToolTip<ToolTipText>("DecorationTabLockedText");
          textTip.toolTipText.fields = new string[] {"1"};
          textTip.toolTipText.id = "DecorationSubTabLocked_Text";
          ToolTips.ToolTipService.instance.OpenAt(textTip, m_decorationsTabButton.transform.position + new Vector3(1.3f, 0.0f));
        }
      }
    }

    /// <summary>
    /// Event Handler for clicking the locations tab menu option
    /// </summary>
    public void HandleLocationsTabClick() {
      if(IsInShopFTUE){ return; }
      if(m_collectionHudManager.IsScrollEnabled){ SwitchOrOpenPane(Tabs.LOCATION); }
    }

    /// <summary>
    /// Event Handler for clicking the mission menu option
    /// </summary>
    public void HandleMissionTabClick() {
      if(IsInShopFTUE){ return; }
      if(m_collectionHudManager.IsScrollEnabled){ SwitchOrOpenPane(Tabs.MISSION); }
    }

    public void RefreshSmurfsBadge() {
      if (m_smurfsTabBadge) {
        // Text is written only for a positive count. At zero the badge object is hidden rather
        // than its text cleared.
        m_smurfsTabBadge.SetActive(SmurfsBadgeCount > 0);
      }
      if (m_smurfsBadgeValue != null && SmurfsBadgeCount > 0) {
        m_smurfsBadgeValue.text = SmurfsBadgeCount.ToString();
      }
    }

    public void RefreshDecorationsBadge() {
      if (m_decorationsTabBadge) {
        // Both the badge and its number require the tab to be unlocked. The lock marker shows only
        // when the tab is locked outside the shop FTUE, so with IsInShopFTUE set and no override,
        // neither the marker nor the badge appears.
        m_decorationsTabBadge.SetActive(DecorationsBadgeCount > 0 && IsDecorationTabUnlocked);
      }

      if (m_decorationTabLockedObject != null) {
        m_decorationTabLockedObject.SetActive(!IsDecorationTabUnlocked && !IsInShopFTUE);
      }

      if (m_decorationBadgeValue != null) {
        if (DecorationsBadgeCount > 0 && IsDecorationTabUnlocked){
          m_decorationBadgeValue.text = DecorationsBadgeCount.ToString();
        } else {
          m_decorationBadgeValue.text = string.Empty;
        }
      }
    }



    public void RefreshLocationsBadge() {
      if (m_locationsTabBadge) {
        // Same pattern as the first tab: hidden at zero or below, with text written only for a
        // positive count.
        m_locationsTabBadge.SetActive(LocationsBadgeCount > 0);
      }

      if (m_locationBadgeValue != null && LocationsBadgeCount > 0) {
        m_locationBadgeValue.text = LocationsBadgeCount.ToString();
      }
    }

    public void RefreshMissionsBadge()
    {
        // Shows the pinned badge when any active quest is unseen or completed, unless the mission
        // view is active. For example, one seen unfinished quest plus one completed quest give
        // true, which becomes false while the mission view is open.
        List<Quest> quests = QuestManager.GetActiveQuests();
        if (quests == null) { return; }
        bool questComplete = false;

        // Return if attached reference has been destroyed. This can happen for the hotfix timing
        if(m_missionPaneView == null) { return; }

        bool isMissionPanelOpen = m_missionPaneView.isActiveAndEnabled;
        foreach (Quest activeQuest in quests)
        {
          questComplete = questComplete || !QuestManager.IsQuestSeen(activeQuest) || activeQuest.isCompleted;
        }
        questComplete = questComplete && !isMissionPanelOpen;
        m_pinnedQuestBadge.SetActive(questComplete);
    }

    private void RefundCoin(string npcId, Vector3 worldPosition) {
      DecorationData decorationData = null;
      // Coins are added only when decoration data exists and its bonus is positive. The coin
      // effect appears at the character's world position.
      if (SmurfDatabase.Instance.TryGetDecorationData(npcId, out decorationData) && decorationData.coinBonus > 0) {
        SmurfInventory.AddCoins(decorationData.coinBonus, CoinEffector.PLACEDECORATION, null, true, worldPosition);
      }
    }

    // Event triggered by CloseButton
    private void HandleCloseButtonClick() {
      // Both the close button and the scrim route here, so they share the shop FTUE block in
      // ClosePane.
      ClosePane();
    }

    private void OnNewQuest() {
      // Attached in OnEnable, so the pinned badge follows quest refreshes only while this
      // component is enabled.
      RefreshMissionsBadge();
    }
  }

}
