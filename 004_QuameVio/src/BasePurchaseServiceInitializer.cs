/*
 * Initializes the in-app purchase service once when the component starts, and keeps retrying after
 * each failure with a growing delay. Start keeps the object alive across scene loads. It then
 * hands PurchaseService the product ids, the Android store key, the subclass's receipt validator
 * and HandleInitResult as the callback. On failure, HandleInitResult starts a coroutine that
 * waits, lengthens the next delay and calls InitService again with the same callback, so the loop
 * runs until a success is reported. Subclasses must supply ReceiptValidator and may override Skus
 * or AndroidIapKey.
 */
using System.Collections;
using BubbleCore;
using QuameVio.Purchasing;
using UnityEngine;

/// <summary>
/// Use this to initialize all purchases for a game.
/// </summary>
public abstract class BasePurchaseServiceInitializer : MonoBehaviour
{
    #region CONST
    
    private const bool m_editorDebug = false;
    
    #endregion

    #region VARS

    /// <summary>
    /// The amount of time we currently wait before re-attempting to initialize the UnityIap service.
    /// </summary>
    private int secondsToWait = 60;

    #endregion
    
    
    /// <summary>
    /// The GooglePlayKey is kept encrypted and decrypted only when needed.
    /// </summary>
    private const string EncryptedKey = "ENCRYPTED_GOOGLE_PLAY_KEY_PLACEHOLDER";

    /// <summary>
    /// Google Play licensing RSA Public key
    /// </summary>
    protected virtual string AndroidIapKey
    {
        get
        {
            // Chooses by the app's bundle identifier: the two listed ids decrypt the stored key,
            // the next id logs a warning, and any other id logs an error, yet every branch returns
            // the decryption of the same EncryptedKey.
            if (Application.bundleIdentifier == "com.telbetra.smurfslostvillage"
                || Application.bundleIdentifier == "com.tictocgames.smurfs")
            {
                return StringEncryption.Decrypt(EncryptedKey);
            }

            if (Application.bundleIdentifier == "com.tictocgames.emojipop")
            {
                LogIt.Warn(this, "Using Smurfs android iap key for now. Please update!");
                return StringEncryption.Decrypt(EncryptedKey);
            }
            
            LogIt.Error(this, "MbIapServiceInitializer does not recognize bundle id " +
                            Application.bundleIdentifier + ". Setting up for Smurfs");
            return StringEncryption.Decrypt(EncryptedKey);
        }
    }

    /// <summary>
    /// Product ids registered with the store.
    /// </summary>
    protected virtual string[] Skus
    {
        get { return productList; }
    }

    private string[] productList
    {
        get
        {
            // Only the first two listed bundle ids go straight to the full list. The third logs a
            // warning and falls through to that same list, while any other id gets an empty array,
            // so no products are registered for it.
            if (Application.bundleIdentifier != "com.telbetra.smurfslostvillage"
                && Application.bundleIdentifier != "com.tictocgames.smurfs")
            {
                if (Application.bundleIdentifier == "com.tictocgames.emojipop")
                {
                    LogIt.Warn(this, "Using Smurfs skus for now. Please update!");
                }
                else
                {
                    LogIt.Error(this, "Unknown bundle identifier. Sending zero skus.");
                    return new string[] {};
                }
            }
            
            // A fresh array is built on every read, and InitService receives one on the first
            // attempt and again on each retry.
            return new[]
            {
                "com.telbetra.smurfslostvillage.coinpack1b",
                "com.telbetra.smurfslostvillage.coinpack2b",
                "com.telbetra.smurfslostvillage.coinpack3b",
                "com.telbetra.smurfslostvillage.coinpack4b",
                "com.telbetra.smurfslostvillage.coinpack5b",
                "com.telbetra.smurfslostvillage.coinpack6b",
                "com.telbetra.smurfslostvillage.coinpack7b",
                "com.telbetra.smurfslostvillage.coinpack8b",
                
                "com.telbetra.smurfslostvillage.combo1",
                "com.telbetra.smurfslostvillage.combo2",
                "com.telbetra.smurfslostvillage.combo3",
                
                "com.telbetra.smurfslostvillage.nonpayersale1",
                "com.telbetra.smurfslostvillage.payersale1",
                "com.telbetra.smurfslostvillage.nonpayersale2",
                "com.telbetra.smurfslostvillage.payersale2",
                
                "com.telbetra.smurfslostvillage.coinpack1",
                "com.telbetra.smurfslostvillage.coinpack2",
                "com.telbetra.smurfslostvillage.coinpack3",
                "com.telbetra.smurfslostvillage.coinpack4",
                "com.telbetra.smurfslostvillage.coinpack5",
                "com.telbetra.smurfslostvillage.coinpack6",

                "com.telbetra.smurfslostvillage.starterpack",
                
                "com.telbetra.smurfslostvillage.whalepack2",
                "com.telbetra.smurfslostvillage.whalepack1",

                "com.telbetra.smurfslostvillage.vippack1",
                "com.telbetra.smurfslostvillage.vippack1b",
                "com.telbetra.smurfslostvillage.vippack1c",
                
                "com.telbetra.smurfslostvillage.vippack2",
                "com.telbetra.smurfslostvillage.vippack2b",
                "com.telbetra.smurfslostvillage.vippack2c",
                
                "com.telbetra.smurfslostvillage.vippack3",
                "com.telbetra.smurfslostvillage.vippack3b",
                "com.telbetra.smurfslostvillage.vippack3c",
                
                "com.telbetra.smurfslostvillage.vippack4",
                "com.telbetra.smurfslostvillage.vippack4b",
                "com.telbetra.smurfslostvillage.vippack4c"
            };
        }
    }

    protected static BasePurchaseServiceInitializer Instance;
    /// <summary>
    /// Provide an instance of the IReceiptValidator that the BasePurchaseServiceInitializer uses to initialize the PurchaseService
    /// </summary>
    protected abstract IReceiptValidator ReceiptValidator { get; }

    public void Start()
    {
        // Keeps this object through scene changes so the pending retry coroutine and the
        // HandleInitResult callback stay alive.
        DontDestroyOnLoad(gameObject);

        // The outcome arrives in HandleInitResult, which decides whether another attempt is
        // scheduled.
        PurchaseService.Instance.InitService(Skus, AndroidIapKey, ReceiptValidator, false, HandleInitResult, this);
    }

    private void HandleInitResult(bool success)
    {
        if (success)
        {
            LogIt.Log(this, "Success initializing IAP!");
        }
        else
        {
            LogIt.Error(this, "Error initializing IAP.");
            // Each failed attempt starts exactly one new coroutine, and a successful result starts
            // none, which ends the retry loop.
            StartCoroutine(WaitThenAttemptInitializingAgain());
        }
    }
    
    private IEnumerator WaitThenAttemptInitializingAgain()
    {
        LogIt.Log(this, "Waiting " + secondsToWait + " before attempting IAP initialization again.");
        // A real-time wait ignores Time.timeScale, so setting the time scale to zero does not
        // stall the retry.
        yield return new WaitForSecondsRealtime(secondsToWait);
        // The delay for the next attempt grows by 60 seconds and is capped at 900. The waits
        // therefore run 60, 120, 180 and so on, reach 900 on the fifteenth wait and stay there.
        secondsToWait = Mathf.Clamp(secondsToWait + 60, 10, 900);
        LogIt.Log(this, "Attempting IAP initialization again.");
        // Uses the same arguments as Start, so Skus, AndroidIapKey and ReceiptValidator are read
        // afresh on every attempt.
        PurchaseService.Instance.InitService(Skus, AndroidIapKey, ReceiptValidator, false, HandleInitResult, this);
    }
}
