using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The store's first page: one button per valid store item of the short layout, built from the
	/// prefab for the item's kind, wired to the popup, and brought in and out with the buttons'
	/// own tweens.
	/// </summary>
	public class CoinStorePopupShortView : MonoBehaviour
	{
		[SerializeField]
		protected CoinStorePopupV2 m_owner;

		[SerializeField]
		private RectTransform m_contentPanel;

		[SerializeField]
		private CoinStoreButton m_ltoBundleButtonPrefab;

		[SerializeField]
		private CoinStoreButton m_bundleButtonPrefab;

		[SerializeField]
		private CoinStoreButton m_coinPackButtonPrefab;

		[SerializeField]
		private CoinStoreButton m_coinConversionButtonPrefab;

		[SerializeField]
		private float m_spacing = 10f;

		[SerializeField]
		private float m_buttonDelay = 0.05f;

		[SerializeField]
		private float m_animationDuration = 0.25f;

		[SerializeField]
		private AnimationCurve m_ease = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		private readonly List<CoinStoreButton> m_buttons = new List<CoinStoreButton>();

		protected virtual List<StoreItemData> GetValidItems()
		{
			return m_owner.GetValidItemsShortView();
		}

		public void Populate()
		{
			// Old buttons are unhooked from the popup before they go, so no old handler stays
			// registered.
			foreach (CoinStoreButton oldButton in m_buttons)
			{
				oldButton.OnClicked -= m_owner.HandleCoinStoreButtonClick;
				Destroy(oldButton.gameObject);
			}

			m_buttons.Clear();
			foreach (StoreItemData item in GetValidItems())
			{
				CoinStoreButton prefab = GetButtonPrefab(item.dataType);
				// Items of a kind with no prefab get no button.
				if (prefab == null)
				{
					continue;
				}

				CoinStoreButton button = Instantiate(prefab, m_contentPanel, false);
				button.owner = m_owner;
				// Without skuSuffix the button keeps whatever SKU its prefab holds. With a sale
				// suffix, the sale SKU is the one sold and the regular SKU becomes the slashed
				// one.
				if (!string.IsNullOrEmpty(item.skuSuffix))
				{
					bool onSale = !string.IsNullOrEmpty(item.saleSkuSuffix);
					button.SKU = string.Format(CoinStorePopupV2.SKU_FORMAT, onSale ? item.saleSkuSuffix : item.skuSuffix);
					if (onSale)
					{
						button.SlashedSKU = string.Format(CoinStorePopupV2.SKU_FORMAT, item.skuSuffix);
					}
				}

				button.SetData(item);
				button.ValidateData();
				button.OnClicked += m_owner.HandleCoinStoreButtonClick;
				m_buttons.Add(button);
			}

			ExpandContentPanel();
		}

		/// <summary>
		/// Makes the content panel as tall as its visible buttons and the spacing between them.
		/// </summary>
		public void ExpandContentPanel()
		{
			float height = 0f;
			foreach (RectTransform child in m_contentPanel)
			{
				if (child.gameObject.activeSelf)
				{
					// Spacing goes only between visible children. Example: three active buttons
					// 100 high with spacing 10 give 100 + 110 + 110 = 320.
					height += (height > 0f ? m_spacing : 0f) + child.rect.height;
				}
			}

			m_contentPanel.sizeDelta = new Vector2(m_contentPanel.sizeDelta.x, height);
		}

		public void StartIntroAnimation()
		{
			gameObject.SetActive(true);
			for (int i = 0; i < m_buttons.Count; i++)
			{
				m_buttons[i].ResetAnimationProperties();
				// Each button starts i * m_buttonDelay later. With 0.05, the fourth button (i = 3)
				// starts after 0.15 s.
				m_buttons[i].StartIntroMoveAnimation(i * m_buttonDelay, m_animationDuration, m_ease);
				m_buttons[i].StartIntroFadeAnimation(i * m_buttonDelay, m_animationDuration, m_ease);
			}
		}

		public void StartOutroAnimation()
		{
			foreach (CoinStoreButton button in m_buttons)
			{
				// All buttons fade together with no stagger, and the view is not hidden here.
				button.StartOutroFadeAnimation(0f, m_animationDuration, m_ease);
			}
		}

		/// <summary>
		/// Moves the buttons out as the other view comes in, then hides this view.
		/// </summary>
		public void StartSwitchAnimation()
		{
			for (int i = 0; i < m_buttons.Count; i++)
			{
				m_buttons[i].StartOutroMoveAnimation(i * m_buttonDelay, m_animationDuration, m_ease);
				m_buttons[i].StartOutroFadeAnimation(i * m_buttonDelay, m_animationDuration, m_ease);
			}

			// The wait covers the last button's delay plus the duration, with one delay to spare.
			// Example: 4 buttons wait 4 * 0.05 + 0.25 = 0.45 s, while the last ends at 0.40 s.
			StartCoroutine(HideAfterSwitch(m_buttons.Count * m_buttonDelay + m_animationDuration));
		}

		private IEnumerator HideAfterSwitch(float delay)
		{
			yield return new WaitForSeconds(delay);
			gameObject.SetActive(false);
		}

		private CoinStoreButton GetButtonPrefab(StoreItemData.DataType dataType)
		{
			switch (dataType)
			{
				case StoreItemData.DataType.LTO_BUNDLE:
					return m_ltoBundleButtonPrefab;
				case StoreItemData.DataType.BUNDLE:
					return m_bundleButtonPrefab;
				case StoreItemData.DataType.COIN_PACK:
					return m_coinPackButtonPrefab;
				case StoreItemData.DataType.COIN_CONVERSION:
					return m_coinConversionButtonPrefab;
				default:
					return null;
			}
		}
	}
}
