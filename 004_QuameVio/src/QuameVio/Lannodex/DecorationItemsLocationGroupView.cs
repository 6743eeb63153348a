using System.Collections.Generic;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The decorations of one theme page: one slot per decoration of the theme's locations, in
	/// sorting order. A slot holds an item view, taken from the pane's pool, only while it is inside
	/// the scroll view. The focus item is the decoration to buy, or else the theme's most recently
	/// unlocked one.
	/// </summary>
	public class DecorationItemsLocationGroupView : MonoBehaviour
	{
		[SerializeField]
		private RectTransform m_slotPrefab;

		[SerializeField]
		private RectTransform m_slotParent;

		private readonly List<DecorationsPaneView.DecorationItemData> m_items = new List<DecorationsPaneView.DecorationItemData>();
		private readonly List<RectTransform> m_slots = new List<RectTransform>();
		private readonly Dictionary<int, NpcItemView> m_itemViews = new Dictionary<int, NpcItemView>();

		private DecorationsPaneView m_pane;
		private PlayMakerFSM m_collectionFsm;
		private ScrollRect m_scrollRect;
		private int m_focusIndex = -1;
		private bool m_focusIsRecentlyUnlocked;

		public void SetData(DecorationsPaneView pane, PlayMakerFSM collectionFsm, ScrollRect scrollRect, string themeId, string focusDecorationId, bool isFtue)
		{
			m_pane = pane;
			m_collectionFsm = collectionFsm;
			m_scrollRect = scrollRect;
			foreach (string locationId in CollectionLocationDatabase.Instance.GetLocationInTheme(themeId))
			{
				List<DecorationsPaneView.DecorationItemData> decorations = pane.GetDecorationsForLocation(locationId);
				if (decorations != null)
				{
					m_items.AddRange(decorations);
				}
			}

			m_items.Sort((left, right) => left.sortingIndex.CompareTo(right.sortingIndex));
			for (int i = 0; i < m_items.Count; i++)
			{
				m_slots.Add(Instantiate(m_slotPrefab, m_slotParent, false));
			}

			m_focusIsRecentlyUnlocked = string.IsNullOrEmpty(focusDecorationId);
			string focusId = m_focusIsRecentlyUnlocked ? pane.GetRecentlyUnlockedId(themeId) : focusDecorationId;
			m_focusIndex = m_items.FindIndex(item => item.decorationId == focusId);
			m_scrollRect.onValueChanged.AddListener(UpdateItems);
		}

		/// <summary>
		/// Gives the slots inside the viewport an item view and returns the others' to the pool.
		/// </summary>
		public void UpdateItems(Vector2 normalizedPosition)
		{
			RectTransform viewport = m_scrollRect.viewport;
			Rect viewportRect = viewport.rect;
			for (int i = 0; i < m_slots.Count; i++)
			{
				float slotY = viewport.InverseTransformPoint(m_slots[i].position).y;
				float margin = m_slots[i].rect.height;
				bool isVisible = slotY + margin >= viewportRect.yMin && slotY - margin <= viewportRect.yMax;
				NpcItemView itemView;
				bool hasView = m_itemViews.TryGetValue(i, out itemView);
				if (isVisible && !hasView)
				{
					ShowItem(i);
				}
				else if (!isVisible && hasView)
				{
					PoolItem(i);
				}
			}
		}

		public bool HasFocusItem()
		{
			return m_focusIndex >= 0;
		}

		public DecorationsPaneView.DecorationItemData GetFocusItemData()
		{
			return m_items[m_focusIndex];
		}

		/// <summary>
		/// The focus slot's rectangle in the scroll content, y measured down from the content's top.
		/// </summary>
		public Rect GetFocusItemRect()
		{
			RectTransform slot = m_slots[m_focusIndex];
			RectTransform content = m_scrollRect.content;
			Vector3 position = content.InverseTransformPoint(slot.position);
			return new Rect(position.x - content.rect.xMin, position.y - content.rect.yMax, slot.rect.width, slot.rect.height);
		}

		/// <summary>
		/// Null until the focus slot has scrolled into view.
		/// </summary>
		public NpcItemView GetFocusItemView()
		{
			NpcItemView itemView;
			m_itemViews.TryGetValue(m_focusIndex, out itemView);
			return itemView;
		}

		public void RemoveRecentlyUnlockedFlag()
		{
			m_focusIsRecentlyUnlocked = false;
			if (m_itemViews.ContainsKey(m_focusIndex))
			{
				PoolItem(m_focusIndex);
				ShowItem(m_focusIndex);
			}
		}

		public void RemoveAllDecorations()
		{
			foreach (int index in new List<int>(m_itemViews.Keys))
			{
				PoolItem(index);
			}

			m_scrollRect.onValueChanged.RemoveListener(UpdateItems);
		}

		private void ShowItem(int index)
		{
			DecorationsPaneView.DecorationItemData item = m_items[index];
			NpcItemView itemView = m_pane.GetOrInstantiateItemView(m_slots[index]);
			itemView.transform.localPosition = Vector3.zero;
			((RectTransform)itemView.transform).sizeDelta = m_slots[index].rect.size;
			itemView.SetData(item, NpcType.DECORATION, m_collectionFsm, index == m_focusIndex && m_focusIsRecentlyUnlocked, SmurfsRequestService.Instance.IsDecorRequestNotFulfilled(item.decorationId));
			itemView.BuyButtonClickedEvent += m_pane.BuyButton;
			itemView.PlaceClickedEvent += m_pane.PlaceDecoration;
			m_itemViews[index] = itemView;
		}

		private void PoolItem(int index)
		{
			NpcItemView itemView = m_itemViews[index];
			itemView.BuyButtonClickedEvent -= m_pane.BuyButton;
			itemView.PlaceClickedEvent -= m_pane.PlaceDecoration;
			m_pane.PoolItemView(itemView);
			m_itemViews.Remove(index);
		}
	}
}
