/*
 * Shows the flash sale popup when the manager holds an offer that may still be shown, and finishes
 * at once otherwise; the action stays open until the popup raises DoneEvent.
 */
using HutongGames.PlayMaker;
using QuameVio.Purchasing;
using QuameVio.Lannodex;
using static IAMSaleManager;

[ActionCategory("Collection")]
public class CheckActiveFlashSaleAction : CollectionAction {
    public override void OnEnter() {
        base.OnEnter();

        if (IAMSaleManager.Instance.ActiveFlashSaleIAM == null || !IAMSaleManager.Instance.ActiveFlashSaleIAM.IsAllowedToBeShown()) {
            Finish();
            return;
        }

        FlashSalePopup popup = popupService.GetPopup<FlashSalePopup>("FlashSalePopup");
        popup.DoneEvent += FlashSalePopupDone;
        popup.SetData(IAMSaleManager.Instance.ActiveFlashSaleIAM);
        popupService.OpenAndCloseOthers(popup);
    }

    private void FlashSalePopupDone() {
        FlashSalePopup popup = popupService.GetPopup<FlashSalePopup>("FlashSalePopup");
        // Removes the handler added in OnEnter so that a later DoneEvent on the same popup cannot
        // call Finish on this action again.
        popup.DoneEvent -= FlashSalePopupDone;
        Finish();
    }
}
