/*
 * Runs the flow for buying a booster with coins, and the flow for opening the coin store.
 * StartBoosterFlow opens the buy popup and caches the booster, quantity and price. Confirming
 * either spends coins and opens a success popup that grants the boosters, or opens the coin store
 * when coins fall short. The static BlockEvent flag is raised when a flow starts. It is lowered
 * when the player cancels, when the success popup closes, or when the coin-store flow started by
 * StartCoinSmurfberryConversionFlow fails or finishes. Popup handlers are attached on open and
 * detached on close, so repeated flows do not stack them.
 */
using QuameVio;
using QuameVio.Popups;
using QuameVio.Lannodex;

public class LowItemPurchaseFlow
{
    /// <summary>
    /// Static, so it is shared by every instance; each constructor resets it to false.
    /// </summary>
    public static bool BlockEvent = false;

    private IconDatabase m_iconDatabase;
    private SmurfsSaveService m_saveService;
    private IPopupService m_popupService;
    private CoinStoreFlowController m_coinStoreFlowController;
    private CollectionPanesController m_panesController;

    private BoosterType m_currentBoosterForPurchase;
    private int m_currentBoosterPrice;
    private int m_currentBoosterQuantity;

    public LowItemPurchaseFlow(IconDatabase iconDatabase, SmurfsSaveService saveService, IPopupService popupService, CollectionPanesController panesController)
    {
        m_iconDatabase = iconDatabase;
        m_saveService = saveService;
        m_popupService = popupService;
        m_panesController = panesController;
        BlockEvent = false;
    }

    public void StartBoosterFlow(BoosterType boosterType, int quantity, int cost)
    {
        // Clears the previous booster before OpenPurchaseBoosterPopup caches the new one.
        m_currentBoosterForPurchase = BoosterType.None;
        m_currentBoosterPrice = 0;
        m_currentBoosterQuantity = 0;

        OpenPurchaseBoosterPopup(boosterType, quantity, cost);
        BlockEvent = true;
    }

    public void StartCoinSmurfberryConversionFlow(CoinStorePopupV2.ViewLocation location)
    {
        m_coinStoreFlowController = new CoinStoreFlowController(m_panesController);
        m_coinStoreFlowController.StartFlow(m_iconDatabase, location, null);
        // Handlers are attached after StartFlow; HandleCoinStoreFlowEvent detaches both and drops
        // the controller, whichever event fires.
        m_coinStoreFlowController.FailEvent += HandleCoinStoreFlowEvent;
        m_coinStoreFlowController.FinishEvent += HandleCoinStoreFlowEvent;
        BlockEvent = true;
    }

    void HandleCoinStoreFlowEvent()
    {
        m_coinStoreFlowController.FailEvent -= HandleCoinStoreFlowEvent;
        m_coinStoreFlowController.FinishEvent -= HandleCoinStoreFlowEvent;
        m_coinStoreFlowController = null;
        BlockEvent = false;
    }

    void OpenPurchaseBoosterPopup(BoosterType boosterType, int quantity, int cost)
    {
        // cache booster info in the case that it gets switched between popup transitions.
        m_currentBoosterForPurchase = boosterType;
        m_currentBoosterPrice = cost;
        m_currentBoosterQuantity = quantity;

        var popup = m_popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
        popup.CancelEvent += HandleCancelBuyBooster;
        popup.ConfirmEvent += HandleConfirmBuyBooster;
        m_popupService.OpenAndCloseOthers(popup);
        popup.DisplayBooster(boosterType, quantity, cost);
    }

    void HandleCancelBuyBooster()
    {
        ClosePurchaseBoosterPopup();
        BlockEvent = false;
    }

    void HandleConfirmBuyBooster()
    {
        // An equal balance is enough: 100 coins buys a booster costing 100.
        if (m_saveService.playerData.GetCoins() >= m_currentBoosterPrice)
        {
            var coinEffector = CoinEffector.IGNORE;
            // A booster type with no case here, such as None, keeps CoinEffector.IGNORE for the
            // coin removal.
            switch (m_currentBoosterForPurchase)
            {
                case BoosterType.MoreBubbles:
                    coinEffector = CoinEffector.BUYEXTRABUBBLES_LOW;
                    break;
                case BoosterType.RainbowBubble:
                    coinEffector = CoinEffector.BUYRAINBOWBUBBLE_LOW;
                    break;
                case BoosterType.HorizontalZap:
                    coinEffector = CoinEffector.BUYHORIZONTALZAP_LOW;
                    break;
                case BoosterType.VerticalZap:
                    coinEffector = CoinEffector.BUYVERTICALZAP_LOW;
                    break;
                case BoosterType.ColorClear:
                    coinEffector = CoinEffector.BUYCOLORCLEAR_LOW;
                    break;
                case BoosterType.SuperFill:
                    coinEffector = CoinEffector.BUYSUPERFILL_LOW;
                    break;
            }
            // Coins are removed before the success popup grants the boosters.
            SmurfInventory.RemoveCoins(m_currentBoosterPrice, coinEffector, m_currentBoosterQuantity.ToString());

            OpenBoosterGrantedPopup(m_currentBoosterForPurchase, m_currentBoosterQuantity);
        }
        else
        {
            // With too few coins the coin store opens instead, and no booster is granted.
            Sony.IAM.Request("iam.shop.noCoinsPopup", null, null, null);
            m_coinStoreFlowController = new CoinStoreFlowController(m_panesController);
            m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.Normal, null);
        }

        // Runs on both branches, so the buy popup's handlers are detached whether or not the
        // purchase went through.
        ClosePurchaseBoosterPopup();
    }

    void ClosePurchaseBoosterPopup()
    {
        var popup = m_popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
        popup.CancelEvent -= HandleCancelBuyBooster;
        popup.ConfirmEvent -= HandleConfirmBuyBooster;
        m_popupService.ClosePopup(popup);
    }

    void OpenBoosterGrantedPopup(BoosterType rewardType, int rewardAmount)
    {
        var popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
        // Removing before adding keeps at most one subscription of this handler, even if the popup
        // instance is reused.
        popup.CloseEvent -= CloseBoosterGrantedPopup;
        popup.CloseEvent += CloseBoosterGrantedPopup;
        popup.quantity = rewardAmount;
        popup.productIcon = m_iconDatabase.GetIcon(rewardType);
        m_popupService.OpenAndCloseOthers(popup);

        // Boosters go into the inventory when the success popup opens, not when it closes.
        m_saveService.playerData.boosterInventory.Add(rewardType, rewardAmount);
    }

    void CloseBoosterGrantedPopup()
    {
        var popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
        popup.CloseEvent -= CloseBoosterGrantedPopup;
        m_popupService.ClosePopup(popup);
        BlockEvent = false;
    }
}
