/*
 * Shows a reward popup that opens a chest or, with no chest, starts on its own, then reveals each
 * queued booster and then each NPC reward in turn. Callers queue rewards with SetBoosterReward and
 * SetNpcReward and set chestType and rewardSequenceType before the intro runs. OnIntroStart styles
 * and resets the popup. A tap, real or delayed by one frame, starts PlayRewardSequenceCoroutine.
 * That coroutine sorts the boosters and shows each reward with animator triggers and timed waits.
 * It ends in DispatchDoneEvent, which sends analytics and unlock notifications and then raises
 * DoneEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class RewardSequencePopup : AnimatorPopup 
{
    [SerializeField]
    private Button  m_openChestButton;

    [SerializeField]
    private Animator    m_chestAnimator;

    [SerializeField]
    private Animator    m_chestOpenAnimator;

    /// <summary>
    /// Seconds RewardDelayRoutine waits between two rewards and after the last one; a tap cuts the
    /// wait short.
    /// </summary>
    [SerializeField]
    private float   m_intervalBetweenNewItemDuration    = 0.5f;

    [SerializeField]
    private Image   m_itemIcon;

    [SerializeField]
    private Text    m_itemNameText;

    [SerializeField]
    private Text    m_itemQantityText;

    [SerializeField]
    private Transform   m_npcAttachPoint;

    [SerializeField]
    private Text    m_titleText;

    [SerializeField]
    private Image   m_backgroundArt;

    [SerializeField]
    private Image   m_bottomArt;

    [SerializeField]
    private ParticleSystem  m_backgroundParticleSystem2;

    [SerializeField]
    private ParticleSystem  m_backgroundParticleSystem3;

    [SerializeField]
    private GameObject  m_burstBottomParent;

    [SerializeField]
    private GameObject  m_burstMinParent;

    [SerializeField]
    private SmurfDatabase   m_smurfDatabase;

    [SerializeField]
    private IconDatabase    m_iconDatabase;

    [SerializeField]
    private BoosterDatabase m_boosterDatabase;

    [SerializeField]
    private Spine.Unity.SkeletonAnimator    m_chestSpineAnim;

    [SerializeField]
    private ChestArt[]  m_chestArtList;

    [SerializeField]
    private BackgroundColor[]   m_backgroundColors;

    [SerializeField]
    private AnimationClip   m_chestOpenAnimationClip;

    [SerializeField]
    private AnimationClip   m_chestNewItemAnimationClip;

    [SerializeField]
    private AudioClip   m_chestOpeningSfx;

    [SerializeField]
    private AudioClip   m_individualRewardOpenSFX;

    /// <summary>
    /// Written by the popup's animation curves rather than by code; Update copies it into the chest
    /// skeleton's alpha every frame.
    /// </summary>
    [Header("Controlled By Animator")]
    [SerializeField]
    private float   m_chestOpacity;

    [Header("DEBUG FIELDS")]
    [SerializeField]
    private RewardDatabase  m_rewardDatabase;

    [SerializeField]
    private SmurfDatabase   m_npcDatabase;

    [SerializeField]
    private GameObject  m_debugPanel;

    [SerializeField]
    private Toggle  m_useDebugToggle;

    [SerializeField]
    private Dropdown    m_booster1TypeDropdown;

    [SerializeField]
    private Dropdown    m_booster1QuantityDropdown;

    [SerializeField]
    private Dropdown    m_booster2TypeDropdown;

    [SerializeField]
    private Dropdown    m_booster2QuantityDropdown;

    [SerializeField]
    private Dropdown    m_booster3TypeDropdown;

    [SerializeField]
    private Dropdown    m_booster3QuantityDropdown;

    [SerializeField]
    private Dropdown    m_booster4TypeDropdown;

    [SerializeField]
    private Dropdown    m_booster4QuantityDropdown;

    [SerializeField]
    private Dropdown    m_npcDropdown;

    /// <summary>
    /// Set while the reveal coroutine runs so that OnTap cannot start a second, overlapping
    /// sequence.
    /// </summary>
    private bool                                m_isRewardSequencePlaying;
    /// <summary>
    /// Booster type to quantity; it holds each type once, because SetBoosterReward replaces an
    /// existing quantity instead of adding to it.
    /// </summary>
    private Dictionary<BoosterType, int>        m_rewardTable = new Dictionary<BoosterType, int>(10);
    /// <summary>
    /// Ordered NPC ids without duplicates or empty entries; the reveal shows them in this order,
    /// after all boosters.
    /// </summary>
    private List<string>                        m_npcRewards = new List<string>();
    /// <summary>
    /// Built in Awake from the serialized arrays, so SetChest and SetBackgroundColor depend on
    /// Awake having run first.
    /// </summary>
    private Dictionary<ChestType, ChestArt>     m_chestArtTable;
    private Dictionary<RewardSequenceType, BackgroundColor> m_backgroundColorTable;
    private List<string>                        m_debugNpcOptions;
    private List<string>                        m_debugBoosterOptions;

    private const string    unsetBoosterType    = "None";

    // MARK: - Delegate events

    public event Action DoneEvent;

    // MARK: - Public properties

    public RewardSequenceType           rewardSequenceType  { get; set; }

    public CollectNpcAnimController     npcAnimationController { get; private set; }

    public ChestType                    chestType           { get; set; }


    // MARK: - Properties

    public List<string>             npcRewards {
        get { return m_npcRewards; }
    }

    // MARK: - Unity

    private void Awake()
    {
        // When two entries share a chest type, the first one in the array wins and later ones are
        // skipped rather than throwing on Add.
        m_chestArtTable = new Dictionary<ChestType, ChestArt>(m_chestArtList.Length);

        foreach (ChestArt chestArt in m_chestArtList)
        {
            if (!m_chestArtTable.ContainsKey(chestArt.chestType))
            {
                m_chestArtTable.Add(chestArt.chestType, chestArt);
            }
        }

        // Same first-entry-wins rule for colors keyed by sequence type.
        m_backgroundColorTable = new Dictionary<RewardSequenceType, BackgroundColor>(m_backgroundColors.Length);

        foreach (BackgroundColor colorData in m_backgroundColors)
        {
            if (!m_backgroundColorTable.ContainsKey(colorData.rewardSequenceType))
            {
                m_backgroundColorTable.Add(colorData.rewardSequenceType, colorData);
            }
        }

        InitializeDebugUI();
    }

    protected override void Update ()
    {
        // Alpha is applied after the base update, so the value used is the one the animator has
        // most recently written into m_chestOpacity.
        base.Update ();

        // Update chest opacity
        Color chestColor = m_chestSpineAnim.skeleton.GetColor();
        // Only alpha changes; the skeleton's RGB tint is read back and kept.
        chestColor.a = m_chestOpacity;
        m_chestSpineAnim.skeleton.SetColor(chestColor);
    }

    // MARK: - Public methods

    public void ClearRewards()
    {
        m_npcRewards.Clear();
        m_rewardTable.Clear();
    }


    // MARK: - Private methods

    private void SetChest(ChestType chestType)
    {
        // An unknown chest type logs an error and leaves the chest object's active state and skin
        // as they were.
        if (!m_chestArtTable.ContainsKey(chestType))
        {
            Debug.LogError("Can't find " + chestType + " from the art list.");
            return;
        }

        ChestArt    target = m_chestArtTable[chestType];

        // An empty or null skin name hides the chest entirely instead of showing a default skin.
        m_chestSpineAnim.gameObject.SetActive(!string.IsNullOrEmpty(target.chestSkinName));

        if (!string.IsNullOrEmpty(target.chestSkinName))
        {
            m_chestSpineAnim.initialSkinName    = target.chestSkinName;
            // Assigning initialSkinName alone does not re-skin a skeleton that is already built;
            // Initialize(true) rebuilds it with the new skin.
            m_chestSpineAnim.Initialize(true);
        }
    }

    /// <summary>
    /// Store the amount of boosters the user will get.  The sequence will
    /// add the boosters and show them to the user.
    /// </summary>
    /// <param name="boosterType"></param>
    /// <param name="quantity"></param>
    public void SetBoosterReward(BoosterType boosterType, int quantity)
    {
        // Zero, negative and None rewards are dropped. For example, (X, 0) adds nothing, and (X,
        // 3) followed by (X, 5) leaves 5, not 8.
        if (quantity <= 0 || boosterType == BoosterType.None)
        {
            return;
        }

        if (m_rewardTable.ContainsKey(boosterType))
        {
            m_rewardTable[boosterType]  = quantity;
            return;
        }

        m_rewardTable.Add(boosterType, quantity);
    }

    /// <summary>
    /// Store the Npc the user will retrieve. The sequence shows the Npc
    /// to the user.
    /// </summary>
    /// <param name="npcId"></param>
    public void SetNpcReward(string npcId)
    {
        // Null or empty ids and ids already queued are ignored, so each NPC is revealed at most
        // once.
        if (string.IsNullOrEmpty(npcId))
        {
            return;
        }

        if (m_npcRewards.Contains(npcId))
        {
            return;
        }

        m_npcRewards.Add(npcId);
    }
    /// <summary>
    /// Adding the listener on enable and removing it on disable keeps exactly one OnTap
    /// subscription across repeated show and hide cycles.
    /// </summary>
    protected void OnEnable()
    {
        if (m_openChestButton)
        {
            m_openChestButton.onClick.AddListener(OnTap);
        }
    }

    protected void OnDisable()
    {
        if (m_openChestButton)
        {
            m_openChestButton.onClick.RemoveListener(OnTap);
        }
    }

    /// <summary>
    /// The title and background are applied here, so rewardSequenceType and chestType must be set
    /// before the intro begins.
    /// </summary>
    protected override void OnIntroStart()
    {
        base.OnIntroStart();

        // Set title text
        SetTitleText();

        // Set background color
        SetBackgroundColor();

        // Setup animations
        m_chestAnimator.ResetTrigger("NewItem");
        // Clearing queued Open and NewItem triggers keeps a trigger left from a previous showing
        // from firing right after Reset.
        m_chestAnimator.ResetTrigger("Open");
        m_chestAnimator.SetTrigger("Reset");

        // This closes the opening animator so that the new showing starts from a closed chest.
        m_chestOpenAnimator.SetBool("Open", false);

        // Setup Chest
        SetChest(chestType);
        ResetDebugUI();

        // With no chest there is nothing to tap. DelayedTap starts the reveal one frame later,
        // after this intro setup has returned, and the smaller burst effect is used.
        if (chestType == ChestType.None)
        {
            // no chest, we open it automatically.
            StartCoroutine(DelayedTap());
            m_burstBottomParent.SetActive(false);
            m_burstMinParent.SetActive(true);
        }
        else
        {
            m_burstBottomParent.SetActive(true);
            m_burstMinParent.SetActive(false);
        }
    }

    protected override void OnOutroStart()
    {
        base.OnOutroStart();

        // Both popup classes publish this quest event when their outro starts.
        QuestEventBus.Publish(
            QuestEvent.Type.TAP_TO_CONTINUE_POPUP_COMPLETED,
            1,
            null
        );
    }

    private void SetTitleText()
    {
        // Each listed sequence type maps to a localized header. IAP, VIDEO_AD and OTHER get an
        // empty title, and any type not listed falls through to the generic event prize header.
        if (rewardSequenceType == RewardSequenceType.LEVEL)
        {
            m_titleText.text    = Localization.GetText("DAILYGIFT_UNLOCK_1.8");
        }
        else if (rewardSequenceType == RewardSequenceType.HEFTYSCHALLENGE)
        {
            m_titleText.text    = Localization.GetText("HeftysReward");
        }
        else if (rewardSequenceType == RewardSequenceType.SEASONAL)
        {
            m_titleText.text    = Localization.GetText("SeasonalEventHeader_Complete");
        }
        else if (rewardSequenceType == RewardSequenceType.MISSION)
        {
            m_titleText.text    = Localization.GetText("MissionPopup_Header");
        }
        else if (rewardSequenceType == RewardSequenceType.MINIMAP)
        {
            m_titleText.text    = Localization.GetText("MiniMap_Completed");
        }
        else if (rewardSequenceType == RewardSequenceType.IAP ||
            rewardSequenceType == RewardSequenceType.VIDEO_AD)
        {
            m_titleText.text    = string.Empty;
        }
        else if (rewardSequenceType == RewardSequenceType.OTHER)
        {
            m_titleText.text    = string.Empty;
        }
        else
        {
            m_titleText.text    = Localization.GetText("EventPrizeHeader");
        }
    }

    private void SetBackgroundColor()
    {
        BackgroundColor backgroundColor;

        // A type with no color entry falls back to the MISSION entry. If that is also missing, the
        // method returns and the art and particles keep their previous colors.
        if (!m_backgroundColorTable.ContainsKey(rewardSequenceType))
        {
            if (m_backgroundColorTable.ContainsKey(RewardSequenceType.MISSION))
            {
                backgroundColor = m_backgroundColorTable[RewardSequenceType.MISSION];
            }
            else
            {
                return;
            }
        }
        else
        {
            backgroundColor = m_backgroundColorTable[rewardSequenceType];
        }


        m_backgroundArt.color   = backgroundColor.backgroundColor;

        m_bottomArt.color       = backgroundColor.bottomColor;

        // The main module is a struct that writes through to the particle system. The
        // MinMaxGradient is a copy, so it has to be assigned back for the new min and max colors
        // to apply.
        var main                    = m_backgroundParticleSystem2.main;
        var rangeColor              = main.startColor;
        rangeColor.colorMin         = backgroundColor.particleSystem2StartColor;
        rangeColor.colorMax         = backgroundColor.particleSystem2EndColor;
        main.startColor             = rangeColor;

        // Stop, Clear and Play restart the system, so particles already emitted with the old
        // colors disappear at once instead of fading out.
        m_backgroundParticleSystem2.Stop();
        m_backgroundParticleSystem2.Clear();
        m_backgroundParticleSystem2.Play();

        var main2                   = m_backgroundParticleSystem3.main;
        var rangeColor2             = main2.startColor;
        rangeColor2.colorMin        = backgroundColor.particleSystem3StartColor;
        rangeColor2.colorMax        = backgroundColor.particleSystem3EndColor;
        main2.startColor            = rangeColor2;

        m_backgroundParticleSystem3.Stop();
        m_backgroundParticleSystem3.Clear();
        m_backgroundParticleSystem3.Play();
    }

    private void DispatchDoneEvent()
    {
        // We only send Chest events if it's not NONE.
        if (chestType != ChestType.None)
        {
            string  npc;

            npc = m_npcRewards.Count <= 0 ? null : m_npcRewards[0];

            Sony.Analytics.Chest_Event(
                rewardSequenceType,
                chestType,
                m_rewardTable,
                npc,
                MissionRewardVisual.CHEST,
                MissionRewardCadence.RANDOM,
                string.Empty);

        }

        if (m_npcRewards.Count > 0)
        {
            foreach (string npcId in m_npcRewards)
            {
                SmurfData smurfData;

                if (string.IsNullOrEmpty(npcId))
                {
                    continue;
                }

                // An NPC id missing from the database is skipped silently; a notification goes out
                // only for entries found there, using the NPC's localized name.
                if (m_smurfDatabase.TryGetSmurfData(npcId, out smurfData))
                {
                    string npcName = Localization.GetText(
                        smurfData.nameLocalizationId);

                    TransactionalManager.instance.SendNotifications(
                        TransactionalManager.NotificationType.SmurfUnlocked,
                        null,
                        npcName);
                }
            }
        }

        // DoneEvent is raised last, after analytics and notifications, whether or not any reward
        // was shown.
        if (DoneEvent != null)
        {
            DoneEvent();
        }
    }

    private IEnumerator DelayedTap()
    {
        // There's no chest, it will start automatically
        // when there's no chest...
        yield return null;

        // The one-frame yield means OnTap runs on the next frame rather than from inside
        // OnIntroStart.
        OnTap();
    }

    private void OnTap()
    {
        HideDebugPanel();

        AdjustRewardIfDebugging();

        // An empty reward set skips all animation and finishes at once, so listeners still receive
        // DoneEvent.
        if (m_npcRewards.Count == 0 && m_rewardTable.Count == 0)
        {
            DispatchDoneEvent();
            return;
        }

        // If it's animating, don't allow taps...
        if (!m_isRewardSequencePlaying)
        {
            m_isRewardSequencePlaying   = true;

            StartCoroutine(PlayRewardSequenceCoroutine());
        }
    }

    /// <summary>
    /// Rewards are shown one after another. Before every reward except the first, and once after
    /// the last, RewardDelayRoutine waits. The count passed to ShowNextRewardSequence picks the
    /// chest-open animation for the first reward and the new-item animation for each later one.
    /// </summary>
    private IEnumerator PlayRewardSequenceCoroutine()
    {
        int count;

        count   = 0;

        // Sort the rewars such that "Coins" are the first ones, followed followed by hearts, and anything else.
        // NPCs are always last.
        List<BoosterType> sortedRewards = new List<BoosterType>(m_rewardTable.Keys);
        // List.Sort is not stable, so boosters with the same rank, for example two that are
        // neither coins, hearts nor NPC unlocks, can appear in either order.
        sortedRewards.Sort(new BoosterTypeSorter());

        foreach (BoosterType boosterType in sortedRewards)
        {
            int quantity = m_rewardTable[boosterType];

            // No delay comes before the first reward, so the chest opens as soon as the sequence
            // starts.
            if (count > 0)
            {
                yield return StartCoroutine(RewardDelayRoutine());
            }

            m_itemIcon.enabled      = true;
            m_itemQantityText.enabled   = true;

            SetupBoosterUI(boosterType, quantity);

            yield return StartCoroutine(ShowNextRewardSequence(count));
            count++;
        }

        if (m_npcRewards.Count > 0)
        {
            for (int i = 0; i < m_npcRewards.Count; i++)
            {
                string  npcRewardId = m_npcRewards[i];
                BasePlaceableData   npcData;

                // The return value is ignored, so npcData is used below whether or not the lookup
                // found an entry.
                m_smurfDatabase.TryGetBasePlaceableData(npcRewardId, out npcData);

                if (count > 0)
                {
                    yield return StartCoroutine(RewardDelayRoutine());
                }

                // NPC rewards hide the icon and quantity used for boosters; only the name text and
                // the loaded model are shown.
                m_itemIcon.enabled      = false;
                m_itemQantityText.enabled   = false;

                // The next reveal waits for the asynchronous model load to finish, so the NPC is
                // attached before the animation shows it.
                yield return StartCoroutine(SetupNPC(
                    npcRewardId,
                    npcData.modelData));

                m_itemNameText.text = Localization.GetText(npcData.nameLocalizationId);

                yield return StartCoroutine(ShowNextRewardSequence(count));

                // If this is the last one, we need to unparent them from the chest, otherwise
                // they will get destroyed.
                if (i == (m_npcRewards.Count - 1))
                {
                    npcAnimationController.transform.SetParent(null, true);
                }
            }
        }

        yield return StartCoroutine(RewardDelayRoutine());

        m_isRewardSequencePlaying   = false;

        DispatchDoneEvent();
    }

    private IEnumerator RewardDelayRoutine()
    {
        float   timer;

        timer   = 0;

        // The timer grows by the frame time and is checked each frame; at 60 fps and 0.5 seconds
        // it runs for about 30 frames unless a tap ends it first.
        while (timer < m_intervalBetweenNewItemDuration)
        {
            timer   += Time.deltaTime;

            // Exit early if they tapped.
            if (MouseInput.GetMouseDown())
            {
                break;
            }

            yield return null;
        }
    }

    private IEnumerator SetupNPC(
        string npcRewardId,
        ModelData modelData
    ) {
        // Only one NPC model exists at a time: each new NPC destroys the previous one, which is
        // why only the last one is detached from the chest.
        if (npcAnimationController)
        {
            Destroy(npcAnimationController.gameObject);
        }
        CollectionNpcAnimationLoader    animLoader = new CollectionNpcAnimationLoader(this);
        AnimationResourceRequest    request = animLoader.GetAnimInstanceAsync(npcRewardId, modelData);
        yield return request;
        npcAnimationController = request.anim;

        // The model is placed at the attach point with zero offset and unit scale. It takes the
        // popup's layer and a foreground sorting order of 10, so it draws inside this UI over the
        // chest art.
        npcAnimationController.transform.SetParent(m_npcAttachPoint);
        npcAnimationController.transform.localPosition  = Vector3.zero;
        npcAnimationController.transform.localScale     = Vector3.one;

        npcAnimationController.gameObject.SetLayerForChildren(gameObject.layer);

        npcAnimationController.SetSortingLayer("Foreground");
        npcAnimationController.SetSortingOrder(10);
    }

    private void SetupBoosterUI(BoosterType boosterType, int quantity)
    {
        m_itemIcon.sprite   = m_iconDatabase.GetIcon(boosterType.ToString());
        // Quantity text is "x" followed by the localized number, e.g. 3 becomes "x" plus
        // ConvertInt(3).
        m_itemQantityText.text  = "x" + Localization.ConvertInt(quantity);

        // Coins take a fixed localized name; every other type takes its name from the booster
        // database.
        if (boosterType == BoosterType.CoinsSingle)
        {
            m_itemNameText.text = Localization.GetText("Coins");
        }
        else
        {
            m_itemNameText.text = m_boosterDatabase.GetLocalizedName(boosterType);
        }
    }

    private IEnumerator ShowNextRewardSequence(int count)
    {
        // The first reward opens the chest. NoChestOpen lets the animator pick the chest-less
        // variant, and the wait uses the open clip's length, so that serialized clip must match
        // the animator's real timing.
        if (count == 0)
        {
            if (m_chestOpeningSfx)
            {
                AudioManager.instance.PlaySoundEffect(m_chestOpeningSfx);
            }

            m_chestAnimator.SetBool("NoChestOpen", chestType == ChestType.None);

            m_chestAnimator.SetTrigger("Open");
            m_chestOpenAnimator.SetBool("Open", true);

            yield return new WaitForSeconds(m_chestOpenAnimationClip.length);
        }
        else
        {
            if (m_individualRewardOpenSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_individualRewardOpenSFX);
            }

            // Later rewards replay only the new-item animation, waiting for that clip's length.
            m_chestAnimator.SetTrigger("NewItem");

            yield return new WaitForSeconds(m_chestNewItemAnimationClip.length);
        }
    }

    /// <summary>
    /// Runs at every intro, so the debug toggle and panel start off each time the popup is shown.
    /// </summary>
    private void ResetDebugUI()
    {
        m_useDebugToggle.isOn   = false;
        m_debugPanel.SetActive(false);
    }

    private void InitializeDebugUI()
    {
        m_debugPanel.SetActive(false);

        m_useDebugToggle.isOn   = false;
    }

    private void HideDebugPanel()
    {

    }

    private void AdjustRewardIfDebugging()
    {
    }

    // MARK: - Subclasses

    // This sorts the rewards such that "Coins" are the first ones, followed by any other
    // booster, unlimited hearts, and then NPCs.
    private class   BoosterTypeSorter   : IComparer<BoosterType>
    {
        // MARK: - Variables

        private static Dictionary<BoosterType, int> s_boosterTypeValueTable;

        // MARK: - Constructor

        static BoosterTypeSorter()
        {
            // The static constructor runs once and ranks every BoosterType value, so Compare can
            // index the table directly for any defined value.
            Array   enums;

            enums   = Enum.GetValues(typeof(BoosterType));

            s_boosterTypeValueTable    = new Dictionary<BoosterType, int>(enums.Length);

            foreach (object value in enums)
            {
                BoosterType t   = (BoosterType)value;

                if (t == BoosterType.CoinsSingle)
                {
                    s_boosterTypeValueTable.Add(t, 0);
                    continue;
                }

                if (t == BoosterType.UnlimitedHearts)
                {
                    s_boosterTypeValueTable.Add(t, 1);
                    continue;
                }

                if (t == BoosterType.NPCUnlock)
                {
                    s_boosterTypeValueTable.Add(t, 3);
                    continue;
                }

                s_boosterTypeValueTable.Add(t, 2);
            }
        }

        // MARK: - IComparer<BoosterType>

        public int Compare(BoosterType x, BoosterType y)
        {
            return (s_boosterTypeValueTable[x]).CompareTo(s_boosterTypeValueTable[y]);
        }
    }
}

/// <summary>
/// Pairs a chest type with the skeleton skin used to draw it; an empty skin name makes SetChest
/// hide the chest.
/// </summary>
[Serializable]
public class    ChestArt
{
    public ChestType    chestType;
    public string           chestSkinName;
}
