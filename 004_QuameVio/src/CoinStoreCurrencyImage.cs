/*
 * Picks and places the picture for a single coin or berry pack. Each SetData resets the image to
 * the default sprite, scale and position. For coin packs it then draws coins, and for coin
 * conversions it draws berries: it finds the first thumbnail whose range holds the amount and
 * applies that entry's sprite, scale and offset. Other data types, and amounts outside every
 * range, keep the default picture.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using QuameVio.Lannodex;
using QuameVio.Frameworks.Localization;

public class CoinStoreCurrencyImage : MonoBehaviour
{
    /// <summary>
    /// minValue and maxValue are both inclusive, and the first matching entry in array order wins.
    /// With ranges 0–999 and 1000–4999, an amount of 2500 uses the second entry.
    /// </summary>
    [Serializable]
    struct StoreItemThumb
    {
        public int minValue;
        public int maxValue;
        public string spriteName;
        public float spriteScale;
        public Vector2 spritePosition;
    }

    [SerializeField]
    IconDatabase m_iconDatabase;

    [SerializeField, Header("Single Item")]
    Image m_itemImage;
    [SerializeField]
    Text m_quantityText;
    [SerializeField]
    StoreItemThumb[] m_spritesCoins;
    [SerializeField]
    StoreItemThumb[] m_spritesBerries;
    [SerializeField, Header("Default Item")]
    Sprite m_defaultSprite;
    [SerializeField]
    Vector2 m_defaultPosition = Vector2.zero;
    [SerializeField]
    float m_defaultScale = 1;

    public void SetData(StoreItemData storeItemData)
    {
        // Resetting first stops a reused image from keeping the previous item's sprite when no
        // range matches.
        Reset();

        if (storeItemData.dataType == StoreItemData.DataType.COIN_PACK)
        {
            DrawCoins(storeItemData.coinValue);
        }
        else if (storeItemData.dataType == StoreItemData.DataType.COIN_CONVERSION)
        {
            // A coin conversion shows the berry amount, not the coins it converts to.
            DrawBerries(storeItemData.smurfberryValue);
        }
    }

    public void DrawCoins(int quantity)
    {
        // The quantity text is set even when no range matches the amount.
        m_quantityText.text = Localization.ConvertInt(quantity);
        for (int i = 0; i < m_spritesCoins.Length; ++i)
        {
            if (quantity >= m_spritesCoins[i].minValue && quantity <= m_spritesCoins[i].maxValue)
            {
                m_itemImage.sprite = m_iconDatabase.GetIcon(m_spritesCoins[i].spriteName);

                // The image is assumed to sit on a RectTransform, as UI images do.
                RectTransform rt = m_itemImage.transform as RectTransform;
                rt.localScale = Vector3.one * m_spritesCoins[i].spriteScale;
                rt.anchoredPosition = m_spritesCoins[i].spritePosition;
                break;
            }
        }
    }

    public void DrawBerries(int quantity)
    {
        m_quantityText.text = Localization.ConvertInt(quantity);
        for (int i = 0; i < m_spritesBerries.Length; ++i)
        {
            if (quantity >= m_spritesBerries[i].minValue && quantity <= m_spritesBerries[i].maxValue)
            {
                m_itemImage.sprite = m_iconDatabase.GetIcon(m_spritesBerries[i].spriteName);

                RectTransform rt = m_itemImage.transform as RectTransform;
                rt.localScale = Vector3.one * m_spritesBerries[i].spriteScale;
                rt.anchoredPosition = m_spritesBerries[i].spritePosition;
                break;
            }
        }
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour method named Reset in the editor when the component is
    /// added or reset.
    /// </summary>
    public void Reset()
    {
        m_itemImage.sprite = m_defaultSprite;

        RectTransform rt = m_itemImage.transform as RectTransform;
        rt.localScale = Vector3.one * m_defaultScale;
        rt.anchoredPosition = m_defaultPosition;
    }
}
