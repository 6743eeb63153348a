/*
 * After the base button setup, passes the item data to the currency image so the picture matches
 * the amount.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using QuameVio.Frameworks.Localization;

public class CoinStoreButtonSingleItem : CoinStoreButton
{
    [SerializeField, Header("Coin Store Button Single Item")]
    private CoinStoreCurrencyImage m_imageController;

    public override void SetData(StoreItemData storeItemData)
    {
        base.SetData(storeItemData);
        m_imageController.SetData(storeItemData);
    }
}
