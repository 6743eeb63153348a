/*
 * Shows a sale button in one of two modes: a flash sale from IAMSaleManager when one is active and
 * allowed, otherwise a legacy sale configured in GameConstants.iamSaleInfo and gated by a
 * messaging SDK message. Initialization waits for game constants, picks the mode once into
 * m_isLegacy, then either hides the art or shows it and starts a per-second countdown coroutine
 * that hides it at expiry. Clicks route to the popup for that mode. Purchase fulfillments,
 * received only while enabled, raise the legacy purchase count in PlayerPrefs or recheck the flash
 * sale. The static BtnStatus exposes the latest outcome to other code.
 */
using System;
using System.Collections.Generic;
using Sony;
using SwrveUnity.Messaging;
using System.Collections;
using QuameVio.Purchasing;
using QuameVio.Lannodex;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.Purchasing;

public class IamSaleButton : MonoBehaviour {

    [SerializeField] private GameObject m_artObject;
    [SerializeField] private Text m_timerLabel;
    [SerializeField] private Text m_saleLabel;
    [SerializeField] private Button m_saleButton;

    public enum Status { INITING, HIDDEN, SHOWN }
    /// <summary>
    /// Static, so every instance shares it and the last one to run setup decides its value; it
    /// stays INITING while setup waits for constants to load.
    /// </summary>
    public static Status BtnStatus = Status.INITING;
    
    /// <summary>
    /// Set once in Setup and read by ShowIAM and OnSalePurchased, so clicks and purchases always
    /// follow the mode chosen at setup time.
    /// </summary>
    bool m_isLegacy;
    /// <summary>
    /// The same trigger is used to fetch the message for the visibility check and to request it on
    /// click.
    /// </summary>
    string iamTrigger = "iam.saleButton";

    void Awake() {
        if(m_saleButton)
            m_saleButton.onClick.AddListener(ShowIAM);
        // The art starts hidden so nothing is visible until Setup has decided.
        m_artObject.SetActive(false);
        Initialize();
    }

    public void Initialize() {
        BtnStatus = Status.INITING;
        // Without connectivity the button is marked hidden and Setup is never scheduled, so
        // m_isLegacy keeps its default of false.
        if(Application.internetReachability == NetworkReachability.NotReachable) {
            BtnStatus = Status.HIDDEN;
            return;
        }

        // Setup removes its own handler first, so a later load event cannot run it a second time.
        if(GameConstants.ConstantsLoaded) Setup();
        else GameConstants.ConstantsLoadedEvent += Setup;
    }

    void Setup() {
        GameConstants.ConstantsLoadedEvent -= Setup;
        // Legacy mode is chosen unless a flash sale exists and is allowed; for example, a non-null
        // sale whose IsAllowedToBeShown returns false still gives legacy mode.
        m_isLegacy = !(IAMSaleManager.Instance.ActiveFlashSaleIAM != null && IAMSaleManager.Instance.ActiveFlashSaleIAM.IsAllowedToBeShown());
        if(m_isLegacy)
            SetupForLegacySale();
        else
            SetupForFlashSale();
    }

    void SetupForFlashSale() {
        SmurfsSaveService save = FindObjectOfType<SmurfsSaveService>();
        // A player who has not completed any level (index below zero) never sees the button.
        if(save.playerData.highestLevelCompletedIndex < 0) {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }
        bool unavailable = !ServerTime.isServerTimeFetched 
            || CoppaCompliance.IsMinor 
            || IAMSaleManager.Instance.ActiveFlashSaleIAM == null
            || !IAMSaleManager.Instance.ActiveFlashSaleIAM.IsAllowedToBeShown()
            || !PurchaseService.Instance.PurchaseEnabled();
        
        if(unavailable && m_artObject != null) {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }
        m_saleLabel.text = Localization.GetText(IAMSaleManager.Instance.ActiveFlashSaleIAM.discountKey);
        m_artObject.SetActive(true);
        StartCoroutine(CountdownForSplashSale());
        BtnStatus = Status.SHOWN;
    }

    IEnumerator CountdownForSplashSale() {
        while(m_artObject.activeSelf) {
            // The remaining time is measured against the local clock, while the legacy
            // availability check uses server time.
            TimeSpan timeLeft = IAMSaleManager.Instance.ActiveFlashSaleIAM.activeEndDate - DateTimeOffset.Now;
            // Days are folded into hours, so 1 day, 2 hours, 5 minutes and 9 seconds shows as
            // "26:05:09".
            m_timerLabel.text = GetDoubleDigitString(timeLeft.Hours + timeLeft.Days * 24) + ":" + GetDoubleDigitString(timeLeft.Minutes) + ":" + GetDoubleDigitString(timeLeft.Seconds);

            // Hiding the art also ends the while loop, so the label keeps the last value written.
            if(timeLeft.TotalSeconds <= 0) {
                m_artObject.SetActive(false);
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    void SetupForLegacySale() {
        if(GameConstants.iamSaleInfo == null) {
            LogIt.Warn(this, "null iamSaleInfo");
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }

        SmurfsSaveService save = FindObjectOfType<SmurfsSaveService>();
        if(save.playerData.highestLevelCompletedIndex < 0) {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }
        
        // The sale id comes from the start date; a new id overwrites the stored one and resets the
        // purchase counter, so each sale window has its own maxPurchases allowance.
        string saleId = "SALE_" + GameConstants.iamSaleInfo.startDate;
        int purchases = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
        if(saleId != PlayerPrefs.GetString("Sony_IamSaleID", string.Empty)) {
            //Reset sale
            PlayerPrefs.SetString("Sony_IamSaleID", saleId);
            PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", 0);
        }
        
        // The button is shown only if a message exists for the trigger and ShouldMessageShow
        // accepts it.
        SwrveBaseMessage message = SwrveComponent.Instance.SDK.GetBaseMessage(iamTrigger, null);
        if(message == null || !ShouldMessageShow(message)) {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }

        // Hidden when the cap is reached, server time is unknown, the player is a minor, server
        // time lies outside startDate..endDate, or purchasing is disabled; for example,
        // maxPurchases 2 with 2 recorded purchases hides it.
        bool unavailable = purchases >= GameConstants.iamSaleInfo.maxPurchases
            || !ServerTime.isServerTimeFetched 
            || CoppaCompliance.IsMinor 
            || GameConstants.iamSaleInfo.startDate > ServerTime.GetCurrentServerDateTime() 
            || GameConstants.iamSaleInfo.endDate < ServerTime.GetCurrentServerDateTime()
            || !PurchaseService.Instance.PurchaseEnabled();

        if(unavailable && m_artObject != null) {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }
        m_saleLabel.text = Localization.GetText("storeBanner_SALE");
        m_artObject.SetActive(true);
        StartCoroutine(CountdownForLegacy());
        BtnStatus = Status.SHOWN;
    }

    IEnumerator CountdownForLegacy() {
        while(m_artObject.activeSelf) {
            TimeSpan timeLeft = GameConstants.iamSaleInfo.endDate - DateTimeOffset.Now;
            m_timerLabel.text = GetDoubleDigitString(timeLeft.Hours + timeLeft.Days * 24) + ":" + GetDoubleDigitString(timeLeft.Minutes) + ":" + GetDoubleDigitString(timeLeft.Seconds);

            if(timeLeft.TotalSeconds <= 0) {
                m_artObject.SetActive(false);
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public void ShowIAM() {
        // Clicks are ignored while the loading screen is up.
        if (QuameVio.BubbleShooter.LoadingScreen.isLoading) return;
        if(m_isLegacy)
            ShowIAMLegacy();
        else
            ShowIAMFlashSale();
    }

    void ShowIAMLegacy() {
        int purchases = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
        // The IAM is requested only while under the purchase cap; otherwise the button hides
        // itself.
        if(purchases < GameConstants.iamSaleInfo.maxPurchases) {
            IAM.Request(iamTrigger, null, null, "saleButton");
        }
        else {
            m_artObject.SetActive(false);
        }
    }

    void ShowIAMFlashSale() {
        // The popup is fetched by name, given the active sale, and opened while others are closed.
        FlashSalePopup popup = NewPopupService.Instance.GetPopup<FlashSalePopup>("FlashSalePopup");
        popup.SetData(IAMSaleManager.Instance.ActiveFlashSaleIAM);
        NewPopupService.Instance.OpenAndCloseOthers(popup);
    }

    void OnSalePurchased(Product p) {
        // Fulfillments are ignored once the button is hidden, in either mode.
        if(BtnStatus == Status.HIDDEN) return;
        
        if(m_isLegacy)
            OnSalePurchasedLegacy();
        else
            OnSalePurchasedFlashSale();
    }

    void OnSalePurchasedLegacy() {
        int purchases = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
        purchases++;
        // The count is persisted before the cap check; with a cap of 3, the third purchase stores
        // 3 and hides the button.
        PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", purchases);
        if(purchases >= GameConstants.iamSaleInfo.maxPurchases) {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
        }
    }

    void OnSalePurchasedFlashSale() {
        // After a purchase the flash sale is re-evaluated, and the button hides if it can no
        // longer be shown.
        if(IAMSaleManager.Instance.ActiveFlashSaleIAM == null 
           || !IAMSaleManager.Instance.ActiveFlashSaleIAM.IsAllowedToBeShown()) {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
        }
    }

    void OnEnable() {
        // Subscribing here and unsubscribing in OnDisable means a disabled button receives no
        // purchase events.
        PurchaseService.Instance.ProductFulfilled += OnSalePurchased;
    }

    void OnDisable() {
        PurchaseService.Instance.ProductFulfilled -= OnSalePurchased;
    }

    string GetDoubleDigitString(int input) {
        // Pads single digits, so 7 becomes "07", while 12 stays "12".
        if(input < 10)
            return "0" + input;
        return input.ToString();
    }
    
    bool ShouldMessageShow(SwrveBaseMessage swrveBaseMessage) {
        // Only a SwrveMessage with at least one format passes, and only the buttons of its first
        // format are examined.
        SwrveMessage swrveMessage = swrveBaseMessage as SwrveMessage;

        if(swrveMessage == null) return false;
        if(swrveMessage.Formats == null || swrveMessage.Formats.Count == 0) return false;
        List<SwrveButton> buttons = swrveMessage.Formats[0].Buttons;

        if(buttons.Count == 0) return true; //If there's no customized buttons, it's not personalized and can be shown

        bool ownsOffer = false;
        for(int i = 0; i < buttons.Count; i++) {
            // Only custom-action buttons can carry an offer payload.
            if(buttons[i].ActionType != SwrveActionType.Custom) continue;

            string action = buttons[i].Action;
            if(string.IsNullOrEmpty(action)) continue; //Assume offer is still valid.

            if(!action.Contains("iap-{")) continue;//Assume this is another (not our) payload. Take a look at the next button.

            // Removing the prefix leaves the JSON object that follows it for jsonDecode to parse.
            action = action.Replace("iap-", string.Empty);
            Hashtable payload = MiniJSON.jsonDecode(action) as Hashtable;
            if(payload == null) continue; //Assume offer is still valid.

            // The loop stops at the first payload offering something owned, so a later button
            // cannot reset the result to false.
            ownsOffer = DoesPlayerOwnAnyOfferedSmurf(payload);

            if(ownsOffer) break;
        }

        //Message is only valid if the player does not own any of the offered smurfs
        return !ownsOffer;
    }

    bool DoesPlayerOwnAnyOfferedSmurf(Hashtable payload) {
        SmurfsSaveService save = SmurfsSaveService.Instance;
        string npcUnlock = null;
        // Either capitalization of the key is accepted, and "NPCUnlock" takes precedence when both
        // exist.
        if(payload.ContainsKey("NPCUnlock")) npcUnlock = "NPCUnlock";
        else if(payload.ContainsKey("npcUnlock")) npcUnlock = "npcUnlock";
            
        if(!string.IsNullOrEmpty(npcUnlock)) {
            //Take a look at the offered NPCs. If one is owned, then there's no use in showing this offer.
            string npcs = payload[npcUnlock] as string;
            if(!string.IsNullOrEmpty(npcs)) {
                // The value is a comma-separated list whose entries are trimmed, so "a, b" yields
                // "a" and "b"; only ids that the database types as NpcType.SMURF are checked
                // against the unlocked list.
                string[] npcs_arr = npcs.Split(',');
                foreach(string npcId in npcs_arr) {
                    string tmp = npcId.Trim();
                    if(SmurfDatabase.Instance.GetNpcType(tmp) != NpcType.SMURF) continue;
                    if(save.playerData.unlockedNPCs.Contains(tmp)) {
                        return true;   
                    }
                }
            }
        }
        return false;
    }
}
