/*
 * Each frame, in edit mode too, scales this RectTransform uniformly by preferred width over
 * current width, clamped between min and max. Example: preferred 120 and width 100 give 1.2.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ScaleToPreferredWidth : MonoBehaviour {

	[SerializeField]
	float m_preferredWidth;
	[SerializeField]
	float m_minScale = 0.8f;
	[SerializeField]
	float m_maxScale = 1.2f;

	public void Apply()
	{
		if (m_preferredWidth == 0)
		{
			// A zero preferred width is replaced by 1 and stored in the serialized field.
			m_preferredWidth = 1;
		}

		RectTransform rt = transform as RectTransform;
		Vector2 scale = Vector2.one;
		scale.x = scale.y = Mathf.Clamp(m_preferredWidth / rt.rect.width, m_minScale, m_maxScale);
		rt.localScale = scale;
	}

	void Update()
	{
		Apply();
	}
}
