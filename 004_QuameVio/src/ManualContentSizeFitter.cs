/*
 * Each frame, in edit mode too, sets this RectTransform's width to fit its active children. The
 * width is their summed widths times their x scale, plus the layout group's left and right
 * padding, plus the spacing between active children for a horizontal group. Example: three active
 * 100-wide children at scale 1, padding 10 and 10, and spacing 5 give 330. Height is unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ManualContentSizeFitter : MonoBehaviour {

	[SerializeField]
	private LayoutGroup m_layoutGroup;

	int GetActiveChildrenCount()
	{
		int count = 0;
		for (int i = 0; i < transform.childCount; ++i)
        {
			if (transform.GetChild (i).gameObject.activeSelf)
            {
				++count;
            }
        }
		return count;
    }

	public void FitToContentWidth ()
	{
		if (m_layoutGroup == null)
		{
			// While no LayoutGroup is found, the lookup is retried every frame and the width is
			// left alone.
			m_layoutGroup = GetComponent<LayoutGroup>();
		}

		if (m_layoutGroup)
		{
			float contentWidth = 0;
			// Include left & right paddings from the layout group
			contentWidth += m_layoutGroup.padding.left;
			contentWidth += m_layoutGroup.padding.right;
			int activeChildCount = 0;
			// Calculate the total width of all the children
			for (int i = 0, count = transform.childCount; i < count; ++i)
			{
				// Every child is assumed to be a RectTransform.
				RectTransform rt = transform.GetChild(i) as RectTransform;
				if (rt.gameObject.activeSelf)
				{
					contentWidth += rt.rect.width * rt.localScale.x;
					activeChildCount++;
				}
			}

			// Include the spacing between the children
			HorizontalLayoutGroup horiGroup = m_layoutGroup as HorizontalLayoutGroup;
			if (horiGroup)
			{
				contentWidth += (activeChildCount - 1) * horiGroup.spacing;
			}

			// Assign the value to transform
			RectTransform parentRT = transform as RectTransform;
			Vector2 parentRT_Size = parentRT.sizeDelta;
			parentRT_Size.x = contentWidth;
			parentRT.sizeDelta = parentRT_Size;
		}
	}

	void Update()
	{
		FitToContentWidth();
	}
}
