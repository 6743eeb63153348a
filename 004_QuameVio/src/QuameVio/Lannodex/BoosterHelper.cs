/*
 * Runs the pre-level booster toggles of a level info popup and the buy and reward flows behind
 * them. BindTo subscribes to the HUD toggle events, empties the level configuration's
 * starting-booster set and loads inventory counts. A toggle either flips a booster in that set or,
 * when the booster is off and none are owned, opens a buy popup. A coin purchase or a finished
 * rewarded video adds one to the inventory, closes the buy popup and opens a success popup. After
 * a coin purchase, the next intro of the level popup toggles the bought booster. After a reward,
 * the booster is forced on and its toggle is locked. UnbindFrom removes the handlers again.
 */
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    using System;
    using ExampleProject;
    using BubbleShooter;
    using Popups;
    using UnityEngine;
    using Sony;

    /// <summary>
    /// Booster helper.
    /// </summary>
    public class BoosterHelper
    {
        /// <summary>
        /// Key of the HashSet of BoosterType in the level configuration; the startWith properties
        /// read and write the chosen boosters only through it.
        /// </summary>
        private const string LEVEL_CONFIGURATION_KEY = "startBoosters";
        /// <summary>
        /// Maps seven case-sensitive string names to their BoosterType values.
        /// </summary>
        public static readonly Dictionary<string,BoosterType> BoosterTypeDict = new Dictionary<string,BoosterType> { 
            { "colorClear", BoosterType.ColorClear},
            { "horizontalZap", BoosterType.HorizontalZap},
            { "verticalZap", BoosterType.VerticalZap},
            { "rainbowBubble", BoosterType.RainbowBubble},
            { "starShower", BoosterType.StarShower},
            { "superFill", BoosterType.SuperFill},
            { "moreBubbles", BoosterType.MoreBubbles}            
        };

        private IPopupService popupService;

        /// <summary>
        /// Overwritten in BindTo; the toggle handlers use it to fetch the level popup again from
        /// popupService.
        /// </summary>
        private string m_levelInfoPopupName = "LevelInfoPopup";

        private LevelInfoBoosterHud boosterHud;
        
        private BoosterDatabase m_boosterDatabase;

        private IconDatabase m_iconDatabase;
        /// <summary>
        /// Closure over the popup given to BindTo; it is called after a rewarded booster so the
        /// popup can no longer be closed.
        /// </summary>
        private Action doDisableCloseButton;

		/// <summary>
		/// Delegate to invoke this one. 
		/// </summary>
		public Func<bool> doGetAdBoosterAwarded;

		/// <summary>
		/// Delegate to invoke this one. 
		/// </summary>
		public Action<bool> doSetAdBoosterAwarded;

		/// <summary>
		/// Cache behind the rewardedVideoAttachment property.
		/// </summary>
		private RewardedVideoAttachment m_rewardedVideoAttachment;
        
        /// <summary>
        /// Set when a booster was granted by a rewarded video; while set, that booster's toggle
        /// handler returns at once, so it cannot be switched off. BindTo resets all three.
        /// </summary>
        private bool isForcingStarShower;
        private bool isForcingSuperFill;
        private bool isForcingMoreBubbles;

        /// <summary>
        /// Set by a coin purchase and cleared by the next intro start of the level popup, which
        /// then toggles m_boosterForSale.
        /// </summary>
        private bool hasPurchasedBooster;

        private CoinStoreFlowController m_coinStoreFlowController;

        /// <summary>
        /// The booster the current store, purchase or reward flow is about;
        /// OpenAndSendToFrontBoosterStorePopup and HandleRandomBoosterAwarded set it.
        /// </summary>
        private BoosterType m_boosterForSale;

        private BuyBoosterPopup m_currentBuyBoosterPopup;

        private SmurfsSaveService SaveService
        {
            get { return SmurfsSaveService.Instance; }
        }

        /// <summary>
        /// Based on if we need to have a reward video on screen, create one.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                // Unity's overloaded == treats a destroyed object as null, so a destroyed
                // attachment triggers a new scene search; if none exists, null is returned and
                // every read searches again.
                if (m_rewardedVideoAttachment == null)
                {
                    m_rewardedVideoAttachment = UnityEngine.Object.FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }

        /// <summary>
        /// Booster Helper interacts with the SmurfsLevelInfoPopup component.
        /// 
        /// Toggle Booster stuff, show stuff, etc, etc.
        /// 
        /// As its own class, it can interact with that component and access information about it 
        /// </summary>
        /// <param name="mivilinLevelInfoPopup"></param>
        /// <param name="popupName"></param>
        /// <param name="popupService"></param>
        /// <param name="boosterDatabase"></param>
        /// <param name="iconDatabase"></param>
        /// <example>
        /// BoosterHelper
        /// </example>
        internal void BindTo(LevelInfoPopup mivilinLevelInfoPopup, string popupName, IPopupService popupService, BoosterDatabase boosterDatabase, IconDatabase iconDatabase)
        {
            // BindTo subscribes with += and no prior removal, so each BindTo needs a matching
            // UnbindFrom; otherwise every request runs a toggle twice and the two flips cancel.
            m_levelInfoPopupName = popupName;

            isForcingStarShower = false;
            isForcingSuperFill = false;
            isForcingMoreBubbles = false;

            mivilinLevelInfoPopup.ToggleCloseButton(true);
            doDisableCloseButton = () => mivilinLevelInfoPopup.ToggleCloseButton(false);
            this.m_iconDatabase = iconDatabase;
            this.popupService = popupService;
            this.m_boosterDatabase = boosterDatabase;

            boosterHud = mivilinLevelInfoPopup.boosters;

            boosterHud.SuperFillToggleRequested += ToggleSuperFillBooster;
            boosterHud.MoreBubblesRequested += ToggleMoreBubblesBooster;
            boosterHud.StarShowerToggleRequested += ToggleStarShowerBooster;

            // The starting set is emptied first, so the two getters below read false and both HUD
            // toggles begin off.
            ClearPrelevelBoosters();
            boosterHud.superFillIsOn = startWithSuperFill;
            boosterHud.moreBubblesIsOn = startWithMoreBubbles;

            LogIt.Warn("No inventory for boosters yet! Making only implemented ones available.");

            // The counts come from the saved inventory at bind time; the toggle handlers refresh
            // them after each flip.
            boosterHud.starShowerInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower);
            boosterHud.superFillInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            boosterHud.moreBubblesInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            boosterHud.starShowerInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower);

            boosterHud.playerData = SaveService.playerData;
            boosterHud.UpdateInventoryCount();

            // Handler for the purchase follow-up; a popup that comes back to the front after the
            // success popup closes raises this event again.
            mivilinLevelInfoPopup.IntroStartEvent += LevelInfoPopupOnIntroStartEvent;

        }

        private void LevelInfoPopupOnIntroStartEvent(QuameVio.Popups.IPopup obj)
        {
            // Example: SuperFill owned 0, toggle opens the store, confirm adds 1 and sets
            // hasPurchasedBooster. On this intro, ToggleSuperFillBooster sees quantity 1 and flips
            // startWithSuperFill from false to true.
            if (m_boosterForSale != BoosterType.None && hasPurchasedBooster)
            {
                hasPurchasedBooster = false;

                // Boosters other than these three only clear the flag.
                switch (m_boosterForSale)
                {
                    case BoosterType.SuperFill:
                        this.ToggleSuperFillBooster();
                        break;
                    case BoosterType.MoreBubbles:
                        this.ToggleMoreBubblesBooster();
                        break;
                    case BoosterType.StarShower:
                        this.ToggleStarShowerBooster();
                        break;
                }
            }

        }

        /// <summary>
        /// Send booster store popup to the front of the queue and send to front
        /// </summary>
        /// <param name="boost">booster type to show as uninventoried</param>
        void OpenAndSendToFrontBoosterStorePopup(BoosterType boost)
        {
            m_boosterForSale = boost;

            m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");

            // Both handlers are removed again in CloseBoosterStorePopup, so each opening adds
            // exactly one pair.
            m_currentBuyBoosterPopup.CancelEvent += HandleCancelBuyBooster;
            m_currentBuyBoosterPopup.ConfirmEvent += HandleConfirmBuyBooster;

            m_currentBuyBoosterPopup.DisplayBooster(boost, 1);

            popupService.OpenAndGoToFrontOfQueue(m_currentBuyBoosterPopup);

			// A video is offered only when the placement is ready and no ad booster has been
			// awarded yet; doGetAdBoosterAwarded must be assigned, because invoking a null
			// delegate throws.
			if (Sony.Advertising.IsPlacementReady (AdLocation.PRELEVELBOOSTER) && !doGetAdBoosterAwarded.Invoke ())
            {
                if (rewardedVideoAttachment == null)
                {
                    LogIt.Error(this, "null rewardedVideoAttachment");
                    // The buy popup is already open at this point, so it stays on screen without a
                    // video offer.
                    return;
                }

                // Removing before adding keeps a single subscription if the store is opened again
                // while the handler is still attached.
                rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
                rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatched;
                // The label is the upper-cased enum name, for example "SUPERFILL".
                rewardedVideoAttachment.Attach(m_currentBuyBoosterPopup.attachPoint, AdLocation.PRELEVELBOOSTER, boost.ToString().ToUpper());
            }
        }

        private void HandleConfirmBuyBooster()
        {

            SmurfsPlayerData playerData = SaveService.playerData;
            // The sale price wins only when it is above zero; example: cost 100 with sale 80
            // charges 80, and with sale 0 charges 100.
            int cost = m_boosterDatabase.GetCoinCost(m_boosterForSale);
			if (m_boosterDatabase.GetCoinCostSale (m_boosterForSale) > 0) {
				cost = m_boosterDatabase.GetCoinCostSale (m_boosterForSale);
			}

            int coinsFromStore = playerData.GetCoins();

			// At least one coin is required even if the cost is 0.
			if (coinsFromStore > 0 && coinsFromStore >= cost)
            {
                // The booster is added before the coins are removed; each type also updates its
                // own purchase statistic, a flag for some and a counter for others.
                SaveService.playerData.boosterInventory.Add(m_boosterForSale, 1);

                switch (m_boosterForSale)
                {
                	case BoosterType.MoreBubbles:
                    	UserLevelStats.boostersPurchased_extraBubbles = true;
						SmurfInventory.RemoveCoins(cost, CoinEffector.BUYEXTRABUBBLES);
                    	break;
                	case BoosterType.QueueExtend:
						SmurfInventory.RemoveCoins(cost, CoinEffector.BUYEXTRASWAP);
                    	break;
                	case BoosterType.VerticalZap:
                    	UserLevelStats.boostersPurchased_verticalZap++;
						SmurfInventory.RemoveCoins(cost, CoinEffector.BUYVERTICALZAP);
                    	break;
                	case BoosterType.HorizontalZap:
                    	UserLevelStats.boostersPurchased_horizontalZap++;
						SmurfInventory.RemoveCoins(cost, CoinEffector.BUYHORIZONTALZAP);
                    	break;
                	case BoosterType.RainbowBubble:
                    	UserLevelStats.boostersPurchased_rainbowBubble++;
						SmurfInventory.RemoveCoins(cost, CoinEffector.BUYRAINBOWBUBBLE);
                    	break;
                	case BoosterType.SuperFill:
                    	UserLevelStats.boostersPurchased_superfill++;
						SmurfInventory.RemoveCoins(cost, CoinEffector.BUYSUPERFILL);
                    	break;
                	case BoosterType.ColorClear:
                    	UserLevelStats.boostersPurchased_colorClear++;
						SmurfInventory.RemoveCoins(cost, CoinEffector.BUYCOLORCLEAR);
                    	break;
                	case BoosterType.StarShower:
                    	UserLevelStats.boostersPurchased_starShower = true;
						SmurfInventory.RemoveCoins(cost, CoinEffector.BUYSTARSHOWER);
                    	break;
                }

                hasPurchasedBooster = true;

                // Saved after the inventory and coin changes, before the popups change.
                SaveService.Save(true);

                CloseBoosterStorePopup();
                OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
                Sony.Analytics.VirtualPurchase_Event(m_boosterForSale.ToString(), cost, -1);
            }
            else
            {
                // On too few coins the buy popup stays open and subscribed while the coin shop
                // flow starts.
                OpenAndSendToFrontCoinShopPopup();
            }
        }

		/// <summary>
		/// Reuses the rewarded-video path as if a video had finished, so the given booster is
		/// forced on the same way. Without an open buy popup, CloseBoosterStorePopup only logs an
		/// error.
		/// </summary>
		public void HandleRandomBoosterAwarded(BoosterType type)
		{
			this.m_boosterForSale = type;

			HandleRewardedVideoWatched (true);
		}

        private void HandleRewardedVideoWatched(bool didCompleteVideo)
        {
            // An unfinished video changes nothing, and the buy popup stays open.
            if (didCompleteVideo)
            {
				// Marks the ad booster as awarded, so later store openings offer no video until
				// the flag is reset elsewhere.
				this.doSetAdBoosterAwarded.Invoke (true);

                switch(m_boosterForSale)
                {
                    case BoosterType.StarShower:
                        startWithStarShower = true;
                        boosterHud.starShowerIsOn = true;
                        isForcingStarShower = true;
                    	RewardedBoosterHelper.SetBlockincrement (BoosterType.StarShower);
                        break;
                    case BoosterType.SuperFill:
                        startWithSuperFill = true;
                        boosterHud.superFillIsOn = true;
                        isForcingSuperFill = true;
						RewardedBoosterHelper.SetBlockincrement (BoosterType.SuperFill);
                        break;
                    case BoosterType.MoreBubbles:
                        startWithMoreBubbles = true;
                        boosterHud.moreBubblesIsOn = true;
                        isForcingMoreBubbles = true;
						RewardedBoosterHelper.SetBlockincrement (BoosterType.MoreBubbles);
                        break;
                }

                // Toggle state is stored after the forced change, and the close button is
                // disabled.
                LevelInfoPopup s = popupService.GetPopup<LevelInfoPopup>(m_levelInfoPopupName);
                s.boosters.RememberToggles();
                doDisableCloseButton();

                // Unlike the coin path, no coins are removed and hasPurchasedBooster stays false;
                // the intro follow-up is not needed because the booster was already switched on
                // above.
                SaveService.playerData.boosterInventory.Add(m_boosterForSale, 1);

                CloseBoosterStorePopup();
                OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
            }
        }

        /// <summary>
        /// Open Purchase Successful popup and set its information to reflect purchased booster
        /// </summary>
        /// <param name="soldBooster"></param>
        private void OpenAndSendToFrontPurchaseSuccessfulPopup(BoosterType soldBooster)
        {
            var purchaseSuccessPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            
            if (purchaseSuccessPopup == null)
            {
                LogIt.Error(this, "Unable to get PurchaseSuccessPopup");
                return;
            }

            purchaseSuccessPopup.productIcon = m_iconDatabase.GetIcon(soldBooster);
            purchaseSuccessPopup.quantity = 1;
            // Removing before adding keeps one subscription when the cached popup is reused.
            purchaseSuccessPopup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
            purchaseSuccessPopup.CloseEvent += HandlePurchaseSuccessfulPopupCloseEvent;

            popupService.OpenAndGoToFrontOfQueue(purchaseSuccessPopup);
        }

        private void HandlePurchaseSuccessfulPopupCloseEvent()
        {
            var purchasePopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            // The handler removes itself so a later opening of the same popup adds it only once.
            purchasePopup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
            popupService.ClosePopup(purchasePopup);
        }

        private void OpenAndSendToFrontCoinShopPopup()
        {
            // A new flow controller is created on each call; the field keeps only the latest one.
            m_coinStoreFlowController = new CoinStoreFlowController();
            m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.Normal);
        }

        private void HandleCancelBuyBooster()
        {
            CloseBoosterStorePopup();
        }

        private void CloseBoosterStorePopup()
        {
            if (m_currentBuyBoosterPopup == null)
            {
                LogIt.Error("BoosterHelper", "Cannot close a null booster popup.");
                return;
            }

            // Unsubscribing here keeps a reused buy popup instance from calling this helper's
            // handlers again.
            m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
            m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;

            if (rewardedVideoAttachment != null)
            {
                rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
                rewardedVideoAttachment.Detach();
            }

            popupService.ClosePopup(m_currentBuyBoosterPopup);
        }


        /// <summary>
        /// Toggles the more bubbles booster.
        /// 
        /// Opens the buy popup if we try to toggle it on and we don't have any.
        /// </summary>
        private void ToggleMoreBubblesBooster()
        {
            // A booster forced on by a reward cannot be switched off here.
            if (isForcingMoreBubbles)
            {
                return;
            }

            // Off with none owned opens the store instead of toggling. Turning a booster on does
            // not change the inventory here; the shown count is only refreshed.
            if (!startWithMoreBubbles && moreBubblesQuantity < 1)
            {
                LevelInfoPopup s = popupService.GetPopup<LevelInfoPopup>(m_levelInfoPopupName);
                s.boosters.RememberToggles();
                OpenAndSendToFrontBoosterStorePopup(BoosterType.MoreBubbles);
            }
            else
            {
                startWithMoreBubbles = !startWithMoreBubbles;
                LevelInfoPopup s = popupService.GetPopup<LevelInfoPopup>(m_levelInfoPopupName);
                s.boosters.moreBubblesIsOn = startWithMoreBubbles;
                s.boosters.moreBubblesInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            }
        }

        /// <summary>
        /// Toggles the StarShower booster
        /// 
        /// Opens the buy popup if we try to toggle it on and we don't have any
        /// </summary>
        private void ToggleStarShowerBooster()
        {
            if (isForcingStarShower)
            {
                return;
            }

            if (!startWithStarShower && starShowerQuantity < 1)
            {
                LevelInfoPopup s = popupService.GetPopup<LevelInfoPopup>(m_levelInfoPopupName);
                s.boosters.RememberToggles();
                OpenAndSendToFrontBoosterStorePopup(BoosterType.StarShower);
            }
            else
            {
                startWithStarShower = !startWithStarShower;
                LevelInfoPopup s = popupService.GetPopup<LevelInfoPopup>(m_levelInfoPopupName);
                s.boosters.starShowerIsOn = startWithStarShower;
                s.boosters.starShowerInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower);
            }
        }

        /// <summary>
        /// Toggles the SuperFill booster
        /// Opens the buy popup if we try to toggle it on and we don't have any
        /// </summary>
        private void ToggleSuperFillBooster()
        {
            if (isForcingSuperFill)
            {
                return;
            }

            if (!startWithSuperFill && superFillQuantity < 1)
            {
                LevelInfoPopup s = popupService.GetPopup<LevelInfoPopup>(m_levelInfoPopupName);
                s.boosters.RememberToggles();
                OpenAndSendToFrontBoosterStorePopup(BoosterType.SuperFill);
            }
            else
            {
                startWithSuperFill = !startWithSuperFill;
                LevelInfoPopup s = popupService.GetPopup<LevelInfoPopup>(m_levelInfoPopupName);
                s.boosters.superFillIsOn = startWithSuperFill;
                s.boosters.superFillInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            }
        }





        /// <summary>
        /// Call this when you close the level info (mivilin level info) popup,
        /// you know, technically it is using a different popup.
        /// </summary>
        /// <example>
        /// ExampleLevelInfoPopup
        /// </example>
        internal void UnbindFrom(LevelInfoPopup mivilinLevelInfoPopup)
        {
            // Must be given the same popup that was passed to BindTo, or the handlers stay
            // attached to it.
            mivilinLevelInfoPopup.boosters.SuperFillToggleRequested -= ToggleSuperFillBooster;
            mivilinLevelInfoPopup.boosters.MoreBubblesRequested -= ToggleMoreBubblesBooster;
            mivilinLevelInfoPopup.boosters.StarShowerToggleRequested -= ToggleStarShowerBooster;
            mivilinLevelInfoPopup.IntroStartEvent -= LevelInfoPopupOnIntroStartEvent;
        }

        /// <summary>
        /// Helper to store toggles
        /// </summary>
        private bool startWithSuperFill
        {
            // Reads the level configuration each time, with no local copy, so every instance
            // sharing that configuration sees the same value.
            get
            {
                return LevelConfigHasStartingBooster(BoosterType.SuperFill);
            }

            set
            {
                LevelConfigSetStartingBoosterUse(BoosterType.SuperFill, value);
            }
        }
        /// <summary>
        /// Helper to store toggles
        /// </summary>
        public bool startWithQueueExtend
        {
            get
            {
                return LevelConfigHasStartingBooster(BoosterType.QueueExtend);
            }

            set
            {
                LevelConfigSetStartingBoosterUse(BoosterType.QueueExtend, value);
            }
        }

        /// <summary>
        /// Only these three are cleared; startWithQueueExtend keeps its value.
        /// </summary>
        internal void Finish()
        {
            // Clean up after finishing level / or exiting
            startWithStarShower = false;
            startWithSuperFill = false;
            startWithMoreBubbles = false;
        }

        /// <summary>
        /// Helper to store toggles
        /// </summary>
        public bool startWithMoreBubbles
        {
            get
            {
                return LevelConfigHasStartingBooster(BoosterType.MoreBubbles);
            }

            set
            {
                LevelConfigSetStartingBoosterUse(BoosterType.MoreBubbles, value);
            }
        }

        /// <summary>
        /// Helper to store toggles
        /// </summary>
        public bool startWithStarShower
        {
            get
            {
                return LevelConfigHasStartingBooster(BoosterType.StarShower);
            }

            set
            {
                LevelConfigSetStartingBoosterUse(BoosterType.StarShower, value);
            }
        }

        /// <summary>
        /// Quantity of this booster type.
        /// </summary>
        public int moreBubblesQuantity
        {
            get
            {
                // Read live from the saved inventory on every access.
                return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            }
        }

        /// <summary>
        /// Quantity of this booster type.
        /// </summary>
        public int starShowerQuantity
        {
            get
            {
                return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower);
            }
        }

        /// <summary>
        /// Quantity of this booster type.
        /// </summary>
        public int superFillQuantity
        {
            get
            {
                return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            }
        }

        private bool LevelConfigHasStartingBooster(BoosterType boosterType)
        {
            HashSet<BoosterType> prelevelBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>(LEVEL_CONFIGURATION_KEY);
            // A missing set counts as no starting boosters.
            if (prelevelBoosters == null)
            {
                return false;
            }
            return prelevelBoosters.Contains(boosterType);
        }

		private void LevelConfigSetStartingBoosterUse(BoosterType boosterType, bool useOnLevelStart=true)
        {
            HashSet<BoosterType> prelevelBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>(LEVEL_CONFIGURATION_KEY);
            if (prelevelBoosters == null)
            {
                // A missing set is created here and stored by the final write.
                prelevelBoosters = new HashSet<BoosterType>();
            }

            // Example: with {SuperFill}, setting StarShower to true gives {SuperFill, StarShower};
            // setting SuperFill to false gives an empty set.
            if (useOnLevelStart && !prelevelBoosters.Contains(boosterType))
            {
                prelevelBoosters.Add(boosterType);
            }
            else if (!useOnLevelStart && prelevelBoosters.Contains(boosterType))
            {
                prelevelBoosters.Remove(boosterType);
            }

            // The set is always written back, which matters when it was just created.
            BaseGameInitializer.SetLevelConfiguration(LEVEL_CONFIGURATION_KEY, prelevelBoosters);
        }

        private void ClearPrelevelBoosters()
        {
            // An empty set rather than null, so the getters return false through Contains.
            BaseGameInitializer.SetLevelConfiguration(LEVEL_CONFIGURATION_KEY, new HashSet<BoosterType>());
        }
    }

}
