/*
 * Shows this button only while three things hold: the OFFERWALL_ENABLED constant equals 1, the
 * Tapjoy offer wall reports ready, and the active scene's name matches m_validSceneName.
 * Visibility is rechecked on SetData, on ValidateData and once a second while the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CoinStoreButtonMoreOffers : CoinStoreButton
{
    [SerializeField, Header("More Offers")]
    private string m_validSceneName;

    public override void OnEnable()
    {
        base.OnEnable();
        // The first tick comes one second after enabling. OnDisable cancels the repeat, so enable
        // cycles do not stack repeating calls.
        InvokeRepeating("Tick", 1f, 1f);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke("Tick");
    }

    public override void SetData(StoreItemData storeItemData)
    {
        base.SetData(storeItemData);
        UpdateOffersVisibility();
    }

    public override void ValidateData(bool forceActive = false)
    {
        base.ValidateData(forceActive);
        UpdateOffersVisibility();
    }

    bool IsOffersAvailable()
    {
        int offerWallIsEnabled;
        GameConstants.TryGetInt("OFFERWALL_ENABLED", out offerWallIsEnabled);
        // Any value other than exactly 1 counts as disabled.
        bool isEnabled = offerWallIsEnabled == 1;
        bool isReady = TapjoyOfferwallManager.IsOfferwallReady();
        bool isValidScene = SceneManager.GetActiveScene().name.Equals(m_validSceneName);
        Debug.Log("IsOffersAvailable isEnabled:"+isEnabled+" isReady:"+isReady+" isValidScene:"+isValidScene);
        if (isEnabled == false || isReady == false || isValidScene == false)
        {
            return false;
        }

        return true;
    }

    void UpdateOffersVisibility()
    {
        // Hiding the object runs OnDisable and stops polling. After that, only SetData or
        // ValidateData can show the button again.
        gameObject.SetActive(IsOffersAvailable());
    }

    /// <summary>
    /// Polling continues while the button is shown. Deactivating the object also runs OnDisable, which
    /// cancels the repeat.
    /// </summary>
    void Tick()
    {
        UpdateOffersVisibility();
        if (!gameObject.activeSelf)
        {
            CancelInvoke("Tick");
        }
    }
}
