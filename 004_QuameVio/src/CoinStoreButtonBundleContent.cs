/*
 * Draws the contents of a bundle as three groups: Smurf thumbnails, decoration thumbnails, and a
 * resource row of boosters, coins, berries and hearts. Each group is shown only when the root
 * button reports the matching content type. rootButton must be set before SetData or Refresh,
 * since every type check and icon or thumbnail lookup goes through it. SetData clears all groups
 * and items, fills the active groups into their fixed item arrays from the left, then resets the
 * anchored position. A decoration without a thumbnail raises the flag exposed as HasInvalidData.
 */
using UnityEngine;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;

public class CoinStoreButtonBundleContent : MonoBehaviour
{
    /// <summary>
    /// Reapplied as this object's anchored position at the end of every SetData.
    /// </summary>
    [SerializeField]
    private Vector2 m_anchorPosition;

    [SerializeField]
    private RectTransform m_smurfRoot;

    [SerializeField]
    private RectTransform m_decorRoot;

    [SerializeField]
    private RectTransform m_resourcesRoot;

    [SerializeField]
    private CoinStoreButtonBundleItem[] m_smurfItems;

    [SerializeField]
    private CoinStoreButtonBundleItem[] m_decorItems;

    [SerializeField]
    private CoinStoreButtonBundleItem[] m_resourceItems;

    [SerializeField]
    private Sprite m_coinsSprite;

    [SerializeField]
    private Sprite m_berriesSprite;

    /// <summary>
    /// Cleared by SetEmpty on each SetData and set by DrawDecors when a decoration thumbnail lookup
    /// returns null.
    /// </summary>
    private bool m_hasDecorSpriteMissing;

    private CoinStoreButton m_rootButton;

    public bool HasInvalidData
    {
        get { return this.m_hasDecorSpriteMissing; }
    }

    /// <summary> 
    /// Gets / Sets the CoinStoreButton instance associated with this content. 
    /// </summary>
    public CoinStoreButton rootButton
    {
        get { return this.m_rootButton; }
        set { this.m_rootButton = value; }
    }

    /// <summary>
    /// Refresh contents without re-instantiating the button.
    /// </summary>
    public void Refresh()
    {
        // Content types are re-derived from the button's current item before redrawing, so the
        // group checks in SetData match the latest data.
        this.rootButton.EvaluateBundleContentType();
        SetData(this.rootButton.storeItemData);
    }

    public void SetData(StoreItemData storeItemData)
    {
        SetEmpty();
        // The object is activated even when no group matches, leaving it visible but empty.
        this.gameObject.SetActive(true);

        if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Smurf))
        {
            DrawSmurfs(storeItemData);
            this.m_smurfRoot.gameObject.SetActive(true);
        }

        if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Decor))
        {
            DrawDecors(storeItemData);
            this.m_decorRoot.gameObject.SetActive(true);
        }

        // The resource group opens if any of these four types is present. The heart slots inside
        // it are chosen from the booster map, not from these types.
        if (this.m_rootButton.HasAnyContentOfType(CoinStoreButton.BundleContentType.Boosters,
            CoinStoreButton.BundleContentType.Coins,
            CoinStoreButton.BundleContentType.Berries,
            CoinStoreButton.BundleContentType.Hearts))
        {
            DrawResources(storeItemData);
            this.m_resourcesRoot.gameObject.SetActive(true);
        }

        (this.transform as RectTransform).anchoredPosition = this.m_anchorPosition;
    }

    /// <summary>
    /// Clear all content of this box (not involved button)
    /// </summary>
    private void SetEmpty()
    {
        this.m_hasDecorSpriteMissing = false;

        this.m_smurfRoot.gameObject.SetActive(false);
        this.m_decorRoot.gameObject.SetActive(false);
        this.m_resourcesRoot.gameObject.SetActive(false);

        for (int i = 0; i < this.m_smurfItems.Length; i++)
        {
            this.m_smurfItems[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < this.m_decorItems.Length; i++)
        {
            this.m_decorItems[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < this.m_resourceItems.Length; i++)
        {
            this.m_resourceItems[i].gameObject.SetActive(false);
        }
    }

    private void DrawSmurfs(StoreItemData storeItemData)
    {
        // Drawing stops at the shorter of the id list and the slot array, so extra ids are not
        // drawn.
        for (int i = 0; i < storeItemData.smurfIdList.Count && i < this.m_smurfItems.Length; i++)
        {
            this.m_smurfItems[i].gameObject.SetActive(true);
            this.m_smurfItems[i].SetSprite(this.m_rootButton.thumbnailDatabase.GetSprite(storeItemData.smurfIdList[i]));
            SmurfData data;
            // The name lookup can fail. The name goes in the quantity label, and when no data is
            // found that label is not written.
            SmurfDatabase.Instance.TryGetSmurfData(storeItemData.smurfIdList[i], out data);
            if (data != null)
            {
                this.m_smurfItems[i].SetQuantity(Localization.GetText(data.nameLocalizationId));
            }
        }
    }

    private void DrawDecors(StoreItemData storeItemData)
    {
        int cnt = 0;
        foreach (var decorData in storeItemData.decorationIdList)
        {
            // Decorations past the last slot are ignored.
            if (cnt >= this.m_decorItems.Length)
                break;

            this.m_decorItems[cnt].gameObject.SetActive(true);
            Sprite spriteToUse = CollectionNpcGraphicLoader.GetDecorationThumbnailSprite(decorData.Key);
            // A missing thumbnail marks the data invalid and stops drawing any further
            // decorations.
            if(null== spriteToUse)
            {
                this.m_hasDecorSpriteMissing = true;
                break;
            }

            // fixPivot moves the image pivot to the sprite's own pivot, so decoration art sits
            // where it was authored.
            this.m_decorItems[cnt].SetSprite(spriteToUse,fixPivot:true);
            this.m_decorItems[cnt].SetQuantity(string.Format("x{0}", Localization.ConvertInt(decorData.Value)));
            cnt++;
        }
    }

    private void DrawResources(StoreItemData storeItemData)
    {
        // One counter is shared by all resource kinds, so they pack from the left in a fixed
        // order: boosters, coins, berries, ExtraHearts, UnlimitedHearts. For example, with 3
        // slots, 2 boosters plus coins plus berries put the boosters in slots 0 and 1, coins in
        // slot 2, and berries are dropped.
        int cnt = 0;

        if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Boosters))
        {
            foreach (var boosterData in storeItemData.boosterQuantityData)
            {
                if (boosterData.Key != BoosterType.ExtraHearts &&
                    boosterData.Key != BoosterType.UnlimitedHearts &&
                    cnt < this.m_resourceItems.Length)
                {
                    this.m_resourceItems[cnt].gameObject.SetActive(true);
                    this.m_resourceItems[cnt].SetSprite(this.m_rootButton.iconDatabase.GetIcon(boosterData.Key));
                    this.m_resourceItems[cnt].SetQuantity(string.Format("x{0}", Localization.ConvertInt(boosterData.Value)));
                    cnt++;
                }
            }
        }

        if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Coins) && cnt < this.m_resourceItems.Length)
        {
            this.m_resourceItems[cnt].gameObject.SetActive(true);
            this.m_resourceItems[cnt].SetSprite(this.m_coinsSprite);
            // Coins and berries show the bare localized number, without the "x" used for boosters.
            this.m_resourceItems[cnt].SetQuantity(Localization.ConvertInt(storeItemData.coinValue));
            cnt++;
        }

        if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Berries) && cnt < this.m_resourceItems.Length)
        {
            this.m_resourceItems[cnt].gameObject.SetActive(true);
            this.m_resourceItems[cnt].SetSprite(this.m_berriesSprite);
            this.m_resourceItems[cnt].SetQuantity(Localization.ConvertInt(storeItemData.smurfberryValue));
            cnt++;
        }

        // Heart entries are checked directly in the booster map rather than through content types.
        // Both heart kinds can appear here, unlike the booster box, which shows only one.
        if (storeItemData.boosterQuantityData.ContainsKey(BoosterType.ExtraHearts) && cnt < this.m_resourceItems.Length)
        {
            this.m_resourceItems[cnt].gameObject.SetActive(true);
            this.m_resourceItems[cnt].SetSprite(this.m_rootButton.iconDatabase.GetIcon(BoosterType.ExtraHearts));
            this.m_resourceItems[cnt].SetQuantity(string.Format("x{0}", Localization.ConvertInt(storeItemData.boosterQuantityData[BoosterType.ExtraHearts])));
            cnt++;
        }

        if (storeItemData.boosterQuantityData.ContainsKey(BoosterType.UnlimitedHearts) && cnt < this.m_resourceItems.Length)
        {
            this.m_resourceItems[cnt].gameObject.SetActive(true);
            this.m_resourceItems[cnt].SetSprite(this.m_rootButton.iconDatabase.GetIcon(BoosterType.UnlimitedHearts));
            this.m_resourceItems[cnt].SetQuantity(string.Format("{0}{1}",
                Localization.ConvertInt(storeItemData.boosterQuantityData[BoosterType.UnlimitedHearts]),
                Localization.GetText("HoursAbbreviation")));
            cnt++;
        }
    }
}
