/*
 * Shows a popup that credits a given number of coins. Show fetches the popup, stores the amount
 * and opens it while closing the others. The claim button then closes it and adds the coins.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Lannodex;
using QuameVio.Popups;
using QuameVio.BubbleShooter;

public class OfferWallRewardPopup : ClosePopup
{
    public int rewardValue { get; set; }

    [SerializeField]
    private Button m_claimButton;

    public static void Show(int rewardValue)
    {
        var popupClone = NewPopupService.Instance.GetPopup<OfferWallRewardPopup>(nameof(OfferWallRewardPopup));
        popupClone.rewardValue = rewardValue;

        NewPopupService.Instance.OpenAndCloseOthers(popupClone);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        m_claimButton.onClick.AddListener(DoClosePopup);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        m_claimButton.onClick.RemoveListener(DoClosePopup);
    }

    private void DoClosePopup()
    {
        // validate
        if (rewardValue <= 0)
        {
            // With a zero or negative amount the claim does nothing and the popup stays open.
            return;
        }

        NewPopupService.Instance.ClosePopup(this);

        // Give coins
        SmurfInventory.AddCoins(rewardValue, CoinEffector.OTHER, null, true, default(Vector3));
    }
}
