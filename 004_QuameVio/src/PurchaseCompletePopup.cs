/*
 * Fills a purchase confirmation popup from what was bought and plays a purchase sound when its
 * intro starts. SetData hides every layout group and then picks one: index 2 when a bundle holds
 * both decoration and character ids, index 1 when it holds only one kind, and index 0 otherwise.
 * Non-bundle items use index 0 with a quantity label drawn by m_singleItemController, and the two
 * Set...Value methods draw plain currency amounts the same way. The extra close button is wired on
 * enable and unwired on disable, so re-enabling never stacks listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;
using System;
using QuameVio.Frameworks.Localization;

public class PurchaseCompletePopup : ClosePopup
{
    [SerializeField, Header("Purchase Complete Popup")]
    private IconDatabase m_iconDb;

    [SerializeField]
    private SmurfThumbnailIconDatabase m_smurfsThumbnailDatabase;

    [SerializeField]
    private GameObject[] m_layoutGroups;

    [SerializeField]
    private Image[] m_decorationImages;//group images

    [SerializeField]
    private Image[] m_smurfImages;//group images

    [SerializeField]
    private Button m_extraCloseButton;

    [SerializeField]
    private AudioClip m_purchaseSFX;

    // Single item items
    [SerializeField]
    private Text m_quantityText;
    [SerializeField]
    private Image m_singlesImage;
    [SerializeField]
    private CoinStoreCurrencyImage m_singleItemController;//need a separate one cause the popup needs to call the reset sprite when the popup loads

    //Bundle item
    [SerializeField]
    private Text m_bundleName;

    protected override void OnEnable()
    {
        m_extraCloseButton.onClick.AddListener(OnCloseClicked);
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        m_extraCloseButton.onClick.RemoveListener(OnCloseClicked);
    }

    protected override void OnIntroStart()
    {
        base.OnIntroStart();
        PlaySFX();
    }

    private void PlaySFX()
    {
        if (m_purchaseSFX != null)
        {
            AudioManager.instance.PlaySoundEffect(m_purchaseSFX);
        }
    }


    public void SetData(StoreItemData storeItemData)
    {
        // Clears the quantity label and drawn sprites a previous call may have left before a
        // layout is chosen.
        m_quantityText.gameObject.SetActive(false);
        m_singleItemController.Reset();
        
        for (int i = 0; i < m_layoutGroups.Length; i++)
        {
            m_layoutGroups[i].SetActive(false);
        }

        //decide what layout to use
        if (storeItemData.dataType == StoreItemData.DataType.BUNDLE ||
            storeItemData.dataType == StoreItemData.DataType.NONE)
        {
            // The two-kind case needs both lists non-null and non-empty; a BUNDLE or NONE item
            // with neither gets a generic icon in the single layout.
            if (storeItemData.decorationIdList != null &&
                storeItemData.decorationIdList.Count > 0 &&
                storeItemData.smurfIdList != null &&
                storeItemData.smurfIdList.Count > 0)
            {
                m_layoutGroups[2].SetActive(true);//smurf and decoration
            }
            else if (
                (storeItemData.decorationIdList != null &&
                storeItemData.decorationIdList.Count > 0) ||
                (storeItemData.smurfIdList != null &&
                storeItemData.smurfIdList.Count > 0))
            {
                m_layoutGroups[1].SetActive(true);//smurf or decoration
            }
            else
            {
                m_layoutGroups[0].SetActive(true);//single item
                m_singlesImage.sprite = m_iconDb.GetIcon("PileOfCoinsBerriesAndBoosters");
            }

            // Every BUNDLE or NONE item shows its localized name whichever layout was chosen;
            // SetBundleLayout then fills the images.
            m_bundleName.gameObject.SetActive(true);
            m_bundleName.text = Localization.GetText(storeItemData.storeItemNameKey);
            SetBundleLayout(storeItemData);
        }
        else
        {
            // Other data types hide the bundle name and let m_singleItemController draw the item
            // into the single layout.
            m_bundleName.gameObject.SetActive(false);
            
            m_layoutGroups[0].SetActive(true);
            m_quantityText.gameObject.SetActive(true);
            m_singleItemController.SetData(storeItemData);
        }
    }

    public void SetSmurfberryValue(int quantity)
    {
        // Only turns group 0 on; groups set active by an earlier SetData call keep their state.
        m_quantityText.gameObject.SetActive(true);
        m_singleItemController.Reset();
        
        m_layoutGroups[0].SetActive(true);
        m_singleItemController.DrawBerries(quantity);
    }

    public void SetCoinValue(int quantity)
    {
        m_quantityText.gameObject.SetActive(true);
        m_singleItemController.Reset();
        
            m_layoutGroups[0].SetActive(true);
        m_singleItemController.DrawCoins(quantity);
    }

    private void SetBundleLayout(StoreItemData storeItemData)
    {

        // Both arrays are walked by the decoration array's length, so the other image array must
        // have at least as many entries or this indexing throws.
        for (int i = 0; i < m_decorationImages.Length; i++)
        {
            m_decorationImages[i].gameObject.SetActive(false);
            m_smurfImages[i].gameObject.SetActive(false);
        }

        //Decoration
        if (storeItemData.decorationIdList != null &&
               storeItemData.decorationIdList.Count > 0)
        {
            //we are only using the first item in the list
            Dictionary<string, int>.Enumerator enumerator = storeItemData.decorationIdList.GetEnumerator();
            // Only the first entry the enumerator yields is shown; its key is the decoration id
            // and its int value is not used.
            enumerator.MoveNext();
            string decorationointId = enumerator.Current.Key;




            for (int i = 0; i < m_decorationImages.Length; i++)
            {

                m_decorationImages[i].gameObject.SetActive(true);
                // The same id is looked up for each slot, so every decoration image shows the same
                // thumbnail.
                var sprite = CollectionNpcGraphicLoader.GetDecorationThumbnailSprite(decorationointId);
                m_decorationImages[i].sprite = sprite;
                m_decorationImages[i].preserveAspect = true;
                RectTransform rect = (m_decorationImages[i].transform) as RectTransform;
                // Converts the sprite's pixel pivot to a normalized one: a pivot of (32, 16) on a
                // 64x64 sprite gives (0.5, 0.25). With localPosition zero, the sprite's own pivot
                // then sits at the slot's origin.
                rect.pivot = new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);

                rect.localPosition = Vector2.zero;

            }

        }

        //Smurf
        if (storeItemData.smurfIdList != null &&
               storeItemData.smurfIdList.Count > 0)
        {
            for (int i = 0; i < m_smurfImages.Length; i++)
            {
                m_smurfImages[i].gameObject.SetActive(true);
                // Every slot shows the first id in the list; later ids are not displayed.
                m_smurfImages[i].sprite = m_smurfsThumbnailDatabase.GetSprite(storeItemData.smurfIdList[0]);
                m_smurfImages[i].preserveAspect = true;
            }
        }

    }
}
