/*
 * Fills a fixed row of currency slots for a store item in priority order: coins first, then
 * berries, then one hearts booster if hearts are allowed and the root button reports hearts
 * content. All slots are hidden first and then filled from index 0, so unused trailing slots stay
 * hidden. The root, icon and text arrays are parallel and share one slot index.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using QuameVio.Frameworks.Localization;

public class CoinStoreButtonCurrencyBox : MonoBehaviour
{
	[SerializeField]
	protected CoinStoreButton m_rootButton;

	[SerializeField, Header("Currency Box")]
	protected bool m_allowHearts;

	[SerializeField]
	protected GameObject[] m_currencyRoot;
	[SerializeField]
	protected Image[] m_currencyIcons;
	[SerializeField]
	protected Text[] m_currencyQuantityText;

	[SerializeField, Header("Icons")]
	protected Sprite m_coinIcon;
	[SerializeField]
	protected Sprite m_berryIcon;

	public void SetData (StoreItemData storeItemData)
	{
		for (int i = 0; i < m_currencyRoot.Length; ++i)
		{
			m_currencyRoot[i].SetActive(false);
		}

		// Each flag lets its currency take at most one slot. Example: 100 coins, no berries and
		// ExtraHearts 3 with hearts allowed give slot 0 "100" and slot 1 "x3"; the other slots
		// stay hidden.
		bool setCoins = false, setBerries = false, setHearts = false;
		for (int i = 0; i < m_currencyRoot.Length; ++i)
		{
			if (storeItemData.coinValue > 0 && !setCoins)
			{
				setCoins = true;
				SetCurrency(i, storeItemData.coinValue, m_coinIcon);
			}
			else if (storeItemData.smurfberryValue > 0 && !setBerries)
			{
				setBerries = true;
				SetCurrency(i, storeItemData.smurfberryValue, m_berryIcon);
			}
			else if (m_allowHearts && m_rootButton.HasContentOfType(CoinStoreButton.BundleContentType.Hearts) && !setHearts)
			{
				if (storeItemData.boosterQuantityData.ContainsKey(BoosterType.ExtraHearts))
				{
					SetCurrency(i, storeItemData.boosterQuantityData[BoosterType.ExtraHearts], m_rootButton.iconDatabase.GetIcon(BoosterType.ExtraHearts), BoosterType.ExtraHearts);
				}
				else if (storeItemData.boosterQuantityData.ContainsKey(BoosterType.UnlimitedHearts))
				{
					SetCurrency(i, storeItemData.boosterQuantityData[BoosterType.UnlimitedHearts], m_rootButton.iconDatabase.GetIcon(BoosterType.UnlimitedHearts), BoosterType.UnlimitedHearts);
				}
				setHearts = true;
			}
		}
	}

	/// <summary>
	/// A plain booster value of None formats a currency amount. ExtraHearts gets an "x" prefix and
	/// UnlimitedHearts gets the localized hours abbreviation as a suffix. Any other booster type
	/// leaves the old text in place.
	/// </summary>
	void SetCurrency(int index, int value, Sprite sprite, BoosterType boosterType = BoosterType.None)
	{
		m_currencyRoot[index].SetActive(true);
		m_currencyIcons[index].sprite = sprite;
		if (boosterType == BoosterType.None)
		{
			m_currencyQuantityText[index].text = String.Format("{0}", Localization.ConvertInt(value));
		}
		else if (boosterType == BoosterType.ExtraHearts)
		{
            m_currencyQuantityText[index].text = String.Format("x{0}", Localization.ConvertInt(value));
        }
		else if (boosterType == BoosterType.UnlimitedHearts)
		{
            m_currencyQuantityText[index].text = String.Format("{0}{1}", Localization.ConvertInt(value), Localization.GetText("HoursAbbreviation"));
        }

	}
}
