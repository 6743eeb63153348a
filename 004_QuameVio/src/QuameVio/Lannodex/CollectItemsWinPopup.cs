/*
 * Win popup that flies each collected goal item from the gameplay HUD into per-item bars and fills
 * their meters. PopuplateData supplies the goals and the HUD, and the intro start hides and clears
 * every bar. The intro end starts a coroutine that shows one bar per goal, waits a frame, then
 * launches one flying icon per item with a staggered delay. Each icon moves, pulses, updates its
 * bar and is destroyed; once all items have landed, the popup closes after two seconds.
 */
using DG.Tweening;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class CollectItemsWinPopup : ClosePopup
	{
		[System.Serializable]
		public class ItemBar
		{
			public GameObject itemObject;
			public ImageFillMeter itemMeter;
			public Image itemIcon;
			public Text itemCount;
		}

		[SerializeField]
		private ItemBar[] m_itemBars = null;

		[SerializeField]
		private IconDatabase m_iconDatabase;
		
		[SerializeField]
		private AudioClip m_itemCollectedSFX;
		
		private ItemGoal[] m_itemGoals;
		private int m_totalItems = 0;
		private int m_itemsFlown = 0;

		private LannodexGameplayHud m_smurfsGameplayHUD;
		
		public void PopuplateData(ItemGoal[] itemGoals, LannodexGameplayHud hud)
		{
			m_itemGoals = itemGoals;
			m_smurfsGameplayHUD = hud;
		}

		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			ResetMeters();

			m_itemsFlown = 0;
			m_totalItems = 0;
		}

		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();

			StartCoroutine(FillItemMeters());
		}

		private void ResetMeters()
		{
			foreach (var itemBar in m_itemBars)
			{
				itemBar.itemCount.text = string.Empty;
				itemBar.itemObject.SetActive(false);

				if (itemBar.itemMeter != null)
					itemBar.itemMeter.SetInitialValue(0f);
			}
		}

		private System.Collections.IEnumerator FillItemMeters()
		{
			m_itemBars[0].itemObject.SetActive(m_itemGoals.Length > 0);
			m_itemBars[1].itemObject.SetActive(m_itemGoals.Length > 1);

			// Need to wait at least one frame for layout groups to set the correct size and position or else FlyingIcons won't fly correctly... :(
			yield return new WaitForEndOfFrame();

			// Each icon starts 0.2 seconds after the previous one, counted across all goals. With
			// goals of 2 and 3 items, the five icons start at 0.2, 0.4, 0.6, 0.8 and 1.0 seconds.
			float delay = 0.2f;
			for (int i = 0; i < m_itemGoals.Length; i++)
			{
				var startQty = m_itemGoals[i].totalQuantity;
				// The end quantity is 0, so the whole totalQuantity of each goal is counted as
				// collected and flown.
				var endQty = 0;
				var numberOfItemsCollectedThisLevel = startQty - endQty;
				// OnIconScaleComplete compares the number of landed icons against this sum to know
				// when to close.
				m_totalItems += numberOfItemsCollectedThisLevel;

				var itemMeter = m_itemBars[i].itemMeter;
				itemMeter.SetInitialValue(0f);

				var itemIcon = m_itemBars[i].itemIcon;
				itemIcon.sprite = m_iconDatabase.GetIcon(m_itemGoals[i].itemName);
				var hudItemIcon = m_smurfsGameplayHUD.itemObjectiveHud.GetItemTransform(m_itemGoals[i].itemName);

				for (int j = 0; j < numberOfItemsCollectedThisLevel; j++)
				{
					var flyingItem = CreateIconAtHud(m_itemGoals[i].itemName, hudItemIcon);

					// NOTE: Copying the value here since it's going to be changed during tween...
					var copiedIndexI = i;
					var copiedIndexJ = j;

					flyingItem.DOMove(itemIcon.rectTransform.position, 1f).SetDelay(delay).OnComplete(() =>
					{
						// currentQty is j + 1, so the third icon of a five-item goal fills the
						// meter to 3/5.
						OnIconFlyComplete(copiedIndexI, copiedIndexJ + 1, numberOfItemsCollectedThisLevel, flyingItem);
					});

					delay += 0.2f;
				}
			}
		}
		
		/// <summary>
		/// Builds a bare UI image parented to this popup, sized and placed over the HUD item icon
		/// so it appears to leave from there.
		/// </summary>
		private RectTransform CreateIconAtHud(string stringId, RectTransform startTransform)
		{
			var obj = new GameObject("Flying-" + stringId);

			var objRect = obj.AddComponent<RectTransform>();
			objRect.SetParent(GetComponent<RectTransform>());
			objRect.localScale = Vector3.one;

			var icon = obj.AddComponent<Image>();
			icon.sprite = m_iconDatabase.GetIcon(stringId);
			
			objRect.sizeDelta = startTransform.sizeDelta;
			objRect.position = startTransform.position;

			return objRect;
		}
		
		private void OnIconFlyComplete(int itemBarIndex, int currentQty, int totalQty, RectTransform flyingItem)
		{
			// The meter and count update only after this pulse completes.
			flyingItem.DOScale(2.5f, 0.3f).SetLoops(1, LoopType.Yoyo).OnComplete(() =>
			{
				OnIconScaleComplete(itemBarIndex, currentQty, totalQty, flyingItem);
			});
		}

		private void OnIconScaleComplete(int itemBarIndex, int currentQty, int totalQty, RectTransform flyingItem)
		{
			if (m_itemCollectedSFX)
			{
				AudioManager.instance.PlaySoundEffect(m_itemCollectedSFX);
			}
			
			m_itemBars[itemBarIndex].itemMeter.fillAmount = (float)currentQty / totalQty;
			m_itemBars[itemBarIndex].itemCount.text = string.Empty + currentQty + "/" + totalQty;

			// The icon is destroyed 0.3 seconds later rather than at once.
			Destroy(flyingItem.gameObject, 0.3f);

			m_itemsFlown++;

			if (m_itemsFlown >= m_totalItems)
			{
				StartCoroutine(InitiateCloseSequence());
			}
		}

		private System.Collections.IEnumerator InitiateCloseSequence()
		{
			yield return new WaitForSeconds(2.0f);
			OnCloseClicked();
		}
	}
}
