/*
 * Displays a flash sale offer, counts each display and runs its purchase. SetData records a view
 * and fills the coin, booster icon, quantity and discount texts; the buy button asks
 * PurchaseService for the product, and the result opens either a reward sequence popup or a
 * failure popup. DoneEvent is raised when the flow ends: on close, after the failure popup closes,
 * or after the rewards are granted and saved. The view and purchase counters use the same
 * PlayerPrefs keys that FlashSaleIAMData.IsAllowedToBeShown reads.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.Purchasing;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using static QuameVio.Lannodex.SmurfsSaveService;

public class FlashSalePopup : ConfirmCancelPopup
{
    public event Action DoneEvent;

    [SerializeField]
    private Text m_boosterQuantity;

    [SerializeField]
    private Text m_coinAmount;

    [SerializeField]
    private Text m_discountText;

    [SerializeField]
    private IconDatabase m_iconDatabase;

    [SerializeField]
    private Image[] m_boosterIcons;

    [SerializeField]
    private Button m_buyButton;

    FlashSaleIAMData m_flashSaleIamData;
    IPopupService m_popupService;
    SmurfsSaveService m_saveService;

    /// <summary>
    /// Services are looked up here, so the close and purchase handlers, which read m_popupService,
    /// depend on Start having already run.
    /// </summary>
    void Start()
    {
        m_popupService = NewPopupService.Instance;
        m_saveService = SmurfsSaveService.Instance;

        if (m_buyButton != null)
            m_buyButton.onClick.AddListener(Buy);
    }

    private void OnDestroy()
    {
        if (m_buyButton != null)
            m_buyButton.onClick.RemoveListener(Buy);
    }

    /// <summary>
    /// Closes through the popup service first and then raises DoneEvent, which is what lets
    /// CheckActiveFlashSaleAction finish.
    /// </summary>
    protected override void OnCloseClicked()
    {
        base.OnCloseClicked();

        m_popupService.ClosePopup(this);

        if (DoneEvent != null)
            DoneEvent();
    }

    /// <summary>
    /// Each call counts as one view, so the offer's maxViewCount limits how many times SetData
    /// runs, not how long the popup stays open.
    /// </summary>
    public void SetData(FlashSaleIAMData iamData)
    {
        m_flashSaleIamData = iamData;

        PlayerPrefs.SetInt("FlashSaleIAMViewCount", PlayerPrefs.GetInt("FlashSaleIAMViewCount", 0) + 1);
        PlayerPrefs.Save();

        m_coinAmount.text = $"{Localization.ConvertInt(m_flashSaleIamData.coins)} COINS";

        // Icons are filled from the last slot backwards, and rewards beyond the slot count are
        // skipped; for example, with 3 slots and 2 rewards, slots 2 and 1 get sprites and slot 0
        // keeps its previous sprite.
        int i = m_boosterIcons.Length;

        // Only the largest quantity among the rewards that got an icon slot is shown; rewards of 2
        // and 5 give "x5".
        int biggestBoosterQuantity = int.MinValue;
        foreach (KeyValuePair<BoosterType, int> boosterReward in m_flashSaleIamData.boosterRewards)
        {
            if (i <= 0) break;
            i--;

            m_boosterIcons[i].sprite = m_iconDatabase.GetIcon(boosterReward.Key);

            biggestBoosterQuantity = Mathf.Max(biggestBoosterQuantity, boosterReward.Value);
        }

        m_boosterQuantity.text = $"x{biggestBoosterQuantity.ToString()}";

        m_discountText.text = Localization.GetText(m_flashSaleIamData.discountKey);
    }

    private void Buy()
    {
        // The store product id is a fixed prefix plus the offer's sku, and the attempt event is
        // logged after the purchase request is made.
        string id = $"com.sonypicturestelevision.smurfslostvillage.{m_flashSaleIamData.sku}";
        // The loading indicator turned on here is turned off first thing in HandlePurchaseProduct,
        // whatever the outcome.
        NewPopupService.Instance.LoadingIndicatorVisible = true;

        PurchaseService.Instance.PurchaseProduct(id, HandlePurchaseProduct);
        Sony.Analytics.Store_Event(StoreEffectorEnum.ATTEMPT, id, m_flashSaleIamData.coins, "FlashSalePopup");
    }

    /// <summary>
    /// Purchase callback. On success it bumps the purchase counter, fills the reward sequence popup
    /// with the coins (as CoinsSingle, only when positive) and every booster reward, opens it and
    /// calls fulfill. Inventory is not changed here; HandleRewardSequenceDoneEvent does that once
    /// the sequence is done.
    /// </summary>
    private void HandlePurchaseProduct(string sku, Product product, bool isSuccessful, System.Action fulfill)
    {
        m_popupService.LoadingIndicatorVisible = false;

        if (isSuccessful)
        {
            // This counter is what IsAllowedToBeShown compares against maxPuchaseCount.
            PlayerPrefs.SetInt("FlashSaleIAMPurchaseCount", PlayerPrefs.GetInt("FlashSaleIAMPurchaseCount", 0) + 1);
            PlayerPrefs.Save();

            RewardSequencePopup popup = m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.chestType = ChestType.None;
            popup.rewardSequenceType = RewardSequenceType.IAP;

            // Clearing first keeps rewards from an earlier sequence out of this one.
            popup.ClearRewards();

            if (m_flashSaleIamData.coins > 0)
            {
                popup.SetBoosterReward(BoosterType.CoinsSingle, m_flashSaleIamData.coins);
            }

            foreach (KeyValuePair<BoosterType, int> boosterReward in m_flashSaleIamData.boosterRewards)
            {
                popup.SetBoosterReward(boosterReward.Key, boosterReward.Value);
            }

            // The handler is attached before the popup opens, so it is in place before the popup
            // can report done.
            popup.DoneEvent += HandleRewardSequenceDoneEvent;
            m_popupService.OpenAndCloseOthers(popup);

            if (fulfill != null)
                fulfill();
        }
        else
        {
            // The failure event is logged only when the store returned a product, since its id
            // comes from the product definition.
            if (product != null)
                Sony.Analytics.Store_Event(StoreEffectorEnum.FAIL, product.definition.id, m_flashSaleIamData.coins, "FlashSalePopup");

            ExtraClosePopup popup = m_popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
            popup.CloseEvent += HandleFailPopupCloseEvent;

            m_popupService.OpenAndCloseOthers(popup);
        }
    }

    /// <summary>
    /// Unhooks from the failure popup, closes it and then ends the flow by raising DoneEvent.
    /// </summary>
    private void HandleFailPopupCloseEvent()
    {
        ExtraClosePopup popup = m_popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
        popup.CloseEvent -= HandleFailPopupCloseEvent;

        m_popupService.ClosePopup(popup);

        if (DoneEvent != null)
            DoneEvent();
    }

    /// <summary>
    /// Grants the same rewards that the sequence showed (coins when positive, then each booster)
    /// only after the player has finished the sequence, then saves with sync and ends the flow.
    /// </summary>
    private void HandleRewardSequenceDoneEvent()
    {
        RewardSequencePopup popup = m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
        popup.DoneEvent -= HandleRewardSequenceDoneEvent;

        m_popupService.ClosePopup(popup);

        RewardData rewardData = new RewardData();
        if (m_flashSaleIamData.coins > 0)
        {
            rewardData.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, m_flashSaleIamData.coins));
        }

        foreach (KeyValuePair<BoosterType, int> boosterReward in m_flashSaleIamData.boosterRewards)
        {
            rewardData.boosters.Add(new BoosterTouple(boosterReward.Key, boosterReward.Value));
        }

        RewardSystemService.Instance.UpdateRewardDataInInventory(rewardData, RewardSequenceType.IAP);

        // Saving with sync right after the inventory update stores the granted rewards before
        // DoneEvent hands control back.
        m_saveService.Save(shouldSync: true);

        if (DoneEvent != null)
            DoneEvent();
    }
}
