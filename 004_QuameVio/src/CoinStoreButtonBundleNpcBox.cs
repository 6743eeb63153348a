/*
 * Shows the decoration and Smurf icons of a bundle in fixed NPC slots and raises a flag when a
 * decoration thumbnail cannot be found. GetItemCount chooses the layout from the root button's
 * content types: slot 0 alone when exactly one of the two kinds is present, or slot 1 for the
 * Smurf plus slot 2 for the decoration when both are. SetData remembers the item, so OnEnable can
 * redraw it when the box becomes active again. CoinStoreButtonBundle reads HasMissingDecorSprite
 * after SetData to decide whether to hide the whole button.
 */
using System;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class CoinStoreButtonBundleNpcBox : MonoBehaviour
{
    [SerializeField]
    protected CoinStoreButton m_rootButton;

    [SerializeField]
    protected GameObject m_bonusBanner;

    [SerializeField]
    protected GameObject[] m_npcRoot;

    [SerializeField]
    protected Image[] m_npcIcons;

    /// <summary>
    /// The last item given to SetData, kept so OnEnable can redraw it.
    /// </summary>
    StoreItemData m_storeItemData;
    String m_currentSmurfId ;
    private bool m_hasMissingDecorSprite;
    /// <summary>
    /// Redraws the stored item on activation. Before the first SetData, nothing is drawn.
    /// </summary>
    void OnEnable()
    {
        if (this.m_storeItemData != null)
        {
            SetData(this.m_storeItemData);
        }
    }

    public int GetItemCount(StoreItemData storeItemData)
    {
        // Returns 1 when exactly one of Decor or Smurf is present, 2 when both are, and 0 when
        // neither is. The result comes only from the root button's evaluated types.
        return (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Decor) &&
            !this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Smurf))
            || (!this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Decor) &&
            this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Smurf)) ? 1 :
            (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Decor) &&
            this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Smurf)) ? 2 : 0;
    }

    public void SetData(StoreItemData storeItemData)
    {
        m_hasMissingDecorSprite = false;

        this.m_currentSmurfId = null;

        this.m_storeItemData = storeItemData;

        // Hide all npc icon group
        for (int i = 0; i < this.m_npcRoot.Length; i++)
        {
            this.m_npcRoot[i].SetActive(false);
        }

        // Get the amount of items
        int itemCount = GetItemCount(storeItemData);

        // With a count of 0, every slot stays hidden, but the bonus banner below is still shown.
        if (itemCount == 1)
        {
            Sprite npcSprite = null;

            if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Decor))
            {
                // Only the first decoration is used, because the loop breaks after one pass.
                foreach (var decorationData in storeItemData.decorationIdList)
                {
                    string decorId = decorationData.Key;

                    npcSprite = CollectionNpcGraphicLoader.GetDecorationThumbnailSprite(decorId);
                    m_hasMissingDecorSprite = npcSprite == null || m_hasMissingDecorSprite;

                    break;
                }
            }
            else if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Smurf))
            {
                // Needs at least one id in smurfIdList whenever the Smurf type is set.
                var curSmurfId = storeItemData.smurfIdList[0];
                npcSprite = this.m_rootButton.thumbnailDatabase.GetSprite(curSmurfId);
            }

            if (npcSprite != null)
            {
                this.m_npcRoot[0].SetActive(true);
                this.m_npcIcons[0].sprite = npcSprite;
                // preserveAspect keeps thumbnails of differing shapes undistorted inside the fixed
                // slot.
                this.m_npcIcons[0].preserveAspect = true;
                // In case of using decor gfx, fix the pivot
                if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Decor))
                {
                    // Decoration art is positioned by its sprite pivot, so the slot pivot is
                    // aligned to it. Smurf thumbnails keep the slot's pivot.
                    FixDecorPivot(this.m_npcRoot[0].transform, npcSprite);
                }
            }
            else
            {
                Debug.LogError(string.Format("(CoinStorebuttonBundleNpcBox) `{0}` has no valid DECOR/SMURF icon!", storeItemData.id));
            }            
        }
        else if (itemCount == 2)
        {
            // In the two-item layout, slot 0 is unused. The Smurf goes to slot 1 and the
            // decoration to slot 2.
            if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Smurf))
            {
                Sprite spriteItem = this.m_rootButton.thumbnailDatabase.GetSprite(storeItemData.smurfIdList[0]);
                if(spriteItem != null)
                {
                    this.m_npcRoot[1].SetActive(true);
                    this.m_npcIcons[1].sprite = this.m_rootButton.thumbnailDatabase.GetSprite(storeItemData.smurfIdList[0]);
                    this.m_npcIcons[1].preserveAspect = true;
                }
                else
                {
                    Debug.LogError(string.Format("(CoinStorebuttonBundleNpcBox) `{0}` has no valid SMURF icon!", storeItemData.id));
                }              
            }

            if (this.m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Decor))
            {
                foreach (var decorationData in storeItemData.decorationIdList)
                {
                    string decorId = decorationData.Key;
                    Sprite spriteItem = CollectionNpcGraphicLoader.GetDecorationThumbnailSprite(decorId);
                    if (spriteItem != null)
                    {
                        this.m_npcRoot[2].SetActive(true);
                        this.m_npcIcons[2].sprite = spriteItem;
                        this.m_npcIcons[2].preserveAspect = true;
                        // In case of using decor gfx, fix the pivot
                        FixDecorPivot(this.m_npcRoot[2].transform, spriteItem);
                    }
                    else
                    {
                        // A missing decoration here only sets the flag and logs. Slot 2 stays
                        // hidden while the Smurf slot still shows.
                        m_hasMissingDecorSprite = spriteItem == null || m_hasMissingDecorSprite;
                        Debug.LogError(string.Format("(CoinStorebuttonBundleNpcBox) `{0}` has no valid DECOR icon!", storeItemData.id));
                    }

                    break;
                }
            }
        }

        // Show bonus banner
        this.m_bonusBanner.SetActive(true);
    }
    /// <summary>
    /// Return True if the decoration sprite can't be retrieved.
    /// </summary>
    /// <returns></returns>
    public bool HasMissingDecorSprite()
    {
        return m_hasMissingDecorSprite;
    }
    /// <summary>
    /// Converts the sprite's pixel pivot to a normalized pivot, the same way
    /// CoinStoreButtonBundleItem does. The call does nothing when the transform is not a
    /// RectTransform.
    /// </summary>
    private void FixDecorPivot(Transform tf, Sprite sprite)
    {
        var rectTransform = tf as RectTransform;
        if(rectTransform != null)
            rectTransform.pivot = new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);
    }
}
