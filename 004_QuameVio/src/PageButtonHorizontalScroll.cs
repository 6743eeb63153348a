/*
 * Pages a horizontal ScrollRect with left and right buttons instead of dragging. Start disables
 * the ScrollRect and reads the viewport width and page count, OnEnable and OnDisable attach and
 * detach the button listeners, and SetPage clamps the page, updates the buttons, scrolls and
 * raises OnPageScrollChanged. Pages are numbered from 1 internally, but the event reports a
 * zero-based index.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PageButtonHorizontalScroll : MonoBehaviour
{
	[SerializeField]
	protected CanvasGroup m_canvasGroup;

	[SerializeField]
	protected ScrollRect m_scrollRect;
	[SerializeField]
	protected Button m_leftButton;
	[SerializeField]
	protected Button m_rightButton;

	protected float m_viewportWidth;
	protected int m_pageCount;
	protected int m_currentPage;

	public event System.Action<int> OnPageScrollChanged;

	public virtual void Start()
	{
		m_canvasGroup.interactable = false;
		m_currentPage = 1;
		
		if(m_scrollRect != null)
		{
			m_scrollRect.enabled = false;
			m_viewportWidth = m_scrollRect.viewport.sizeDelta.x;
			m_pageCount = m_scrollRect.content.childCount;
		}
	}

	public virtual void OnEnable()
	{
		m_leftButton.onClick.AddListener(OnLeftButtonPressed);
		m_rightButton.onClick.AddListener(OnRightButtonPressed);

		if(m_scrollRect != null)
		{
			// Recounted on every enable, so pages added or removed while disabled are counted
			// before the button states below are set.
			m_pageCount = m_scrollRect.content.childCount;
		}
		
		m_leftButton.interactable = m_currentPage > 1;
		m_rightButton.interactable = m_currentPage < m_pageCount;
	}

	public void OnDisable()
	{
		m_leftButton.onClick.RemoveListener(OnLeftButtonPressed);
		m_rightButton.onClick.RemoveListener(OnRightButtonPressed);

		m_leftButton.interactable = false;
		m_rightButton.interactable = false;
	}

	protected virtual void OnLeftButtonPressed()
	{
		if(enabled && m_currentPage > 1)
		{
			SetPage(m_currentPage-1);
		}
	}

	protected virtual void OnRightButtonPressed()
	{
		if(enabled && m_currentPage < m_pageCount)
		{
			SetPage(m_currentPage+1);
		}
	}

	public virtual void SetPage(int pageNumber, bool fastScroll = false)
	{
		m_currentPage = Mathf.Clamp(pageNumber, 1, m_pageCount);
		
		m_leftButton.interactable = (m_currentPage > 1);
		m_rightButton.interactable = (m_currentPage < m_pageCount);
		
		// Worked example: a viewport of 400 and content 1200 wide give maxScrollLength 800, so
		// page 2 maps to 400*1/800 = 0.5 and page 3 to 1.0.
		float maxScrollLength = m_scrollRect.content.sizeDelta.x - m_viewportWidth;
		float normalizedScrollValue = m_viewportWidth * (m_currentPage - 1) / maxScrollLength;

		if(fastScroll)
		{
			m_scrollRect.horizontalNormalizedPosition = normalizedScrollValue;
		}
		else
		{
			m_scrollRect.DOHorizontalNormalizedPos(normalizedScrollValue, 0.25f);
		}

		BroadcastScrollChanged();
	}

	protected void BroadcastScrollChanged()
	{
		if (OnPageScrollChanged != null)
		{
			OnPageScrollChanged(m_currentPage - 1);
		}
	}
}
