/*
 * Builds the visual content of a bundle store button. It counts NPC-type rewards and resource-type
 * rewards, picks the layout prefab for that pair of counts, instantiates it under the content root
 * and hands it the store item data. SetData destroys content from an earlier call, so one button
 * can be reused for new data. When no prefab fits, it logs an error and hides the button.
 * ValidateData runs after the base validation and can only switch an active button off, depending
 * on whether content exists and reports valid data.
 */
using System;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using QuameVio.Frameworks.Audio;

public class CoinStoreButtonBundleV2 : CoinStoreButton
{
    [SerializeField, Header("Bundle")]
    private Transform m_contentRoot;
    [SerializeField]
    private GameObject m_headerBox;
    [SerializeField]
    private Text m_headerText;

    [SerializeField, Header("Prefabs (No NPC)")]
    private GameObject m_prefab3res;
    [SerializeField]
    private GameObject m_prefab4res;
    [SerializeField]
    private GameObject m_prefab5res;
    [SerializeField]
    private GameObject m_prefab6res;

    [SerializeField, Header("Prefabs (1 NPC)")]
    private GameObject m_prefab1npc2res;
    [SerializeField]
    private GameObject m_prefab1npc3res;
    [SerializeField]
    private GameObject m_prefab1npc4res;

    [SerializeField, Header("Prefabs (2 NPC)")]
    private GameObject m_prefab2npc2res;
    [SerializeField]
    private GameObject m_prefab2npc3res;
    [SerializeField]
    private GameObject m_prefab2npc4res;

    [SerializeField, Header("Prefabs (3 NPC)")]
    private GameObject m_prefab3npc1res;
    [SerializeField]
    private GameObject m_prefab3npc2res;

    [SerializeField, Header("Prefabs (NPC Only)")]
    private GameObject m_prefab1npc;

    [SerializeField]
    private GameObject m_prefab5npc;

    [SerializeField, Header("Banners")]
    private GameObject[] m_banners;

    /// <summary>
    /// Content created by the last successful SetData; null before the first call and after a call
    /// whose layout was not supported.
    /// </summary>
    private CoinStoreButtonBundleContent m_bundleContent;
    public CoinStoreButtonBundleContent bundleContent { get { return m_bundleContent; } }

    public void RefreshContent()
    {
        // Requires content from a successful SetData, since bundleContent is used without a null
        // check.
        this.bundleContent.Refresh();
    }

    public override void SetData(StoreItemData storeItemData)
    {
        base.SetData(storeItemData);

        EvaluateBundleContentType(storeItemData);

        // Remove old one
        if (m_bundleContent != null)
        {
            // Unity's Destroy takes effect at the end of the frame, so the old object stays under
            // m_contentRoot until then. The reference is cleared now so that, if no new layout is
            // found, later checks see no content.
            Destroy(m_bundleContent.gameObject);
            m_bundleContent = null;
        }

        GameObject contentObj = CreateContentObject(storeItemData);
        if (contentObj != null)
        {
            // The prefab's own local scale is captured before parenting and written back
            // afterwards, so the layout keeps the size authored on the prefab.
            Vector2 defaultScale = contentObj.transform.localScale;
            contentObj.transform.SetParent(m_contentRoot, false);
            contentObj.transform.localScale = defaultScale;

            // set the header text
            if (!String.IsNullOrEmpty(storeItemData.storeItemNameKey))
            {
                m_headerText.text = Localization.GetText(storeItemData.storeItemNameKey);
            }

            // Every layout prefab must carry a CoinStoreButtonBundleContent. rootButton is
            // assigned first so it is already set when the content's SetData runs.
            CoinStoreButtonBundleContent content = contentObj.GetComponent<CoinStoreButtonBundleContent>();
            content.rootButton = this;
            content.SetData(storeItemData);

            // SetBanners reads m_storeItemData, which it expects base.SetData above to have
            // filled.
            SetBanners();
            m_bundleContent = content;

            // Missing assets are only logged here and the button stays visible; ValidateData is
            // what hides it.
            if (m_bundleContent.HasInvalidData)
            {
                Debug.LogErrorFormat("Bundle `{0}` has missing assets!", storeItemData.id);
            }
        }
        else
        {
            Debug.LogErrorFormat("Bundle `{0}` layout not supported!", storeItemData.id);
            gameObject.SetActive(false);
        }
    }

    public override void ValidateData(bool forceActive = false)
    {
        base.ValidateData(forceActive);

        // only deactivate at this point
        if (gameObject.activeSelf)
        {
            // Only an active button is touched, so one already hidden by SetData or the base
            // validation stays hidden. An active one is switched off when there is no content or
            // the content reports invalid data.
            gameObject.SetActive(m_bundleContent != null && !m_bundleContent.HasInvalidData);
        }
    }

    void SetBanners()
    {
        if (!string.IsNullOrEmpty(m_storeItemData.saleBanner))
        {
            for (int i = 0; i < m_banners.Length; i++)
            {
                // The banner object's name is upper-cased but saleBanner is compared as is. A
                // banner named "Sale" matches only "SALE". Every banner that does not match is
                // switched off.
                bool match = m_banners[i].gameObject.name.ToUpper().Equals(m_storeItemData.saleBanner);
                m_banners[i].gameObject.SetActive(match);
            }
        }
        else
        {
            for (int i = 0; i < m_banners.Length; i++)
            {
                m_banners[i].gameObject.SetActive(false);
            }
        }
    }

    GameObject CreateContentObject(StoreItemData storeItemData)
    {
        GameObject item = null;
        // npcCount adds smurf ids and decoration ids. resCount adds one per booster entry, plus
        // one for a positive coin value and one for a positive berry value. Example: 1 smurf id, 2
        // boosters, 500 coins and 0 berries give npcCount 1 and resCount 3, which selects
        // m_prefab1npc3res.
        int npcCount = storeItemData.smurfIdList == null ? 0 : storeItemData.smurfIdList.Count;
        npcCount += storeItemData.decorationIdList == null ? 0 : storeItemData.decorationIdList.Count;
        // boosterQuantityData is read without a null check, so every bundle must supply it.
        int resCount = storeItemData.boosterQuantityData.Count;
        resCount += storeItemData.coinValue <= 0 ? 0 : 1;
        resCount += storeItemData.smurfberryValue <= 0 ? 0 : 1;

        // ----------
        // 0 NPC Layout
        // ----------
        if (npcCount == 0)
        {
            if (resCount == 3)
            {
                item = Instantiate(m_prefab3res);
            }
            else if (resCount == 4)
            {
                item = Instantiate(m_prefab4res);
            }
            else if (resCount == 5)
            {
                item = Instantiate(m_prefab5res);
            }
            else if (resCount == 6)
            {
                item = Instantiate(m_prefab6res);
            }
        }
        // ----------
        // 1 NPC Layout
        // ----------
        else if (npcCount == 1)
        {
            if (resCount == 0)
            {
                item = Instantiate(m_prefab1npc);
            }
            else if (resCount == 2)
            {
                item = Instantiate(m_prefab1npc2res);
            }
            else if (resCount == 3)
            {
                item = Instantiate(m_prefab1npc3res);
            }
            else if (resCount == 4)
            {
                item = Instantiate(m_prefab1npc4res);
            }
        }
        // ----------
        // 2 NPC Layout
        // ----------
        else if (npcCount == 2)
        {
            if (resCount == 2)
            {
                item = Instantiate(m_prefab2npc2res);
            }
            else if (resCount == 3)
            {
                item = Instantiate(m_prefab2npc3res);
            }
            else if (resCount == 4)
            {
                item = Instantiate(m_prefab2npc4res);
            }
        }
        // ----------
        // 3 NPC Layout
        // ----------
        else if (npcCount == 3)
        {
            if (resCount == 1)
            {
                item = Instantiate(m_prefab3npc1res);
            }
            if (resCount == 2)
            {
                item = Instantiate(m_prefab3npc2res);
            }
        }
        // ----------
        // 5 NPC Layout
        // ----------
        else if (npcCount == 5)
        {
            item = Instantiate(m_prefab5npc);
        }

        return item;
    }
}
