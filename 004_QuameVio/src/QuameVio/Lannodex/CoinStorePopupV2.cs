/*
 * Runs an in-game store popup with a short and a long item view, coin conversion, an offer wall
 * and in-app purchases. On intro, Setup fills both views once, using FindValidItems to filter the
 * store layout from game constants. It fills them again only after RefreshContents, a constants
 * reload or a successful purchase. HandleIapTransaction stores the current SKU and item data and
 * starts a timeout coroutine. The purchase callback HandlePurchaseResult only queues the result
 * and records history. Update then dequeues it in ProcessPurchaseResults, which grants rewards,
 * saves, raises events and resets the shared transaction fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Purchasing;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Popup behaviour layered on ClosePopup's intro and outro hooks; the two store views are
    /// populated and animated from here, while purchase flow state is kept in the private fields
    /// below.
    /// </summary>
    public class CoinStorePopupV2 : ClosePopup
    {
        /// <summary>
        /// Chooses the opening view in OnIntroStart: Normal plays the short view's intro, and any
        /// other value swaps straight to the long view.
        /// </summary>
        public enum ViewLocation
        {
            Normal = 0,
            BundleId = 1,
            CoinConversion = 2,
        }

        /// <summary>
        /// Holds the purchase service's callback arguments so they can be handled later on the
        /// Update pass instead of inside the callback.
        /// </summary>
        public struct PurchaseResult
        {
            public string sku;
            public Product product;
            public bool success;
            public Action fulfillAction;
        }

        /// <summary>
        /// SKU Format against the Product SKU section in the Service Configuration Information of our Google configurations on the Developer site.
        /// </summary>
        public const string SKU_FORMAT = "com.sonypicturestelevision.smurfslostvillage.{0}";

        /// <summary>
        /// A button whose SKU equals this value opens the offer wall instead of starting a
        /// purchase; an empty SKU means coin conversion.
        /// </summary>
        public const string OFFER_WALL_SKU = "OfferWall";

        /// <summary>
        /// An LTO bundle whose saleId is this value is shown even if the player's stored seen-sale
        /// id matches it.
        /// </summary>
        public const string SALE_ID_IGNORE = "*";

        /// <summary>
        /// Filled by HandlePurchaseResult and drained by ProcessPurchaseResults one result per
        /// frame; created lazily on the first result.
        /// </summary>
        public Queue<PurchaseResult> m_purchaseResults;

        /// <summary>
        /// Raised with the product id and the item data after a processed success, or with the
        /// stored SKU when a timeout is treated as success.
        /// </summary>
        public event Action<string, StoreItemData> PurchaseSuccessful;
        /// <summary>
        /// Raised with the SKU and a reason string: "Error", "Timeout" or "nullProduct".
        /// </summary>
        public event Action<string, string> PurchaseFailed;

        /// <summary>
        /// Raised only when the player holds enough coins; this class itself does not change the
        /// inventory for a conversion.
        /// </summary>
        public event Action<StoreItemData> CoinConversionSuccessful;

        #region Properties
        public ViewLocation ShowLocation
        {
            get { return m_showLocation; }
            set { m_showLocation = value; }
        }

        public string ShowBundleId
        {
            get { return m_showBundleId; }
            set { m_showBundleId = value; }
        }

        #endregion Properties

        #region Serialized Fields
        [Header("Coin Store Popup V2")]
        [SerializeField]
        private SmurfDatabase m_npcDatabase;

        [SerializeField, Header("Top Panel")]
        private CoinCountHud m_coinHud;

        [SerializeField]
        private CoinCountHud m_berryHud;

        [SerializeField, Header("Store Views")]
        private CoinStorePopupShortView m_shortView;

        [SerializeField]
        private CoinStorePopupLongView m_longView;

        [SerializeField, Header("Animation")]
        private Animator m_animator;

        [SerializeField]
        private string m_introAnimationName;
        [SerializeField]
        private string m_outroAnimationName;
        #endregion Serialized Fields

        /// <summary>
        /// When true, Setup returns at once; it is cleared by RefreshContents,
        /// HandleGameConstantsLoaded and DispatchPurchaseSuccessful.
        /// </summary>
        private bool m_shopItemsSetup = false;

        private ViewLocation m_showLocation;
        /// <summary>
        /// Blocks a second purchase from starting, keeps the timeout coroutine looping, and tells
        /// ProcessPurchaseResults whether a failure still needs reporting.
        /// </summary>
        private bool m_isInTransaction;
        private string m_showBundleId = string.Empty;
        private StoreItemData m_currentStoreItemData;
        private string m_currentSku = string.Empty;
        /// <summary>
        /// Ids gathered while FindValidItems scans LTO bundles; later lists skip them, and Setup
        /// clears the list once both views are populated.
        /// </summary>
        private List<string> m_bundleIdsReplacedByLTO = new List<string>(); // Contains StoreItemData.id which is replaced by LTOs

        #region MonoBehaviours

        void Start()
        {
            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
        }

        protected override void OnEnable()
        {
            // The subscription is paired with the unsubscribe in OnDisable, so the HUDs only
            // follow inventory changes while the popup is enabled.
            SmurfInventory.CoinCountChanged += HandleCoinCountChanged;
            if (m_coinHud != null)
            {
                // Shows the current totals at once, because the change events only fire on later
                // changes.
                m_coinHud.HandleNewCoinCount(SmurfInventory.coinCount, false);
            }

            SmurfInventory.SmurfBerryCountChanged += HandleBerryCountChanged;
            if (m_berryHud != null)
            {
                m_berryHud.HandleNewCoinCount(SmurfInventory.smurfBerryCount, false);
            }

            // Resets the animator to the short layout; DoSwapToLongViewAnimation sets the flag
            // back to true.
            m_animator.SetBool("More", false);

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            SmurfInventory.CoinCountChanged -= HandleCoinCountChanged;
            SmurfInventory.SmurfBerryCountChanged -= HandleBerryCountChanged;

            // Both views are hidden, so the next Setup or RefreshContents decides which view
            // shows.
            m_longView.gameObject.SetActive(false);
            m_shortView.gameObject.SetActive(false);

            base.OnDisable();
        }

        protected override void Update()
        {
            base.Update();
            // Runs every frame so a queued purchase result is handled on the main loop soon after
            // the callback has queued it.
            ProcessPurchaseResults();
        }
        #endregion MonoBehaviours

        #region Setup

        private void Setup()
        {
            // NOTE: While the view is opened once, the view will not be setup again unless `RefreshContents` is called or `m_shopItemsSetup` is manaully set to false.
            if (m_shopItemsSetup)
                return;

            // Setup always starts on the short view; RefreshContents then restores whichever view
            // was active before.
            m_shortView.gameObject.SetActive(true);
            m_longView.gameObject.SetActive(false);

            if (!PurchaseService.Instance.PurchaseEnabled())
            {
                // No need to localize this.
                LogIt.Error(this, "Opening shop but purchasing is not enabled!");
            }

            if (!GameConstants.ConstantsLoaded)
            {
                // No need to localize this.
                LogIt.Error(this, "Game constants not loaded; Using default data.");
                // The handler unsubscribes itself and clears m_shopItemsSetup, so the next Setup
                // repopulates with the loaded constants.
                GameConstants.ConstantsLoadedEvent += HandleGameConstantsLoaded;
            }

            // Both views are populated even though only the short one is active, so swapping to
            // the long view needs no further setup.
            m_shortView.Populate();
            m_longView.Populate();

            m_shopItemsSetup = true;
            m_bundleIdsReplacedByLTO.Clear();
        }

        public void RefreshContents()
        {
            // Forcing the flag off makes Setup repopulate. Setup reactivates the short view, so
            // each branch afterwards restores the view that was active on entry.
            m_shopItemsSetup = false;
            if (m_shortView.gameObject.activeSelf)
            {
                Setup();
                m_shortView.ExpandContentPanel();
                m_longView.ExpandContentPanel();
                m_shortView.gameObject.SetActive(true);
                m_longView.gameObject.SetActive(false);
            }
            else
            {
                Setup();
                m_shortView.ExpandContentPanel();
                m_longView.ExpandContentPanel();
                m_shortView.gameObject.SetActive(false);
                m_longView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Scans LTO bundles first, so their replaceBundlePackId entries are recorded before the
        /// regular bundle and coin lists are scanned.
        /// </summary>
        public List<StoreItemData> GetValidItemsLongView()
        {
            List<StoreItemData> validItems = new List<StoreItemData>();
            FindValidItems(GameConstants.StoreItemLayout.ltoBundleIds, ref validItems);
            FindValidItems(GameConstants.StoreItemLayout.longBundleIds, ref validItems);
            FindValidItems(GameConstants.StoreItemLayout.longCoinIds, ref validItems);

            return validItems;
        }

        public List<StoreItemData> GetValidItemsShortView()
        {
            List<StoreItemData> validItems = new List<StoreItemData>();
            FindValidItems(GameConstants.StoreItemLayout.ltoBundleIds, ref validItems);
            FindValidItems(GameConstants.StoreItemLayout.shortBundleIds, ref validItems);
            FindValidItems(GameConstants.StoreItemLayout.shortCoinIds, ref validItems);

            return validItems;
        }

        /// <summary>
        /// Resolves each id through GameConstants.StoreItemDataInfos and appends matches in source
        /// order. Unknown ids are skipped, and so are ids already replaced by an LTO. For example,
        /// if LTO "X" carries replaceBundlePackId "B" and the bundle list later holds "B", then "B"
        /// is left out.
        /// </summary>
        public void FindValidItems(string[] sourceArray, ref List<StoreItemData> outputList)
        {
            for (int i = 0; i < sourceArray.Length; i++)
            {
                StoreItemData item = GameConstants.StoreItemDataInfos.Find(x => x.id == sourceArray[i]);
                if (item != null && !m_bundleIdsReplacedByLTO.Contains(item.id))
                {
                    // Only LTO bundles pass the extra checks; every other data type that is found
                    // and not replaced is added directly.
                    if (item.dataType == StoreItemData.DataType.LTO_BUNDLE)
                    {
                        // LTO Gracetime
                        if (item.limitedTimeOfferEndTime <= DateTime.UtcNow)
                        {
                            continue;
                        }
                        else if (item.limitedTimeOfferStartTime > DateTime.UtcNow)
                        {
                            continue;
                        }

                        // Check if already owned 'SMURF'
                        if (item.HasOwnedMivilin(SmurfsSaveService.Instance.playerData.unlockedNPCs))
                        {
                            continue;
                        }

                        // The key is "LTO_BUNDLE/" plus the item id. An item is hidden when the
                        // stored value equals its saleId, unless the saleId is "*".
                        string userSeenSaleId = PlayerPrefs.GetString(string.Format("LTO_BUNDLE/{0}", item.id), string.Empty);
                        if (item.saleId != SALE_ID_IGNORE && userSeenSaleId.Equals(item.saleId))
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(item.replaceBundlePackId))
                        {
                            // Recorded only for an LTO that passed every check, so a hidden LTO
                            // never hides the bundle it would replace.
                            m_bundleIdsReplacedByLTO.Add(item.replaceBundlePackId);
                        }
                    }

                    outputList.Add(item);
                }
            }
        }
        #endregion Setup

        #region View Events
        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // Setup runs before any animation so the views hold current items when they appear.
            Setup();

            if (m_showLocation == ViewLocation.Normal)
            {
                m_shortView.StartIntroAnimation();
            }
            else
            {
                DoSwapToLongViewAnimation();
            }
        }

        protected override void OnOutroStart()
        {
            base.OnOutroStart();
            // Only one view is expected to be active; the short view is checked first.
            if (m_shortView.gameObject.activeInHierarchy)
            {
                m_shortView.StartOutroAnimation();
            }
            else if (m_longView.gameObject.activeInHierarchy)
            {
                m_longView.StartOutroAnimation();
            }
        }

        protected void DoSwapToLongViewAnimation()
        {
            // Plays the short view's switch-out, the long view's intro and the animator's "More"
            // state together.
            m_shortView.StartSwitchAnimation();
            m_longView.StartIntroAnimation();
            m_animator.SetBool("More", true);
        }

        private void HandleCoinCountChanged(int deltaValue, int newValue, bool showFloaters, Vector3 worldPos)
        {
            m_coinHud.HandleNewCoinCount(newValue);
        }

        private void HandleBerryCountChanged(int deltaValue, int newValue, bool showFloaters, Vector3 worldPos)
        {
            m_berryHud.HandleNewCoinCount(newValue);
        }

        public void HandleGameConstantsLoaded()
        {
            GameConstants.ConstantsLoadedEvent -= HandleGameConstantsLoaded;
            m_shopItemsSetup = false;
        }


        public void HandleMoreButtonClick()
        {
            DoSwapToLongViewAnimation();
        }

        public void HandleCoinStoreButtonClick(CoinStoreButton button)
        {
            // The SKU decides the action: empty means spending coins on a conversion, the
            // offer-wall constant opens the wall, and any other value is an IAP product id.
            if (string.IsNullOrEmpty(button.SKU))
            {
                HandleCoinConversion(button.transform.position, button.storeItemData);
            }
            else if (button.SKU.Equals(OFFER_WALL_SKU))
            {
                HandleOfferWall();
            }
            else
            {
                HandleIapTransaction(button.SKU, button.storeItemData);
            }
        }

        public void HandleCoinConversion(Vector3 position, StoreItemData storeItemData)
        {
            // A positive sale value replaces the normal price: with coinValue 500 and
            // saleCoinValue 400, a player with 450 coins succeeds.
            int coinValue = storeItemData.coinValue;
            if (storeItemData.saleCoinValue > 0)
                coinValue = storeItemData.saleCoinValue;

            if (SmurfInventory.coinCount >= coinValue)
            {
                if (CoinConversionSuccessful != null)
                    CoinConversionSuccessful(storeItemData);
            }
            else
            {
                // On too few coins, a text tooltip is reused with a different localisation id and
                // opened at the button's position.
                ToolTipText toolTip = ToolTipService.instance.GetToolTip<ToolTipText>("NotEnoughSmurfberriesText");
                if (toolTip != null && toolTip.toolTipText != null)
                {
                    toolTip.toolTipText.id = "Store_Conversion_Fail_Desc";
                    ToolTipService.instance.OpenAt(toolTip, position);
                }
                else
                {
                    LogIt.Error(this, "Can't show tooltip because tooltip or tooltip.text is NULL");
                }
            }
        }

        public void HandleIapTransaction(string sku, StoreItemData storeItemData)
        {
            try
            {
                if (!m_isInTransaction)
                {
                    IPurchaseService purchaseHelper = PurchaseService.Instance;
                    if (!purchaseHelper.PurchaseEnabled())
                    {
                        LogIt.Error(this, "Can't do purchase because purchase is disabled!");
                    }
                    else if (purchaseHelper.HasProductDataFor(sku))
                    {
                        // The loading indicator stays visible until HandlePurchaseResult hides it.
                        NewPopupService.Instance.LoadingIndicatorVisible = true;

                        Sony.Analytics.Store_Event(StoreEffectorEnum.ATTEMPT, sku, storeItemData.coinValue);
                        // The flag is set and the timeout coroutine starts before PurchaseProduct.
                        // The callback may arrive on any later frame, and the flag must already
                        // hold by then.
                        m_isInTransaction = true;
                        StartCoroutine(WaitForPurchaseResult());

                        // The current SKU and item data are set only when no SKU is stored.
                        // ProcessPurchaseResults uses this item data, not the SKU in the result,
                        // to decide what is granted.
                        if (string.IsNullOrEmpty(m_currentSku))
                        {
                            m_currentStoreItemData = storeItemData;
                            m_currentSku = sku;
                        }
                        else
                        {
                            LogIt.Error(this, "Attempting to purchase same sku");
                        }

                        purchaseHelper.PurchaseProduct(sku, HandlePurchaseResult);
                    }
                    else
                    {
                        LogIt.Error(this, string.Format("Cannot find product data for `{0}`.", sku));
                    }
                }
                else
                {
                    LogIt.Error(this, string.Format("Cannot start transaction for `{0}` because another transaction is in progress.", sku));
                }
            }
            catch (Exception e)
            {
                LogIt.Error(this, "HandleIapTransaction exception:" + e + " message:" + e.Message);
                DispatchPurchaseFailed(sku, "Error");
            }
        }

        public void HandleOfferWall()
        {
            if (TapjoyOfferwallManager.IsOfferwallReady())
            {
                TapjoyOfferwallManager.Show();
            }
        }

        /// <summary>
        /// Will wait for a purchase result. Including timeout.
        /// </summary>
        private IEnumerator WaitForPurchaseResult()
        {
            // Counts scaled frame time while the transaction flag stays set; the loop ends when
            // ProcessPurchaseResults clears the flag.
            float elapsedTime = 0;

            while (m_isInTransaction)
            {
                yield return null;
                elapsedTime += Time.deltaTime;

                // The limit is 60 * 3 = 180 seconds of accumulated Time.deltaTime.
                if (elapsedTime > 60 * 3)
                {
                    LogIt.Error(this, "WaitForPurchaseResult timed out!");
                    m_isInTransaction = false;

                    // A nonzero IAP_TIMEOUT_OKAY constant treats the timeout as a success:
                    // listeners are told at once, then an unfulfilled product with the same id is
                    // routed through HandlePurchaseResult.
                    if (GameConstants.GetInt("IAP_TIMEOUT_OKAY") != 0)
                    {
                        DispatchPurchaseSuccessful(m_currentSku, m_currentStoreItemData);

                        List<Product> unfulfilled = PurchaseService.Instance.GetUnfulfilledProducts();

                        if (unfulfilled != null)
                        {
                            for (int i = 0; i < unfulfilled.Count; i++)
                            {
                                if (unfulfilled[i].definition.id == m_currentSku)
                                {
                                    Sony.Analytics.Basic_Event("iap_verification_ignored");

                                    // The fulfil action is stored in the queued result, and
                                    // ProcessPurchaseResults runs it after rewards are granted and
                                    // saved.
                                    Action nextAction = () => { PurchaseService.Instance.FulfillUnfulfilled(unfulfilled[i]); };
                                    HandlePurchaseResult(m_currentSku, unfulfilled[i], true, nextAction);
                                    // The item data stays set here so ProcessPurchaseResults can
                                    // still grant rewards for the queued result.
                                    m_currentSku = null;

                                    yield break;
                                }
                            }
                        }
                        else
                        {
                            LogIt.Error(this, "No unfulfilled products.");
                        }

                    }
                    else
                    {
                        // Without the constant, the timeout is reported as a failure and the
                        // stored SKU is cleared.
                        DispatchPurchaseFailed(m_currentSku, "Timeout");

                        Sony.Analytics.Basic_Event("iap_verification_timeout");
                        m_currentSku = null;
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs as the purchase service's callback and also from the timeout path. It only queues
        /// the result for Update, apart from hiding the loader and recording a successful purchase
        /// in player data.
        /// </summary>
        private void HandlePurchaseResult(string sku, Product product, bool success, Action nextAction)
        {
            NewPopupService.Instance.LoadingIndicatorVisible = false;

            if (m_purchaseResults == null)
            {
                m_purchaseResults = new Queue<PurchaseResult>();
            }

            var newPurchaseResult = new PurchaseResult()
            {
                sku = sku,
                product = product,
                success = success,
                fulfillAction = nextAction
            };

            m_purchaseResults.Enqueue(newPurchaseResult);

            // Record to PlayerData
            if (newPurchaseResult.success)
            {
                int boosterQty = 0;
                RewardData rd = Sony.Analytics.GetRewardDataForIAP(product.definition.id);
                
                // Adds up the quantities of CoinsSingle boosters in the reward data, so two
                // entries of 100 and 50 give boosterQty 150.
                if (rd.boosters.Count > 0)
                {
                    for (int i = 0; i < rd.boosters.Count; i++)
                    {
                        if (rd.boosters[i].booster == BoosterType.CoinsSingle)
                            boosterQty += rd.boosters[i].quantity;
                    }
                }
                
                IapPurchaseInfo newIapPurchase = new IapPurchaseInfo(DateTime.UtcNow, product.definition.id, (float)product.metadata.localizedPrice, boosterQty);
                SmurfsSaveService.Instance.playerData.iapPurchaseHistory.Add(newIapPurchase);
                // The purchase history is saved here, before the rewards are granted in
                // ProcessPurchaseResults.
                SmurfsSaveService.Instance.Save(true);
                
                Sony.Advertising.UpdateInterstitialGracePeriod(product.definition.id);
            }
        }

        private void ProcessPurchaseResults()
        {
            // A result stays queued while no current item data is set, so results are processed
            // only for a purchase started in this popup.
            if (m_purchaseResults == null || m_purchaseResults.Count <= 0 || m_currentStoreItemData == null) return;

            // Only one result is taken per frame; any others wait for the next Update calls.
            var result = m_purchaseResults.Dequeue();
            try
            {
                // A null product is reported as "nullProduct", and all transaction state is reset
                // without granting anything.
                if (result.product == null)
                {
                    LogIt.Error(this, "ProcessPurchaseResults Invalid product for purchase:" + m_currentSku);
                    DispatchPurchaseFailed(result.sku, "nullProduct");

                    // Reset View
                    m_isInTransaction = false;
                    m_currentSku = null;
                    m_currentStoreItemData = null;

                    return;
                }

                if (result.success)
                {
                    // The flag is already false when the timeout path has run, so a success that
                    // arrives later is logged but still granted.
                    if (!m_isInTransaction)
                    {
                        LogIt.Error(this, "Received success response after timeout!");
                    }
                    m_isInTransaction = false;
                    StoreItemData storeItemData = m_currentStoreItemData;

                    // Add resources.
                    if (storeItemData.coinValue > 0)
                    {
                        // Coins and berries come from the current store item data; a zero or
                        // negative value grants nothing.
                        SmurfInventory.AddCoins(storeItemData.coinValue, CoinEffector.BUYCOINS, result.sku, false);
                    }
                    if (storeItemData.smurfberryValue > 0)
                    {
                        SmurfInventory.AddBerries(storeItemData.smurfberryValue, BerryEffector.BUYBERRIES, result.sku, false);
                    }

                    // In house IAP+Boosters 161114.
                    List<BoosterTouple> iapBoosters = GameConstantsUtils.CreateBoosterToupleInStoreItemData(storeItemData);

                    int boosterCounter = 0;
                    foreach (BoosterTouple booster in iapBoosters)
                    {
                        RewardSystemService.Instance.UpdateInventory(booster, RewardSequenceType.IAP);

                        // NPC unlock boosters are also added to the player's NPC inventory and are
                        // not counted, so a bundle holding only an NPC skips the booster logging.
                        if (booster.booster == BoosterType.NPCUnlock)
                        {
                            SmurfsSaveService.Instance.playerData.AddNpcToInventory(booster.NPCID, m_npcDatabase, false);
                        }
                        else
                        {
                            boosterCounter++;
                        }
                    }
                    if (boosterCounter > 0)
                    {
                        Sony.Analytics.LogPlayerInventory();

                        Dictionary<BoosterType, int> ssjLoggingBoosters = new Dictionary<BoosterType, int>();
                        for (int i = 0; i < iapBoosters.Count; i++)
                        {
                            // Currencies, NPCs, hearts and Twinkle are left out of the chest
                            // event. Dictionary.Add throws on a repeated booster type, and the
                            // catch below would log it.
                            if (iapBoosters[i].booster == BoosterType.CoinsSingle || 
                                iapBoosters[i].booster == BoosterType.NPCUnlock || 
                                iapBoosters[i].booster == BoosterType.SmurfberrySingle ||
                                iapBoosters[i].booster == BoosterType.ExtraHearts ||
                                iapBoosters[i].booster == BoosterType.UnlimitedHearts ||
                                iapBoosters[i].booster == BoosterType.Twinkle)
                            {
                                continue;
                            }

                            ssjLoggingBoosters.Add(iapBoosters[i].booster, iapBoosters[i].GetRolledQuantity());
                        }

                        Sony.Analytics.Chest_Event(RewardSequenceType.IAP, ChestType.None, ssjLoggingBoosters, null, MissionRewardVisual.NA, MissionRewardCadence.NA, result.sku);
                    }

                    // The success event and the fulfil action run only after a save; without a
                    // save service neither runs.
                    SmurfsSaveService saveService = SmurfsSaveService.Instance;
                    if (saveService != null)
                    {
                        saveService.Save(true);
                        DispatchPurchaseSuccessful(result.product.definition.id, storeItemData);

                        if (result.fulfillAction != null)
                        {
                            result.fulfillAction();
                        }
                    }
                    else
                    {
                        LogIt.Error(this, "Failed to save after processing IAP!");
                    }
                }
                else
                {
                    // A failure is reported only while the transaction is still open. After a
                    // timeout, listeners have already been told.
                    if (m_isInTransaction)
                    {
                        m_isInTransaction = false;
                        DispatchPurchaseFailed(result.product.definition.id, "Error");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(m_currentSku))
                        {
                            LogIt.Error(this, "m_currentlyPurchasingSku should be null if m_isInTransaction is false.");
                        }
                    }
                }

                //Reset view
                m_currentSku = null;
                // These resets close the transaction for both success and failure, which lets the
                // next HandleIapTransaction start.
                m_currentStoreItemData = null;
                m_isInTransaction = false;
            }
            catch (Exception e)
            {
                LogIt.Error(this, "ProcessPurchaseResults exception:" + e + " message:" + e.Message);
            }
        }

        private void DispatchPurchaseSuccessful(string sku, StoreItemData storeItemData)
        {
            // Marks the contents stale so the next Setup repopulates, for example to drop an LTO
            // whose NPC is now owned.
            m_shopItemsSetup = false; // Reset so contents will reload.
            if (PurchaseSuccessful != null)
            {
                PurchaseSuccessful(sku, storeItemData);
            }
        }

        private void DispatchPurchaseFailed(string sku, string error)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(sku, error);
            }
        }
        #endregion View Events
    }
}
