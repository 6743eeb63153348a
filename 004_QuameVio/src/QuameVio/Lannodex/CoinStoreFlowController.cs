/*
 * Runs one visit to the coin store. StartFlow checks connectivity, loaded constants and purchase
 * availability, then either shows the no-internet message or opens the store popup with four
 * handlers attached. Purchase success, coin conversion and failure each open a follow-up popup and
 * then close the store popup, which detaches the handlers and ends the flow. EndFlow clears the
 * deeplink popup flag and raises FinishEvent or FailEvent. Closing the store and closing a
 * follow-up popup both call it, so one flow can raise these events more than once.
 */
using System.Collections.Generic;
using QuameVio.Popups;
using QuameVio.Purchasing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class CoinStoreFlowController
    {
        public event System.Action FinishEvent;
        public event System.Action FailEvent;

        private IPopupService PopupService => NewPopupService.Instance;
        private SmurfsSaveService SaveService => SmurfsSaveService.Instance;

        private IconDatabase m_iconDatabase;
        /// <summary>
        /// Set only by a real-money purchase, not by coin conversion, and never reset. It decides
        /// whether closing the store sends the closedWithoutPurchase request.
        /// </summary>
        private bool m_didMakeAPurchase;
        /// <summary>
        /// Item from the latest purchase or conversion, read when the completion popup closes to
        /// refresh badges and settle a conversion.
        /// </summary>
        private StoreItemData m_currentStoreItemData;
        private CollectionPanesController m_collectionPanesControler;

        public CoinStoreFlowController(CollectionPanesController collectionPanesControler = null)
        {
            m_collectionPanesControler = collectionPanesControler; 
        }

        public void StartFlow(IconDatabase _iconDatabase, CoinStorePopupV2.ViewLocation showLocation = CoinStorePopupV2.ViewLocation.Normal, string showBundleId = null)
        {
            m_iconDatabase = _iconDatabase;
            var reachability = Application.internetReachability;
            var noInternet = NetworkReachability.NotReachable == reachability;
            // Any of three conditions counts as no internet: no network, constants not yet loaded,
            // or purchasing disabled.
            noInternet = noInternet || !GameConstants.ConstantsLoaded;
            noInternet = noInternet || !PurchaseService.Instance.PurchaseEnabled();
            
            LogIt.Log($"{Time.frameCount} Got noInternet: {noInternet}. internetReachability: {reachability}. ConstantsLoaded: {GameConstants.ConstantsLoaded}");

            if (noInternet)
            {
                // The close callback ends the flow with FailEvent; the store popup is not opened
                // in this case.
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(HandleNoInternetCloseButton);
                return;
            }
            OpenCoinStorePopup(showLocation, showBundleId);
        }

        void HandleNoInternetCloseButton()
        {
            EndFlow(false);
        }

        void EndFlow(bool success = true)
        {
            Sony.Deeplinks.deeplinkPopupOpen = false;
            if (success)
                FinishEvent?.Invoke();
            else
                FailEvent?.Invoke();
        }

        void OpenCoinStorePopup(CoinStorePopupV2.ViewLocation showLocation, string showBundleId)
        {
            Dictionary<string, string> _parameters = new Dictionary<string, string>();
            if (SaveService.playerData != null)
            {
                _parameters["coins"] = SaveService.playerData.GetCoins().ToString();
            }

            Sony.IAM.Request("iam.shop.opened", _parameters, null, null);
            Sony.Analytics.Store_Event(StoreEffectorEnum.OPEN, null, 0, null);
            // Handlers attached here are removed in CloseCoinStorePopup, which each of the four
            // handled events reaches.
            CoinStorePopupV2 popup = PopupService.GetPopup<CoinStorePopupV2>("CoinStoreV2Popup");
            popup.CloseEvent += HandleCoinStoreCloseEvent;
            popup.PurchaseFailed += HandleCoinStorePurchaseFailed;
            popup.PurchaseSuccessful += HandleCoinStorePurchaseSuccessful;
            popup.CoinConversionSuccessful += HandleCoinConversionSuccessful;
			popup.ShowLocation = showLocation;
			popup.ShowBundleId = showBundleId;

            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        void HandleCoinConversionSuccessful(StoreItemData storeItemData)
        {
            // The completion popup is brought to the front before the store popup closes. The coin
            // and berry exchange itself waits until this popup closes.
            var popup = PopupService.GetPopup<PurchaseCompletePopup>("PurchaseCompletePopup");
            popup.CloseEvent += CloseCoinPurchaseSuccessPopup;
            popup.SetData(storeItemData);

            m_currentStoreItemData = storeItemData;

            PopupService.OpenAndGoToFrontOfQueue(popup);

            CloseCoinStorePopup();
        }

        void HandleCoinStorePurchaseSuccessful(string iapId, StoreItemData storeItemData)
        {
            m_didMakeAPurchase = true;
            m_currentStoreItemData = storeItemData;
            
            //lock in locked bundles
            if(m_currentStoreItemData.dataType == StoreItemData.DataType.BUNDLE && m_currentStoreItemData.saleId != "*")
            {
                PlayerPrefs.SetString(string.Format("LTO_BUNDLE/{0}", m_currentStoreItemData.id), m_currentStoreItemData.saleId);
                PlayerPrefs.Save();
            }

            PurchaseCompletePopup popup = PopupService.GetPopup<PurchaseCompletePopup>("PurchaseCompletePopup");
            popup.CloseEvent += CloseCoinPurchaseSuccessPopup;
            popup.SetData(m_currentStoreItemData);

            PopupService.OpenAndGoToFrontOfQueue(popup);

            CloseCoinStorePopup();

            // The CLOSE event sent here comes on top of the one CloseCoinStorePopup has already
            // sent.
            Sony.Analytics.Store_Event(StoreEffectorEnum.PURCHASE, iapId, m_currentStoreItemData.coinValue, null);
            Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE, iapId, 0);
        }

        void CloseCoinPurchaseSuccessPopup()
        {
            PurchaseCompletePopup popup = PopupService.GetPopup<PurchaseCompletePopup>("PurchaseCompletePopup");
            popup.CloseEvent -= CloseCoinPurchaseSuccessPopup;
            PopupService.ClosePopup(popup);

            // Badges are refreshed only when a controller was passed to the constructor and either
            // of the item's id lists is non-empty.
            if(m_collectionPanesControler != null)
            {
                if((m_currentStoreItemData.decorationIdList != null && m_currentStoreItemData.decorationIdList.Count > 0)
                    || (m_currentStoreItemData.smurfIdList != null && m_currentStoreItemData.smurfIdList.Count > 0))
                {
                    m_collectionPanesControler.InitBadges();
                }
            }

            // A conversion is settled only now, as the popup closes. Coins are removed at the sale
            // price when one is set, so coinValue 500 with saleCoinValue 400 removes 400; then the
            // item's berry value is added.
            if (m_currentStoreItemData.dataType == StoreItemData.DataType.COIN_CONVERSION)
            {
                int coinValue = m_currentStoreItemData.coinValue;
                if (m_currentStoreItemData.saleCoinValue > 0)
                {
                    coinValue = m_currentStoreItemData.saleCoinValue;
                }
                
                SmurfInventory.RemoveCoins(coinValue, CoinEffector.SMURFBERRYPURCHASE);
                SmurfInventory.AddBerries(m_currentStoreItemData.smurfberryValue, BerryEffector.COINCONVERSION);
            }
            
            EndFlow();
        }

        void HandleCoinStorePurchaseFailed(string iapId, string failReason)
        {
            LogIt.Log("CoinStoreFlowController was told that purchasing iapId " + iapId + " failed because " + failReason);
            // The failure popup opens before the store popup closes. Closing the store ends the
            // flow with FinishEvent, and closing the failure popup later raises FailEvent.
            OpenPurchaseFailedPopup();
            CloseCoinStorePopup();
            Sony.Analytics.Store_Event(StoreEffectorEnum.FAIL, iapId, GameConstants.GetCoinQuantityForIap(iapId));
        }

        void HandleCoinStoreCloseEvent()
        {
            CloseCoinStorePopup();
        }

        void CloseCoinStorePopup()
        {
            CoinStorePopupV2 popup = PopupService.GetPopup<CoinStorePopupV2>("CoinStoreV2Popup");
            popup.CloseEvent -= HandleCoinStoreCloseEvent;
            popup.PurchaseFailed -= HandleCoinStorePurchaseFailed;
            popup.PurchaseSuccessful -= HandleCoinStorePurchaseSuccessful;
            popup.CoinConversionSuccessful -= HandleCoinConversionSuccessful;

            PopupService.ClosePopup(popup);

            if (!m_didMakeAPurchase)
                Sony.IAM.Request("iam.shop.closedWithoutPurchase", null, null, null);

            Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE, null, 0);
            EndFlow();
        }

        void OpenPurchaseFailedPopup()
        {
            ExtraClosePopup popup = PopupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
            popup.CloseEvent += HandleFailPopupCloseEvent;
            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        void HandleFailPopupCloseEvent()
        {
            ClosePurchaseFailedPopup();
        }

        void ClosePurchaseFailedPopup()
        {
            ExtraClosePopup popup = PopupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
            popup.CloseEvent -= HandleFailPopupCloseEvent;
            PopupService.ClosePopup(popup);            
            EndFlow(false);
        }
    }
}
