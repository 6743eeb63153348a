using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives one store tile from GameConstants and the purchase service; a click raises Clicked with
/// the current Sku and leaves the purchase itself to listeners.
/// </summary>
[RequireComponent(typeof(Button))]
public class SmurfPurchasingButton : MonoBehaviour
{
    /// <summary>
    /// Called when an overlay button is clicked
    /// </summary>
    public event Action<string> Clicked;

    [SerializeField]
    private bool m_isHeroImage;

    [SerializeField]
    private Text m_coinQuantityText;

    [SerializeField]
    private Text m_localizedPriceText;

    [SerializeField]
    private RawImage m_saleBanner;

    [SerializeField]
    private Transform m_rewardIcon;

    [SerializeField]
    private Text m_localizedDiscountText;

    [SerializeField]
    private string m_defaultSku;

    [SerializeField]
    private IconDatabase m_iconDb;

    [SerializeField]
    private GameObject m_bundledBoosterObject;

    [SerializeField]
    private Image m_bundledBoosterImage;

    [SerializeField]
    private Text m_bundledBoosterQty;

    [SerializeField]
    private GameObject m_bundledSmurfberryObject;

    [SerializeField]
    private Text m_bundledSmurfberryQty;

    /// <summary>
    /// Per-button flag, so each button logs a missing price only once instead of on every display
    /// refresh.
    /// </summary>
    private bool reportedNoPrice = false;

    /// <summary>
    /// Static, so a disabled purchase service is logged once for all buttons, not once per button.
    /// </summary>
    private static bool reportedPurchaseServiceDisabled = false;

    private Button m_button;

    /// <summary>
    /// Get or set the iap sku for this button.
    /// </summary>
    public string Sku
    {
        get
        {
            return m_defaultSku;
        }

        set
        {
            if (string.IsNullOrEmpty(value))
            {
                LogIt.Error(this, "Setting Sku to a null or empty value");
            }

            m_defaultSku = value;
        }
    }

    private void Start()
    {

    }

    /// <summary>
    /// On gui updates, poke the purchasing service to fetch the most recent coin amounts and prices
    /// </summary>
    public void UpdateDisplay()
    {
        try
        {
            // Unsubscribing first means repeated calls while constants are still loading never
            // stack more than one handler.
            GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
            // When constants are missing, the method still runs on and fills what it can; the
            // handler re-runs it once ConstantsLoadedEvent fires.
            if (!GameConstants.ConstantsLoaded)
            {
                LogIt.Error(this, "Loading coin counts before GameConstants is loaded.");
                GameConstants.ConstantsLoadedEvent += UpdateDisplay;
            }

            // With no Sku, both texts are blanked and the method returns, so no stale amount or
            // price stays on screen.
            if (string.IsNullOrEmpty(Sku))
            {
                LogIt.Error(this, "missing Sku");
                m_coinQuantityText.text = string.Empty;
                m_localizedPriceText.text = string.Empty;
                return;
            }

            string coinStoreLayoutCoHort = GameConstants.GetString("COINSTORE_LAYOUT_COHORT");

            var iapResource = GameConstants.GetInfoForIap(Sku);

            int coinQuantity = iapResource.coinAmount;
            // A zero or negative amount is logged but still shown, so the tile does not hide the
            // bad value.
            if (coinQuantity <= 0)
            {
                LogIt.Error(this, "Got coinsQuantity " + coinQuantity + " for Sku " + Sku);
            }

            m_coinQuantityText.text = GetFormattedCoinQuantity(coinQuantity);

            // Hero tiles add a second line, e.g. 1,200 becomes "1,200\nCoins!" with the localized
            // word.
            if (m_isHeroImage)            
            {
                m_coinQuantityText.text += "\n" + Localization.GetText("Coins") + "!";
            }

            if (iapResource.discount > 0)
            {
                m_localizedDiscountText.text = iapResource.discount + "% " + Localization.GetText("Discount");
                m_localizedDiscountText.gameObject.SetActive(true);
                // Layout cohorts move elements to make room for the discount label; any other
                // cohort value keeps the prefab positions.
                if (coinStoreLayoutCoHort == "CONTROL")
                {
                    m_coinQuantityText.transform.localPosition = new Vector2(-178, 7);
                }
                if (coinStoreLayoutCoHort == "B" && m_rewardIcon)
                {
                    m_rewardIcon.localPosition = new Vector2(0, 0);
                }

            }

            // Handle bundled Booster or Smurfberry
            var iapResourceBooster = GameConstants.GetInfoForIap(Sku);
            var boosterTouples = GameConstantsUtils.CreateBoosterToupleInIapResource(iapResourceBooster);
            // Smurfberries take priority, so a booster is shown only when the SKU bundles no
            // smurfberries; only the first booster tuple is displayed.
            if (iapResourceBooster.smurfberries <= 0 && boosterTouples.Count > 0)
            {
                // currently we only support 1 bundled booster but we'll keep the api non specific to prepare for future bundles offerings.
                var bundleBooster = boosterTouples[0];

                // Bundled booster.
                if (m_bundledBoosterObject != null)
                {
                    m_bundledBoosterObject.SetActive(true);
                }

                // Set icon based on type from DB
                if (m_bundledBoosterImage && m_iconDb)
                {
                    var icon = m_iconDb.GetIcon(bundleBooster.booster);
                    if (icon != null)
                    {
                        m_bundledBoosterImage.sprite = icon;
                    }
                }

                // Set quantity. hours for unlimheart, amount for everything else
                if (m_bundledBoosterQty)
                {
                    // Unlimited hearts show a duration, e.g. 3 becomes "3" plus the localized
                    // hours abbreviation; other boosters show "X3".
                    if (bundleBooster.booster == BoosterType.UnlimitedHearts)
                    {
                        m_bundledBoosterQty.text = bundleBooster.quantity.ToString() + Localization.GetText("HoursAbbreviation");
                    }
                    else
                    {
                        m_bundledBoosterQty.text = "X" + bundleBooster.quantity.ToString();
                    }
                }
            } else
            {
                if (m_bundledBoosterObject != null)
                {
                    m_bundledBoosterObject.SetActive(false);
                }
            }

            // Both bundle objects are toggled on every refresh, so a reused button does not keep a
            // bundle from an earlier SKU.
            if (iapResourceBooster.smurfberries > 0)
            {
                // Bundled smurfbery.
                if (m_bundledSmurfberryObject != null)
                {
                    m_bundledSmurfberryObject.SetActive(true);
                }

                // Set quantity
                if (m_bundledSmurfberryQty != null)
                {
                    m_bundledSmurfberryQty.text = "X" + GetFormattedCoinQuantity(iapResourceBooster.smurfberries);
                }
            } else
            {
                if (m_bundledSmurfberryObject != null)
                {
                    m_bundledSmurfberryObject.SetActive(false);
                }
            }

            string saleBanner = iapResource.saleBanner;
            // Any banner value other than the four listed leaves the texture null and only logs
            // it; the banner object is only ever switched on here, never off.
            if (saleBanner != "NONE")
            {
                Texture saleBannerTexture = null;
                switch (saleBanner)
                {
                    case "BESTDEAL":
                        saleBannerTexture = Resources.Load<Texture>("SaleBadges/red");
                        break;
                    case "SPECIALOFFER":
                        saleBannerTexture = Resources.Load<Texture>("SaleBadges/blue");
                        break;
                    case "MOSTPOPULAR":
                        saleBannerTexture = Resources.Load<Texture>("SaleBadges/purple");
                        break;
                    case "SALE":
                        saleBannerTexture = Resources.Load<Texture>("SaleBadges/green");
                        break;
                }

                if (saleBannerTexture == null)
                {
                    LogIt.Error(this, "null saleBannerTexture: " + saleBanner);
                }
                else
                {
                    m_saleBanner.gameObject.SetActive(true);
                    m_saleBanner.texture = saleBannerTexture;
                    // The banner caption uses the key "storeBanner_" plus the banner id, e.g.
                    // "storeBanner_SALE".
                    m_saleBanner.GetComponentInChildren<Text>().text = Localization.GetText("storeBanner_"+ saleBanner);
                }
            }

            // Get Price! The last and most important part!
            if (!QuameVio.Purchasing.PurchaseService.Instance.PurchaseEnabled())
            {
                // While purchasing is disabled, the price text keeps whatever it had, which starts
                // as the loading text set in Awake.
                if (!reportedPurchaseServiceDisabled)
                {
                    LogIt.Error(this, "Purchase Service is not enabled.");
                    reportedPurchaseServiceDisabled = true;
                }
            }
            else
            {
                string productPrice = QuameVio.Purchasing.PurchaseService.Instance.GetProductPrice(Sku);
                // An empty price leaves the previous text in place rather than blanking it.
                if (string.IsNullOrEmpty(productPrice))
                {
                    if (!reportedNoPrice)
                    {
                        LogIt.Error(this, "Received null or empty productPrice for " + Sku);
                        reportedNoPrice = true;
                    }
                }
                else
                {
                    m_localizedPriceText.text = productPrice;
                }
            }

        }
        catch (Exception e)
        {
            // Any exception is logged and swallowed, so a bad SKU record cannot break the rest of
            // the store UI.
            LogIt.Error(this, "UpdateDisplay received " + e + ": " + e.Message);
        }
    }

    /// <summary>
    /// Get formatted iap coin quantity amounts to use when displaying
    /// </summary>
    private string GetFormattedCoinQuantity(int coinQuantity)
    {
        // "n0" groups thousands with no decimals using the current culture, e.g. 12500 becomes
        // "12,500" in en-US.
        return string.Format("{0:n0}", coinQuantity);
    }

    /// <summary>
    /// Also removes the handler on destroy, so the static event does not keep a dead button alive.
    /// </summary>
    private void OnDestroy()
    {
        GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
    }

    /// <summary>
    /// Interactable property for the Unity4.6. Interctable official api is built as a MonoBehaviour instead of
    /// a property on the underlying Selectable type.
    /// </summary>
    public bool Interactable
    {
        get
        {
            // Reports false while the Button has not been found yet.
            return m_button != null && m_button.interactable;
        }

        set
        {
            if (m_button == null)
            {
                LogIt.Error(this, "Cannot set null m_button.interactable.");
            }
            else
            {
                m_button.interactable = value;
            }
        }
    }

    private void Awake()
    {
        m_button = GetComponent<Button>();
        if (m_button == null)
        {
            LogIt.Error(this, "null m_button");
        }

        // Just before we load coin quantity info from purchasing service
        m_localizedPriceText.text = Localization.GetText("Loading_text");
    }

    private void OnEnable()
    {
        if (m_button == null)
        {
            LogIt.Error(this, "Cannot bind to null m_button");
        }
        else
        {
            // The listener is added on enable and removed in OnDisable, keeping exactly one click
            // binding per enabled period.
            m_button.onClick.AddListener(HandleButtonClick);
        }
    }

    /// <summary>
    /// When the button is clicked, verify that we're still showing the correct price before sending the request for
    /// the iap. We don't need to additionally update GUI display, as we are moving into a menu transition.
    /// </summary>
    private void HandleButtonClick()
    {
        try
        {
            int coinQuantity = GameConstants.GetCoinQuantityForIap(Sku);
            if (coinQuantity <= 0)
            {
                LogIt.Error(this, "HandleButtonClick got " + coinQuantity + " for " + Sku);
            }

            // This coin count is either up to date, or we've already alerted on it starting the iap process
            string productPrice = QuameVio.Purchasing.PurchaseService.Instance.GetProductPrice(Sku);

            // If the price is outdated - flag it
            if (string.IsNullOrEmpty(productPrice))
            {
                LogIt.Error(this, "HandleButtonClick received a null or empty productPrice");
            }
            else if (m_localizedPriceText.text != productPrice)
            {
                LogIt.Error(this, "Showing wrong price on iap click. Showing: " + m_localizedPriceText.text + ". Actual: " + productPrice);

                // If we've got the updated price here, update the display now.
                m_localizedPriceText.text = productPrice;
            }

            // And hand off to the listeners. This probably includes purchasing the iap, and
            // will include modifying the displayed price etc.
            if (Clicked == null)
            {
                LogIt.Error(this, "Click has no listeners.");
            }
            else
            {
                // An empty Sku is logged but still passed to listeners, so they must handle it
                // themselves.
                if (string.IsNullOrEmpty(Sku))
                {
                    LogIt.Error(this, "Cannot purchase a null or empty m_iapSku");
                }

                Clicked(Sku);
            }
                
        }
        catch (Exception e)
        {
            LogIt.Error(this, "HandleButtonClick got " + e + ": " + e.Message);
        }
    }

    private void OnDisable()
    {
        // Also drops a pending constants-loaded refresh while the button is hidden.
        GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
        if (m_button != null)
        {
            m_button.onClick.RemoveListener(HandleButtonClick);
        }
    }
}
