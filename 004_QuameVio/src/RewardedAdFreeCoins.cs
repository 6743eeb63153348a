/*
 * Drives the collection screen's rewarded-video button and its first-time-use overlay. Reward
 * bounds come from GameConstants, read in Awake or once the constants finish loading, and they
 * select a coin or smurfberry reward. A poll every 5 seconds reveals the button once the ad
 * placement is ready and then stops. A click may first show a GDPR consent dialog, and otherwise
 * plays the video. A watched video opens a reward sequence popup whose done event credits the
 * rolled reward and saves, and RewardedVideoFinished fires once after that popup closes or a video
 * goes unwatched.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using QuameVio.Popups;
using System;
using QuameVio.Lannodex;
using System.Collections.Generic;
using Sony;

public class RewardedAdFreeCoins : MonoBehaviour
{

    #region READONLY

    /// <summary>
    /// Coins are chosen whenever both coin bounds are positive, even if smurfberry bounds are set
    /// too.
    /// </summary>
    private enum VideoAdsRewardType
    {
        coins,
        smurfberries
    }

    #endregion

    #region UnityScene Variables

    [SerializeField] private PlayMakerFSM m_playmakerFSM;
    [SerializeField] private Button videoBtn;

    [SerializeField] private GameObject m_coinsVersion;
    [SerializeField] private GameObject m_smurfberriesVersion;
    [SerializeField] private GameObject m_shineVFX;

    /// <summary>
    /// First-time overlay whose button and art mirror the regular button.
    /// </summary>
    [SerializeField] private GameObject m_ftueGroup;
    [SerializeField] private Button m_ftueVideoButton;
    [SerializeField] private GameObject m_ftueCoinVersion;
    [SerializeField] private GameObject m_ftueSmurfberriesVersion;
    [SerializeField] private GameObject m_ftueShineVFX;

    #endregion

    #region Class Variables

    /// <summary>
    /// Listeners are dropped after one dispatch, so each must subscribe again for the next video.
    /// </summary>
    public event Action RewardedVideoFinished;

    private RewardData m_rewardData;
    private IPopupService m_popupService;
    private SmurfsSaveService m_saveService;

    /// <summary>
    /// Stays at its default, coins, when neither bound pair is positive, because Setup assigns it
    /// only on a match.
    /// </summary>
    private VideoAdsRewardType m_rewardType;

    private int m_minSmurfberryReward;
    private int m_maxSmurfberryReward;
    private int m_minCoinsReward;
    private int m_maxCoinsReward;

    private bool m_isVideoAdsEnabled;
    /// <summary>
    /// Records an FTUE request made before the button could be shown, so the next successful poll
    /// opens the overlay.
    /// </summary>
    private bool m_shouldShowFtue;
    /// <summary>
    /// Blocks repeat clicks from the moment a video is requested until the button is next revealed.
    /// </summary>
    private bool m_isVideoAdClicked;

    #endregion

    #region Unity Propeties

    // Use this for initialization
    private void Awake()
    {
        m_shouldShowFtue = false;
        m_isVideoAdClicked = false;
        m_popupService = NewPopupService.Instance;
        m_saveService = SmurfsSaveService.Instance;
        // Both buttons start hidden and are revealed only by CheckToShowAdButton.
        videoBtn.gameObject.SetActive(false);
        m_ftueGroup.SetActive(false);

        videoBtn.onClick.AddListener(ShowAd);
        m_ftueVideoButton.onClick.AddListener(ShowAd);

        // If the constants have not loaded, Setup is deferred to the load event and Awake returns
        // early.
        if (GameConstants.ConstantsLoaded == false)
        {
            GameConstants.ConstantsLoadedEvent += OnConstantsLoaded;
            return;
        }
        Setup();
    }

    private void OnConstantsLoaded()
    {
        // Unsubscribing first means this handler runs Setup only once.
        GameConstants.ConstantsLoadedEvent -= OnConstantsLoaded;
        Setup();
    }

    private void Setup()
    {
        m_minCoinsReward = GameConstants.GetInt("COLLECTION_AD_COINS_MIN_AMOUNT");
        m_maxCoinsReward = GameConstants.GetInt("COLLECTION_AD_COINS_MAX_AMOUNT");
        m_minSmurfberryReward = GameConstants.GetInt("COLLECTION_AD_SMURFBERRIES_MIN_AMOUNT");
        m_maxSmurfberryReward = GameConstants.GetInt("COLLECTION_AD_SMURFBERRIES_MAX_AMOUNT");

        // A pair counts only when both its min and max are positive; for example, coins 0/0 with
        // berries 5/10 enables ads with berries, while coins 10/0 alone enables nothing.
        m_isVideoAdsEnabled = (m_minCoinsReward > 0 && m_maxCoinsReward > 0) ||
                              (m_minSmurfberryReward > 0 && m_maxSmurfberryReward > 0);

        if (m_minCoinsReward > 0 && m_maxCoinsReward > 0)
        {
            m_rewardType = VideoAdsRewardType.coins;
        }
        else if (m_minSmurfberryReward > 0 && m_maxSmurfberryReward > 0)
        {
            m_rewardType = VideoAdsRewardType.smurfberries;
        }

        UpdateArt();
        // Polls by method name, first after 1 second and then every 5 seconds, until a ready
        // placement makes CheckToShowAdButton call CancelInvoke.
        InvokeRepeating("CheckToShowAdButton", 1f, 5f);

        if (m_shineVFX != null)
        {
            // Glimmer is on only when the constant is exactly 1, and the FTUE shine copies the
            // regular shine; neither is touched when the regular shine is missing.
            bool shouldShine =
                (GameConstants.GetInt("COLLECTION_AD_BUTTON_GLIMMER") == 1) ? true : false;
            m_shineVFX.SetActive(shouldShine);
            m_ftueShineVFX.SetActive(m_shineVFX.activeSelf);
        }
    }

    private void UpdateArt()
    {
        // Each FTUE art object follows its regular counterpart, so both groups always show the
        // same reward type.
        m_coinsVersion.SetActive(m_rewardType == VideoAdsRewardType.coins);
        m_ftueCoinVersion.SetActive(m_coinsVersion.activeSelf);

        m_smurfberriesVersion.SetActive(m_rewardType == VideoAdsRewardType.smurfberries);
        m_ftueSmurfberriesVersion.SetActive(m_smurfberriesVersion.activeSelf);
    }

    #endregion

    #region Unity Functions

    #region PUBLIC

    /// <summary>
    /// Runs a poll now: if the button is visible, the overlay opens at once, and otherwise the
    /// request is stored for a later successful poll.
    /// </summary>
    public void ShowAdFTUE()
    {
        CheckToShowAdButton();
        if (videoBtn.gameObject.activeInHierarchy)
        {
            m_ftueGroup.SetActive(true);
        }
        else
        {
            m_shouldShowFtue = true;
        }
    }

    private void CheckIfFTUE()
    {
        // Any click while the overlay is up dismisses it, marks it as shown in player data and
        // saves.
        if (m_ftueGroup.activeInHierarchy)
        {
            m_shouldShowFtue = false;
            m_ftueGroup.gameObject.SetActive(false);
            m_saveService.playerData.rewardedAdsFTUEShown = true;
            m_saveService.Save(false);
        }
    }

    private void CheckToShowAdButton()
    {
        // When ready, the overlay is opened if it was requested, the click guard is reset and the
        // button is shown; CancelInvoke then stops all pending invokes on this component, ending
        // the poll.
        if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.COLLECTIONCOINS))
        {
            if (m_shouldShowFtue && !m_ftueGroup.activeSelf)
            {
                m_ftueGroup.SetActive(true);
            }

            m_isVideoAdClicked = false;
            videoBtn.gameObject.SetActive(true);
            CancelInvoke();
        }
    }

    private void ShowAd()
    {
        // The overlay is dismissed before the click guard is checked, so even a blocked click
        // closes it.
        CheckIfFTUE();

        if (m_isVideoAdClicked)
        {
            return;
        }

        // Consent is asked for only when GDPR is reported as applicable and the PlayerPrefs flag
        // says the dialog was never completed; that click does not play a video.
        bool? isGdprApplicable = MoPubAndroid.IsGdprApplicable;
        if (isGdprApplicable == true &&
            isGdprApplicable.HasValue &&
            PlayerPrefs.GetInt("TargetedAdsConsentPopupShown", 0) == 0)
        {
            ShowTargetedAdsConsentPopup();
        }
        else
        {
            // The placement is checked again because it may have stopped being ready since the
            // button appeared.
            if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.COLLECTIONCOINS))
            {
                Sony.Advertising.PlayRewardedVideo(Sony.AdLocation.COLLECTIONCOINS, "coins", OnVideoFinished);
                // The guard is set after the request and cleared only when the button is next
                // revealed.
                m_isVideoAdClicked = true;
            }
        }
    }

    private void ShowTargetedAdsConsentPopup() {
        Advertising.ShowGdprConsentDialog(null, OnConsentPopupCompleted);
    }

    private void OnConsentPopupCompleted(bool didGrantConsent) {
        // The flag is written whatever the answer, so the dialog appears at most once per set of
        // PlayerPrefs.
        PlayerPrefs.SetInt("TargetedAdsConsentPopupShown", 1);
        PlayerPrefs.Save();
        if (didGrantConsent) {
            TargetedAdsConsentPopupOnConfirmEvent();
        } else {
            TargetedAdsConsentPopupOnCancelEvent();
        }
    }
        
    private void TargetedAdsConsentPopupOnConfirmEvent() {
        // Only opting in changes save data; both paths report a "privacy" analytics event.
        QuameVio.Lannodex.SmurfsSaveService.Instance.playerData.hasOptedInForTargetedAds = true;
        QuameVio.Lannodex.SmurfsSaveService.Instance.Save(false);
        Dictionary<string, object> eventResults = new Dictionary<string, object>();
        eventResults.Add("itemName", "targetAds-opted-IN");

        Sony.Analytics.Custom_Event("privacy", eventResults);
        CloseTargetedAdsConsentPopup();
    }

    private void TargetedAdsConsentPopupOnCancelEvent() {
        Dictionary<string, object> eventResults = new Dictionary<string, object>();
        eventResults.Add("itemName", "targetAds-opted-OUT");
        // The stored platform ad id is added to the opt-out event only when that PlayerPrefs key
        // exists.
        if (PlayerPrefs.HasKey("Sony_PlatformAdId")) {
            eventResults.Add("adid_google", PlayerPrefs.GetString("Sony_PlatformAdId"));
        }

        Sony.Analytics.Custom_Event("privacy", eventResults);
        CloseTargetedAdsConsentPopup();
    }

    private void CloseTargetedAdsConsentPopup() { }

    #endregion

    #region PRIVATE

    #region FLOW

    private void OnVideoFinished(bool didWatch)
    {
        // A watched video opens the reward popup and adds one RewardedVideo quest step, while an
        // unwatched one raises RewardedVideoFinished straight away.
        if (didWatch)
        {
            OpenRewardSequencePopup();
            QuestEventBus.Publish((int)QuestCollectionGoals.RewardedVideo, 1);
        }
        else
        {
            DispatchRewardVideoEvent();
        }

        // In both cases the button is hidden and polling restarts until the next ad is ready.
        videoBtn.gameObject.SetActive(false);
        InvokeRepeating("CheckToShowAdButton", 1f, 5f);
    }

    private void RewardSequenceDoneCallback()
    {
        SmurfsSaveService.Instance.Save(true);
    }

    private void DispatchRewardVideoEvent()
    {
        // The event is invoked and then set to null, so listeners get a single call and later
        // dispatches do nothing until someone subscribes again.
        if (RewardedVideoFinished != null)
        {
            RewardedVideoFinished();
            RewardedVideoFinished = null;
        }
    }

    private void OpenRewardSequencePopup()
    {
        // A fresh RewardData per video replaces the previous one, and OnRewardSequenceDone credits
        // whichever object is current.
        m_rewardData = new RewardData();
        if (m_rewardType == VideoAdsRewardType.coins)
        {
            BoosterTouple boosterTouple = new BoosterTouple();
            boosterTouple.booster = BoosterType.CoinsSingle;
            // The amount is rolled later by GetRolledQuantity from these min and max values.
            boosterTouple.isQuantityRandom = true;
            boosterTouple.minQuantity = m_minCoinsReward;
            boosterTouple.maxQuantity = m_maxCoinsReward;
            m_rewardData.boosters.Add(boosterTouple);
        }
        else
        {
            BoosterTouple boosterTouple = new BoosterTouple();
            boosterTouple.booster = BoosterType.SmurfberrySingle;
            boosterTouple.isQuantityRandom = true;
            boosterTouple.minQuantity = m_minSmurfberryReward;
            boosterTouple.maxQuantity = m_maxSmurfberryReward;
            m_rewardData.boosters.Add(boosterTouple);
        }

        RewardSequencePopup popup = m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
        popup.chestType = ChestType.None;
        popup.rewardSequenceType = RewardSequenceType.VIDEO_AD;
        // The popup is fetched by name and may hold earlier rewards, so it is cleared before the
        // new ones are set.
        popup.ClearRewards();

        foreach (BoosterTouple boosterTouple in m_rewardData.boosters)
        {
            // NPC unlock entries are skipped, and a roll of 0 logs a warning instead of adding a
            // zero reward.
            if (boosterTouple.booster != BoosterType.NPCUnlock)
            {
                int quantity = boosterTouple.GetRolledQuantity();
                if (quantity > 0)
                {
                    popup.SetBoosterReward(boosterTouple.booster, quantity);
                }
                else
                {
                    Debug.LogWarning("Quantity is 0.");
                }
            }
        }
        // Subscribed once per video and removed in CloseRewardSequencePopup, so handlers do not
        // accumulate across videos.
        popup.DoneEvent += OnRewardSequenceDone;

        // Show reward sequence popup
        m_popupService.OpenAndGoToFrontOfQueue(popup);
    }

    private void OnRewardSequenceDone()
    {
        // The popup closes and RewardedVideoFinished fires before the reward is added to the
        // inventory and saved.
        CloseRewardSequencePopup();
        RewardSystemService.Instance.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.VIDEO_AD);
        m_saveService.Save(true);
    }

    private void CloseRewardSequencePopup()
    {
        // The popup is looked up by name again rather than reusing the instance opened earlier.
        RewardSequencePopup popup = m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
        popup.DoneEvent -= OnRewardSequenceDone;
        m_popupService.ClosePopup(popup);

        DispatchRewardVideoEvent();
    }

    #endregion

    #endregion

    #endregion

}
