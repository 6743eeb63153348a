/// <summary>
/// Movable watch-video button that is attached under a target transform with an ad placement and
/// reward name, shows booster or heart art, and plays a rewarded video when pressed. Where GDPR
/// applies and consent has not yet been asked, the first press shows the consent dialog instead and
/// records that it was shown; a later press plays the video. After a watched video it publishes a
/// quest event and raises onVideoFinished with the result.
/// </summary>
public class RewardedVideoAttachment : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Button btnWatch;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform defaultParent;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text boosterText;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image image;
    [UnityEngine.SerializeField]
    private UnityEngine.Sprite freeBoosterSprite;
    [UnityEngine.SerializeField]
    private UnityEngine.Sprite freeHeartSprite;

    private string rewardForVideo;
    private UnityEngine.Transform attachPoint;
    private Sony.AdLocation placement;

    private void Awake()
    {
        // Registered once in Awake and not removed, since the same object is reused across Attach
        // and Detach.
        btnWatch.onClick.AddListener(OnWatchButtonClicked);
    }

    public event System.Action<bool> onVideoFinished;

    public void Attach(UnityEngine.Transform attachPoint, Sony.AdLocation placement, string rewardName, bool useBoosterArt = true)
    {
        this.placement = placement;

        transform.SetParent(attachPoint);
        // Copies the attach point's world position; local scale is reset to one after reparenting.
        transform.position = attachPoint.position;
        rewardForVideo = rewardName;
        transform.localScale = UnityEngine.Vector3.one;

        if (useBoosterArt == true)
        {
            SetFreeBoosterArt();
        }
        else
        {
            // load heart art
            SetFreeHeartArt();
        }
    }

    public void Detach()
    {
        transform.SetParent(defaultParent);
        // Parks the object at world position (-3000, 0, 0) under its default parent.
        transform.position = new UnityEngine.Vector3(-3000, 0, 0);
    }

    private void SetFreeBoosterArt()
    {
        boosterText.text = QuameVio.Frameworks.Localization.Localization.GetText("Video_Ad", null);
        image.sprite = freeBoosterSprite;
    }

    private void SetFreeHeartArt()
    {
        boosterText.text = QuameVio.Frameworks.Localization.Localization.GetText("video_ad_hearts", null);
        image.sprite = freeHeartSprite;
    }

    private void OnWatchButtonClicked()
    {
        // A missing TargetedAdsConsentPopupShown key counts as 0, so the dialog is shown and the
        // method returns without playing or detaching.
        if (MoPubAndroid.IsGdprApplicable == true &&
            UnityEngine.PlayerPrefs.GetInt("TargetedAdsConsentPopupShown", 0) == 0)
        {
            // ask targeted ads popup consent
            ShowTargetedAdsConsentPopup();
            return;
        }

        if (Sony.Advertising.IsPlacementReady(placement))
        {
            Sony.Advertising.PlayRewardedVideo(placement, rewardForVideo, OnVideoFinished);
        }

        // Detach runs whether or not the placement was ready, so an unready placement still
        // removes the button.
        Detach();
    }

    public void WatchAd()
    {
        OnWatchButtonClicked();
    }

    private void ShowTargetedAdsConsentPopup()
    {
        Sony.Advertising.ShowGdprConsentDialog(null, OnConsentPopupCompleted);
    }

    private void OnConsentPopupCompleted(bool didGrantConsent)
    {
        // The flag is stored before branching, so the dialog is not shown again whatever the
        // answer.
        UnityEngine.PlayerPrefs.SetInt("TargetedAdsConsentPopupShown", 1);
        UnityEngine.PlayerPrefs.Save();

        if (didGrantConsent == true)
        {
            TargetedAdsConsentPopupOnConfirmEvent();
        }
        else
        {
            TargetedAdsConsentPopupOnCancelEvent();
        }
    }

    private void TargetedAdsConsentPopupOnConfirmEvent()
    {
        QuameVio.Lannodex.SmurfsSaveService.Instance.playerData.hasOptedInForTargetedAds = true;
        QuameVio.Lannodex.SmurfsSaveService.Instance.Save(false);

        // special analytic event requested by the publisher
        var data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add("itemName", "targetAds-opted-IN");
        Sony.Analytics.Custom_Event("privacy", data);

        CloseTargetedAdsConsentPopup();
    }

    private void TargetedAdsConsentPopupOnCancelEvent()
    {
        var data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add("itemName", "targetAds-opted-OUT");

        // The stored ad id is added to the opt-out event only when the key exists.
        if (UnityEngine.PlayerPrefs.HasKey("Sony_PlatformAdId") == true)
        {
            // when we open the TargetedAdsPopup, our playerpref is already filled
            data.Add("adid_google", UnityEngine.PlayerPrefs.GetString("Sony_PlatformAdId"));
        }
            
        Sony.Analytics.Custom_Event("privacy", data);

        CloseTargetedAdsConsentPopup();
    }

    private void CloseTargetedAdsConsentPopup()
    {

    }

    private void OnVideoFinished(bool didWatch)
    {
        if (didWatch == true)
        {
            // Published only for a completed view; onVideoFinished listeners hear didWatch either
            // way.
            QuameVio.Lannodex.QuestEventBus.Publish(3000, 1, null);
        }

        if (onVideoFinished != null)
        {
            onVideoFinished(didWatch);
        }
    }
}
