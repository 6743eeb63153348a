/*
 * Turns the paged scroller into a wrap-around carousel. The pages are the m_Items array and
 * m_Containers are the on-screen slots. Each page change moves the items nearest the current one
 * into those slots, scales the centre slot up, and deactivates every other item and parks it at
 * m_HiddenContainer. Awake must size m_VisibleItems to the slot count before AlignVisibleItems
 * writes into it.
 */
using QuameVio.Lannodex;
using UnityEngine;
using DG.Tweening;

public class PageButtonHorizontalScrollCarousel : PageButtonHorizontalScroll
{
	[SerializeField, Header("Carousel")] private RectTransform m_HiddenContainer;
	[SerializeField] private RectTransform[] m_Containers;
	[SerializeField] private RectTransform[] m_Items;

	private System.Collections.Generic.List<int> m_VisibleItems;

	[SerializeField] private float m_DefaultScale = .6f;
	[SerializeField] private float m_FocusScale = 1f;

	void Awake()
	{
		m_currentPage = 1;
		m_VisibleItems = new System.Collections.Generic.List<int>();

		for (var i = 0; i < m_Containers.Length; i++)
			m_VisibleItems.Add(0);
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Replaces the child count the base read, because the pages here are the items array
		// rather than the ScrollRect content's children.
		m_pageCount = m_Items.Length;

		// This is the reason we re-implement the entire thing. All pages are accessible.
		m_leftButton.interactable = true;
		m_rightButton.interactable = true;
	}

	public void FTUE_ForceNextPage()
	{
		OnRightButtonPressed();
		CollectionPanesController.Instance.locationsPaneView.EndCarouselFTUE();
	}
	
	public void FTUE_ForcePrevPage()
	{
		OnLeftButtonPressed();
		CollectionPanesController.Instance.locationsPaneView.EndCarouselFTUE();
	}

	protected override void OnLeftButtonPressed()
	{
		if (enabled)
		{
			SetPage(m_currentPage - 1);
		}
	}

	protected override void OnRightButtonPressed()
	{
		if (enabled)
		{
			SetPage(m_currentPage + 1);
		}
	}

	public override void SetPage(int pageNumber, bool fastScroll = false)
	{
		var direction = m_currentPage - pageNumber;
		m_currentPage = pageNumber;

		// Wraps past either end: page 0 becomes the last item and one past the last becomes 1, so
		// with 7 items pressing left on page 1 lands on page 7.
		if (m_currentPage < 1)
			m_currentPage = m_Items.Length;
		if (m_currentPage > m_Items.Length)
			m_currentPage = 1;

		AlignVisibleItems(direction, fastScroll);

		BroadcastScrollChanged();
	}

	private void AlignVisibleItems(int direction, bool fastScroll = false)
	{
		var idx = 0;

		var currentPageIdx = m_currentPage - 1;

		var boundary = m_Containers.Length / 2;

		// Fills one entry per offset around the current index; with 5 slots and 7 items on page 1,
		// offsets -2 to 2 map to indices 5, 6, 0, 1, 2, and slot 2 gets the focus scale.
		for (var i = -boundary; i <= boundary; i++)
		{
			var cursor = currentPageIdx + i;

			if (cursor < 0)
				cursor = m_Items.Length - Mathf.Abs(cursor);

			if (cursor >= m_Items.Length)
				cursor -= m_Items.Length;

			m_VisibleItems[idx] = cursor;

			idx++;
		}

		for (var i = 0; i < m_VisibleItems.Count; i++)
		{
			var container = m_Containers[i];
			var item = m_Items[m_VisibleItems[i]];

			var isMidItem = i == m_Containers.Length / 2;

			if (fastScroll)
			{
				item.anchoredPosition = container.anchoredPosition;
				item.localScale = Vector3.one * (isMidItem ? m_FocusScale : m_DefaultScale);
			}else{
				item.DOLocalMove(container.anchoredPosition, 0.1f);
				item.DOScale((isMidItem ? m_FocusScale : m_DefaultScale), 0.1f);
			}
		}

		for (var i = 0; i < m_Items.Length; i++)
		{
			var isItemVisible = m_VisibleItems.Contains(i);
			m_Items[i].gameObject.SetActive(isItemVisible);

			if (!isItemVisible)
			{
				var item = m_Items[i].GetComponent<RectTransform>();
				item.anchoredPosition = m_HiddenContainer.anchoredPosition;
			}
		}
	}
}
