/*
 * Lays out one coin store bundle offer by choosing which fixed layout boxes to show from the kinds
 * of content the item holds. SetData lets the base class take the item, hides every box, header,
 * banner and design overlay through SetEmpty, and evaluates the content types. It then turns on
 * one of three combinations: a right NPC box with a left box picked by boosters and currency, a
 * right currency box with a booster box, or one whole-width currency box. Each SetDataFor helper
 * activates its box and passes the item to whatever booster, currency or NPC component that box
 * carries.
 */
using System;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every box, banner and overlay is a serialized scene object. The button only switches these
/// objects on and off and forwards data to the components on them.
/// </summary>
public class CoinStoreButtonBundle : CoinStoreButton
{
    /// <summary>
    /// Left box carrying both a booster component and a currency component. It is used when a decor
    /// or Smurf bundle also has boosters plus coins or berries.
    /// </summary>
    [SerializeField, Header("Bundle")]
    private GameObject m_left8Box;

    [SerializeField]
    private GameObject m_left6Box;

    [SerializeField]
    private GameObject m_left3Box;

    [SerializeField]
    private GameObject m_left3BoxB;

    [SerializeField]
    private GameObject m_left2Box;

    [SerializeField]
    private GameObject m_right1Box;

    [SerializeField]
    private GameObject m_right2Box;

    [SerializeField]
    private GameObject m_whole3Box;

    [SerializeField, Header("Header")]
    private GameObject m_headerBox;

    [SerializeField]
    private Text m_headerText;

    [SerializeField, Header("Banners")]
    private GameObject m_mostPopularBanner;

    [SerializeField]
    private GameObject m_bestValueBanner;

    [SerializeField]
    private GameObject m_bestDealBanner;

    [SerializeField]
    private GameObject m_specialOfferBanner;

    [SerializeField]
    private GameObject m_saleBanner;

    /// <summary>
    /// Design overlays: m_designBooster3 goes with the 3-slot left box, and m_designBooster5 goes
    /// with the 6- and 8-slot boxes.
    /// </summary>
    [SerializeField, Header("Misc")]
    private GameObject m_designBooster3;

    [SerializeField]
    private GameObject m_designBooster5;

    public override void SetData(StoreItemData storeItemData)
    {
        base.SetData(storeItemData);
        // The same button object can be given a new item, so everything is hidden first. Without
        // this, boxes or banners from the previous item would stay visible next to the new layout.
        SetEmpty();
        // The HasContentOfType checks below read what this evaluation derives from the item, so it
        // must run before them.
        EvaluateBundleContentType(storeItemData);

        if (!string.IsNullOrEmpty(storeItemData.storeItemNameKey))
        {
            this.m_headerBox.SetActive(true);
            this.m_headerText.text = Localization.GetText(storeItemData.storeItemNameKey);
        }

        // Example: a decor bundle with two boosters and no coins or berries takes the right NPC
        // box and the 3-slot left box, and shows the 3-slot design overlay.
        if (HasContentOfType(BundleContentType.Decor) || HasContentOfType(BundleContentType.Smurf))
        {
            SetDataForRight1Box(storeItemData);

            if (HasContentOfType(BundleContentType.Boosters))
            {
                // Currency is checked before booster count. Coins plus five boosters still picks
                // the 8 box, not the 6 box.
                if (storeItemData.coinValue > 0 || storeItemData.smurfberryValue > 0)
                {
                    SetDataForLeft8Box(storeItemData);
                    this.m_designBooster5.SetActive(true);
                }
                else if (storeItemData.boosterQuantityData.Count > 3)
                {
                    // Count includes every key in the booster map, heart entries too. Three
                    // boosters plus ExtraHearts gives 4, which lands here.
                    SetDataForLeft6Box(storeItemData);
                    this.m_designBooster5.SetActive(true);
                }
                else
                {
                    SetDataForLeft3Box(storeItemData);
                    this.m_designBooster3.SetActive(true);
                }
            }
            else if (storeItemData.boosterQuantityData.ContainsKey(BoosterType.ExtraHearts) || storeItemData.boosterQuantityData.ContainsKey(BoosterType.UnlimitedHearts))
            {
                // Reached when the Boosters type is not set but the booster map still holds a
                // heart entry. Hearts are then shown through the currency component of the
                // alternate 3 box.
                SetDataForLeft3BoxB(storeItemData);
            }
            else
            {
                // Decor or Smurf with neither boosters nor hearts.
                SetDataForLeft2Box(storeItemData);
            }
        }
        else if (HasContentOfType(BundleContentType.Boosters))
        {
            // Booster bundles without decor or Smurf content. The currency goes on the right, and
            // the left box uses the same greater-than-3 threshold as the branch above.
            SetDataForRight2Box(storeItemData);
            if (storeItemData.boosterQuantityData.Count > 3)
            {
                SetDataForLeft6Box(storeItemData);
                this.m_designBooster5.SetActive(true);
            }
            else
            {
                SetDataForLeft3Box(storeItemData);
                this.m_designBooster3.SetActive(true);
            }
        }
        else
        {
            // Neither decor, Smurf nor Boosters content: a single full-width currency box.
            SetDataForWhole3Box(storeItemData);
        }


        // The banner string is lower-cased before comparing, so "BestValue" and "bestvalue" both
        // match. Each check compares against a different literal, so at most one banner turns on,
        // and an unknown string leaves all of them hidden from SetEmpty.
        if (!string.IsNullOrEmpty(storeItemData.saleBanner) && storeItemData.saleBanner.ToLower() == "mostpopular")
        {
            this.m_mostPopularBanner.SetActive(true);
        }

        if (!string.IsNullOrEmpty(storeItemData.saleBanner) && storeItemData.saleBanner.ToLower() == "bestvalue")
        {
            this.m_bestValueBanner.SetActive(true);
        }

        if (!string.IsNullOrEmpty(storeItemData.saleBanner) && storeItemData.saleBanner.ToLower() == "bestdeal")
        {
            this.m_bestDealBanner.SetActive(true);
        }

        if (!string.IsNullOrEmpty(storeItemData.saleBanner) && storeItemData.saleBanner.ToLower() == "specialoffer")
        {
            this.m_specialOfferBanner.SetActive(true);
        }

        if (!string.IsNullOrEmpty(storeItemData.saleBanner) && storeItemData.saleBanner.ToLower() == "sale")
        {
            this.m_saleBanner.SetActive(true);
        }
    }

    /// <summary>
    /// Any box, banner or overlay field added to this class must also be switched off here, or it
    /// keeps its state from the previous item.
    /// </summary>
    private void SetEmpty()
    {
        this.m_left8Box.SetActive(false);
        this.m_left6Box.SetActive(false);
        this.m_left3Box.SetActive(false);
        this.m_left3BoxB.SetActive(false);
        this.m_left2Box.SetActive(false);
        this.m_right1Box.SetActive(false);
        this.m_right2Box.SetActive(false);
        this.m_whole3Box.SetActive(false);
        this.m_headerBox.SetActive(false);
        this.m_mostPopularBanner.SetActive(false);
        this.m_bestValueBanner.SetActive(false);
        this.m_bestDealBanner.SetActive(false);
        this.m_specialOfferBanner.SetActive(false);
        this.m_saleBanner.SetActive(false);
        this.m_designBooster3.SetActive(false);
        this.m_designBooster5.SetActive(false);
    }

    /// <summary>
    /// Both components are looked up on the same object, and either one is skipped if it is absent.
    /// </summary>
    private void SetDataForLeft8Box(StoreItemData storeItemData)
    {
        this.m_left8Box.SetActive(true);

        CoinStoreButtonBundleBoosterBox boosterBox = this.m_left8Box.GetComponent<CoinStoreButtonBundleBoosterBox>();

        if (boosterBox != null)
        {
            boosterBox.SetData(storeItemData);
        }

        CoinStoreButtonCurrencyBox cbox = this.m_left8Box.GetComponent<CoinStoreButtonCurrencyBox>();

        if (cbox != null)
        {
            cbox.SetData(storeItemData);
        }
    }

    private void SetDataForLeft6Box(StoreItemData storeItemData)
    {
        this.m_left6Box.SetActive(true);

        CoinStoreButtonBundleBoosterBox boosterBox = this.m_left6Box.GetComponent<CoinStoreButtonBundleBoosterBox>();

        if (boosterBox != null)
        {
            boosterBox.SetData(storeItemData);
        }
    }

    private void SetDataForLeft3Box(StoreItemData storeItemData)
    {
        this.m_left3Box.SetActive(true);

        CoinStoreButtonBundleBoosterBox boosterBox = this.m_left3Box.GetComponent<CoinStoreButtonBundleBoosterBox>();

        if (boosterBox != null)
        {
            boosterBox.SetData(storeItemData);
        }
    }

    /// <summary>
    /// This box, like the left 2, right 2 and whole 3 boxes, fills only the currency component,
    /// despite the local's name.
    /// </summary>
    private void SetDataForLeft3BoxB(StoreItemData storeItemData)
    {
        this.m_left3BoxB.SetActive(true);

        CoinStoreButtonCurrencyBox boosterBox = this.m_left3BoxB.GetComponent<CoinStoreButtonCurrencyBox>();

        if (boosterBox != null)
        {
            boosterBox.SetData(storeItemData);
        }
    }

    private void SetDataForLeft2Box(StoreItemData storeItemData)
    {
        this.m_left2Box.SetActive(true);

        CoinStoreButtonCurrencyBox boosterBox = this.m_left2Box.GetComponent<CoinStoreButtonCurrencyBox>();

        if (boosterBox != null)
        {
            boosterBox.SetData(storeItemData);
        }
    }

    /// <summary>
    /// After the NPC box fills, a decoration thumbnail that could not be found deactivates the
    /// whole button, hiding the offer. SetData still goes on to set up the left box and banners on
    /// the now inactive object.
    /// </summary>
    private void SetDataForRight1Box(StoreItemData storeItemData)
    {
        this.m_right1Box.SetActive(true);

        CoinStoreButtonBundleNpcBox npcBox = this.m_right1Box.GetComponent<CoinStoreButtonBundleNpcBox>();

        if (npcBox != null)
        {
            npcBox.SetData(storeItemData);

            if (npcBox.HasMissingDecorSprite())
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void SetDataForRight2Box(StoreItemData storeItemData)
    {
        this.m_right2Box.SetActive(true);

        CoinStoreButtonCurrencyBox boosterBox = this.m_right2Box.GetComponent<CoinStoreButtonCurrencyBox>();

        if (boosterBox != null)
        {
            boosterBox.SetData(storeItemData);
        }
    }

    private void SetDataForWhole3Box(StoreItemData storeItemData)
    {
        this.m_whole3Box.SetActive(true);
        CoinStoreButtonCurrencyBox boosterBox = this.m_whole3Box.GetComponent<CoinStoreButtonCurrencyBox>();

        if (boosterBox != null)
        {
            boosterBox.SetData(storeItemData);
        }
    }
}
