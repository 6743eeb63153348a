/*
 * Supplies the purchase service base class with this game's SKU list, Android in-app purchase key
 * and receipt validator. CreateInstance builds a host GameObject and adds this component only when
 * Instance is empty, so repeated calls make no second instance.
 */
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Overrides Android keys and validation routines to work for Smurfs
    /// </summary>
    public class SmurfsPurchaseServiceInitializer: BasePurchaseServiceInitializer
    {
        private const string EncryptedKey = "ENCRYPTED_ANDROID_IAP_KEY_PLACEHOLDER";
        private const string SmurfsBubbleStoryBundleId = "com.examplestudio.smurfslostvillage";
        private const string SmurfsBubbleStoryQuameVioBundleId = "com.tictocgames.smurfs";

        public static void CreateInstance()
        {
            if (Instance == null)
            {
                var go = new GameObject("SmurfsPurchaseServiceInitializer");
                Instance = go.AddComponent<SmurfsPurchaseServiceInitializer>();
            }
        }

        protected override string[] Skus
        {
            get
            {
                // Each read calls StoreItemManager for the current SKU list.
                return StoreItemManager.GetIAPSkus();
            }
        }
        
        protected override string AndroidIapKey
        {
            get
            {
                // Both branches decrypt the same key; an unrecognised application identifier only
                // adds an error log.
                if (Application.identifier == SmurfsBubbleStoryBundleId || Application.identifier == SmurfsBubbleStoryQuameVioBundleId)
                {
                    return Encryption.Decrypt(EncryptedKey);
                }
                else
                {
                    LogIt.Error(this, "MbIapServiceInitializer does not recognize bundle id " + Application.identifier + ". Setting up for Smurfs");
                    return Encryption.Decrypt(EncryptedKey);
                }
            }
        }
        protected override IReceiptValidator ReceiptValidator
        {
            get
            {
                // Each access returns a new validator.
                return new SmurfsReceiptValidator();
            }
        }
    }
}
