/*
 * One bundle slot made of an image and a quantity label. Each setter does nothing if its
 * serialized reference is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinStoreButtonBundleItem : MonoBehaviour
{
    [SerializeField]
    private Image m_itemImage;

    [SerializeField]
    private Text m_textQuantity;

    public void SetSprite(Sprite sprite, bool fixPivot = false)
    {
        if (this.m_itemImage)
        {
            this.m_itemImage.sprite = sprite;
            if(fixPivot)
            {
                var rectTransform = this.m_itemImage.transform as RectTransform;
                // The sprite pivot in pixels is divided by the sprite rect size to get a
                // normalized pivot. A pivot of (50, 10) in a 100x40 rect gives (0.5, 0.25). The
                // sprite must be non-null when fixPivot is set.
                rectTransform.pivot = new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);
            }
        }
    }

    public void SetQuantity(string qty)
    {
        if (this.m_textQuantity)
        {
            this.m_textQuantity.text = qty;
        }
    }
}
