/*
 * Doubles an end-of-level video ad berry reward. When a reward is pending, a success popup shows
 * twice the amount. Closing it swaps the original berries for the doubled amount, clears the
 * pending reward, saves and finishes. Without a pending reward, the action finishes at once.
 */
using HutongGames.PlayMaker;
using QuameVio.Lannodex;

[ActionCategory("Collection")]
public class RewardEndLevelVideoAdAction : CollectionAction
{
    PurchaseSuccessPopup m_purchaseSuccessPopup;

    public override void OnEnter()
    {
        base.OnEnter();

        if(saveService.playerData.adSmurfberryReward > 0)
        {
            m_purchaseSuccessPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            m_purchaseSuccessPopup.CloseEvent += ClosePopupEvent;

            // The popup shows the doubled total: a pending reward of 5 is displayed as 10.
            m_purchaseSuccessPopup.quantity = saveService.playerData.adSmurfberryReward * 2;
            m_purchaseSuccessPopup.productIcon = IconDatabase.GetIcon(BoosterType.SmurfberrySingle);
            m_purchaseSuccessPopup.prefixWithX = false;
                        
            popupService.OpenAndGoToFrontOfQueue(m_purchaseSuccessPopup);
        }
        else
        {
            Finish();
        }
    }

    void ClosePopupEvent()
    {
        m_purchaseSuccessPopup.CloseEvent -= ClosePopupEvent;
        popupService.ClosePopup(m_purchaseSuccessPopup);
        m_purchaseSuccessPopup = null;

        // The check is repeated because the popup closes later; if the reward was cleared in the
        // meantime, no berries move.
        if(saveService.playerData.adSmurfberryReward > 0)
        {
            // With a reward of 5, 5 berries are removed and 10 are added, so the inventory changes
            // by +5 and the 10 carry the VIDEO_AD effector.
            SmurfInventory.RemoveBerries(saveService.playerData.adSmurfberryReward, BerryEffector.IGNORE);
            SmurfInventory.AddBerries(saveService.playerData.adSmurfberryReward * 2, BerryEffector.VIDEO_AD, null, true);
            // Clearing the reward and saving makes the next entry take the else branch, so the
            // doubling cannot repeat.
            saveService.playerData.adSmurfberryReward = 0;
            saveService.Save(false);
        }

        Finish();
    }
}
