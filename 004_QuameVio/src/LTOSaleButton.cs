/*
 * Shows limited-time bundle buttons, up to m_artObject.Length. Setup filters LTO_BUNDLE store
 * items by their server-time window, by ownership and by a per-bundle sale id in PlayerPrefs. It
 * sorts them by slot and priority, gives each button character, decoration or default art, and
 * starts a countdown per button. m_ltoStoreItemData records which bundle each button shows, for
 * ShowLtoSale and the purchase handler. Setup runs again after a purchase that matches a shown
 * bundle or when a countdown expires.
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
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

public class LTOSaleButton : MonoBehaviour {

    [SerializeField]
    private CollectionPanesController m_collectionsPanesController;
    [SerializeField]
    private IconDatabase m_iconDatabase;
    [SerializeField]
    private SmurfThumbnailIconDatabase m_smurfIconDatabase;
    [SerializeField]
    private GameObject[] m_artObject;
    [SerializeField]
    private Image[] m_smurfArt;
    [SerializeField]
    private GameObject[] m_defaultArt;
    [SerializeField]
    private Text[] m_timerLabel;
    [SerializeField]
    private Image[] m_decorationArt;

    /// <summary>
    /// Entry i belongs to button i, because bundles are appended in the order buttons are filled.
    /// </summary>
    List<StoreItemData> m_ltoStoreItemData;
    
    private CoinStoreFlowController m_coinStoreFlowController;
    
    // Use this for initialization
    void Start() {
        for(int i = 0; i < m_artObject.Length; i++) m_artObject[i].SetActive(false);
        
        // Subscribed in Start and removed in OnDestroy, so purchases are still handled while the
        // object is disabled.
        PurchaseService.Instance.ProductFulfilled += HandlePurchaseProductFulfilled;
        if(GameConstants.ConstantsLoaded) Setup();
        else GameConstants.ConstantsLoadedEvent += Setup;
    }
    
    void OnDestroy() {
        PurchaseService.Instance.ProductFulfilled -= HandlePurchaseProductFulfilled;
    }

    void Setup() {
        // Setup can run repeatedly, so earlier countdowns are stopped and every button is hidden
        // before rebuilding.
        StopAllCoroutines();
        for(int i = 0; i < m_artObject.Length; i++) m_artObject[i].SetActive(false);

        // An early return keeps the previous m_ltoStoreItemData, but the buttons are already
        // hidden, so ShowLtoSale ignores them.
        if(!ServerTime.isServerTimeFetched || CoppaCompliance.IsMinor) {
            return;
        }

        if(!PurchaseService.Instance.PurchaseEnabled())
            return;

        m_ltoStoreItemData = new List<StoreItemData>();
        List<StoreItemData> availableStoreItems = GameConstants.StoreItemDataInfos.FindAll(x => x.dataType == StoreItemData.DataType.LTO_BUNDLE);

        //Remove unavailable LTO packages
        for(int j = 0; j < availableStoreItems.Count; j++) {
            StoreItemData storeItem = availableStoreItems[j];
            
            if(storeItem.limitedTimeOfferStartTime > ServerTime.GetCurrentServerDateTime()) {
                availableStoreItems.RemoveAt(j);
                j--;
                continue;
            }

            if(storeItem.limitedTimeOfferEndTime < ServerTime.GetCurrentServerDateTime()) {
                availableStoreItems.RemoveAt(j);
                j--;
                continue;
            }
            
            if(storeItem.HasOwnedMivilin(SmurfsSaveService.Instance.playerData.unlockedNPCs)) {
                availableStoreItems.RemoveAt(j);
                j--;
                continue;
            }
            
            string saleId = PlayerPrefs.GetString($"LTO_BUNDLE/{storeItem.id}", string.Empty);
            // A bundle is dropped when its saleId matches the one stored under its id, unless its
            // saleId is "*", which is never filtered this way.
            if(storeItem.saleId != "*" && saleId.Equals(storeItem.saleId)) {
                
                // Filter the deals that are no longer within GC Saleid
                availableStoreItems.RemoveAt(j);
                j--;
            }
        }

        // Sort key is slot*100+priority, so slot 1 with priority 3 (103) comes before slot 2 with
        // priority 0 (200); slots stay grouped while priorities stay within 0..99.
        availableStoreItems.Sort((x, y) => (x.ltoSlot * 100 + x.ltoSlotPriority) - (y.ltoSlot * 100 + y.ltoSlotPriority)); //Order by Prio

        // Paired mode applies only when bundles exist for both slot 1 and slot 2.
        bool hasPairedSlots = availableStoreItems.FindAll(x => x.ltoSlot == 1).Count > 0 &&
                              availableStoreItems.FindAll(x => x.ltoSlot == 2).Count > 0;

        for(int i = 0; i < availableStoreItems.Count && m_ltoStoreItemData.Count < m_artObject.Length; i++) {
            // The next free button is the number of bundles placed so far.
            int buttonIndex = m_ltoStoreItemData.Count;
            m_artObject[buttonIndex].SetActive(false);
            StoreItemData storeItemData = availableStoreItems[i];

            // In paired mode, button 0 takes only slot 1 and button 1 only slot 2; from sorted
            // [slot1, slot1, slot2], the first fills button 0, the second is skipped, and the
            // third fills button 1.
            if(hasPairedSlots && buttonIndex+1 != storeItemData.ltoSlot)
                continue;

            if(storeItemData.smurfIdList.Count > 0) {
                m_decorationArt[buttonIndex].gameObject.SetActive(false);
                m_smurfArt[buttonIndex].gameObject.SetActive(true);  
                m_defaultArt[buttonIndex].SetActive(false);
                m_smurfArt[buttonIndex].sprite = m_smurfIconDatabase.GetSprite(storeItemData.smurfIdList[0]);
            }
            else if(storeItemData.decorationIdList.Count > 0) {
                string decorationId = null;
                // Only the first key of the decoration list is used.
                foreach (KeyValuePair<string,int> pair in storeItemData.decorationIdList) {
                    decorationId = pair.Key;
                    break;
                }
                if (!string.IsNullOrEmpty(decorationId)) {
                    var sprite = CollectionNpcGraphicLoader.GetDecorationThumbnailSprite(decorationId);
                    // A decoration without a thumbnail skips the bundle, and its button index
                    // stays free for the next candidate.
                    if (sprite == null) continue;
                    m_decorationArt[buttonIndex].gameObject.SetActive(true);
                    m_smurfArt[buttonIndex].gameObject.SetActive(false);  
                    m_defaultArt[buttonIndex].SetActive(false);
                    
                    var rt = m_decorationArt[buttonIndex].transform as RectTransform;
                    // The pixel pivot is normalized so the image pivots like the sprite; a pivot
                    // of (64,32) on a 128x128 rect becomes (0.5,0.25).
                    rt.pivot = new Vector2(sprite.pivot.x/sprite.rect.width, sprite.pivot.y/sprite.rect.height);
                    
                    m_decorationArt[buttonIndex].sprite = sprite;
                }
            }
            else {
                m_decorationArt[buttonIndex].gameObject.SetActive(false);
                m_smurfArt[buttonIndex].gameObject.SetActive(false);    
                m_defaultArt[buttonIndex].SetActive(true);
            }
            m_artObject[buttonIndex].SetActive(true);
            m_ltoStoreItemData.Add(storeItemData);
            StartCoroutine(Countdown(storeItemData, m_artObject[buttonIndex], m_timerLabel[buttonIndex]));
        }
    }

    public void ShowLtoSale(int saleButtonIndex) {
        // Clicks on hidden buttons do nothing.
        if(!m_artObject[saleButtonIndex].activeSelf)
            return;
        m_coinStoreFlowController = new CoinStoreFlowController(m_collectionsPanesController);
        m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.BundleId, m_ltoStoreItemData[saleButtonIndex].id);
    }

    void HandlePurchaseProductFulfilled(Product product) {
        bool cleanBundlePurchased = false;
        for(int i = 0; m_ltoStoreItemData != null && i < m_ltoStoreItemData.Count; i++) {
            // A purchase triggers a refresh when its store-specific id contains the skuSuffix of
            // any shown bundle; the null check covers purchases made before the first Setup.
            cleanBundlePurchased = cleanBundlePurchased || product.definition.storeSpecificId.Contains(m_ltoStoreItemData[i].skuSuffix);
        }

        if(cleanBundlePurchased)
            Setup();
    }

    IEnumerator Countdown(StoreItemData storeItemData, GameObject artObject, Text timerText) {
        // Uses server time, the same clock Setup filters bundles with.
        TimeSpan timeLeft = storeItemData.limitedTimeOfferEndTime - ServerTime.GetCurrentServerDateTime();
        while(artObject.activeSelf && timeLeft.TotalSeconds > 0) {
            timeLeft = storeItemData.limitedTimeOfferEndTime - ServerTime.GetCurrentServerDateTime();
            // Days are folded into hours, and each part is padded to two digits.
            timerText.text = String.Format("{0:00}:{1:00}:{2:00}", (timeLeft.Hours + timeLeft.Days * 24), timeLeft.Minutes, timeLeft.Seconds);

            if(timeLeft.TotalSeconds <= 0) {
                artObject.SetActive(false);
                // Setup rebuilds the buttons and restarts countdowns for the bundles that remain.
                Setup();
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }

        // The loop can also end because the art was hidden; only an expired timer leads to a
        // refresh.
        if(timeLeft.TotalSeconds <= 0) {
            //This deal has expired, refresh data
            Setup();
        }
    }
}
