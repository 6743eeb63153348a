/*
 * Backs a purchase panel for one decoration: it stores the item, its coin price and three
 * callbacks from the opener, and turns clicks into those callbacks. A buy click checks the active
 * pinned quest from PinnedQuestsManager before coins are taken through SmurfInventory.
 * CanUserPurchase compares the saved balance with the price, and BuyButtonClick does not consult
 * it.
 */
using System;
using QuameVio.Lannodex;

public class DecorationDetailViewModel : QuameVio.Windowing.BaseViewModel, IDecorationDetailViewModel
{
    private Action BuyButtonAction;
    private Action CancelButtonAction;
    private Action OpenCoinShopAction;

    public int NpcPrice { get; private set; }
    public DecorationData NpcData { get; private set; }
    private bool IsQuestObject { get; set; }

    /// <summary>
    /// Any of the three actions may be null, and each click method checks before invoking.
    /// </summary>
    public DecorationDetailViewModel (DecorationData _npcData,
                                      int _npcPrice,
                                      bool _isQuestObject,
                                      Action _buyButtonAction,
                                      Action _cancelButtonAction,
                                      Action _openCoinShopAction)
    {
        NpcData = _npcData;
        NpcPrice = _npcPrice;
        IsQuestObject = _isQuestObject;
        BuyButtonAction = _buyButtonAction;
        CancelButtonAction = _cancelButtonAction;
        OpenCoinShopAction = _openCoinShopAction;
    }

    public void BuyButtonClick ()
    {
        var pinData = PinnedQuestsManager.GetActiveEvent();
        if(IsQuestObject &&
            pinData.HasValue)
        {
            // The tooltip opens only when the player is in the quest's location. Progress is read
            // before coins are taken and before BuyButtonAction runs, and progress + 1 is passed
            // as the new value: with 2 starred NPCs placed and an amount of 5, the tooltip gets 2,
            // 3 and 5.
            if(SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId
                == pinData.Value.LocationId)
            {
                var questToolTip = QuameVio.ToolTips.ToolTipService.instance.GetToolTip<QuestProgressToolTip>("QuestProgressToolTip");
                var progress = (int)PinnedQuestsManager.GetProgressForQuest(pinData.Value);
                questToolTip.InitData(new QuestProgressToolTipData(progress,
                                                                   progress + 1,
                                                                   pinData.Value.PinnedQuestAmount,
                                                                   pinData.Value.QuestTitleLocKey));
                QuameVio.ToolTips.ToolTipService.instance.Open(questToolTip);
                Sony.Analytics.PinnedQuest_Event(PinnedQuestEffector.PROGRESS, pinData.Value, progress + 1);
            }
        }

        // Coins are removed whether or not the quest branch ran, and before the buy callback.
        SmurfInventory.RemoveCoins(NpcPrice, CoinEffector.BUYDECORATION, NpcData.id);

        if (BuyButtonAction != null)
        {
            BuyButtonAction();
        }
    }

    public void CancelButtonClick ()
    {
        if (CancelButtonAction != null)
        {
            CancelButtonAction();
        }
    }

    public void OpenCoinShop ()
    {
        if (OpenCoinShopAction != null)
        {
            OpenCoinShopAction ();
        }
    }

    public bool CanUserPurchase ()
    {
        bool canBuy = false;
        // Equal balance and price allow the purchase: 100 coins against a price of 100 returns
        // true.
        int userBalance = SmurfsSaveService.Instance.playerData.GetUnadjustedCoins();
        if (userBalance >= NpcPrice)
        {
            canBuy = true;
        }
        return canBuy;
    }
}
