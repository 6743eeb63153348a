using System.Collections;
using DG.Tweening;
using UnityEngine;

public class CutsceneFloatTween : MonoBehaviour
{
	/// <summary>
	/// Offsets are measured from the local y position read in OnEnable, so moving the object
	/// between enables shifts the range.
	/// </summary>
	[SerializeField] private float m_floatMaxOffset;
	[SerializeField] private float m_floatMinOffset;

	[SerializeField] private float m_floatDuration = 0.2f;
	[SerializeField] private bool m_floatUpDown;

	private float m_floatDurationHalf;

	private float m_floatMin;
	private float m_floatMax;

	private RectTransform m_rectTransform;

	private void Awake()
	{
		// Each leg of a swing takes half of m_floatDuration; with the default 0.2 seconds a leg is
		// 0.1 seconds.
		m_floatDurationHalf = m_floatDuration / 2;
		m_rectTransform = transform as RectTransform; 
	}

	void OnEnable()
	{
		// The tweens move local y, so these bounds are worked out from local y as well.
		m_floatMin = m_rectTransform.localPosition.y - m_floatMinOffset;
		m_floatMax = m_rectTransform.localPosition.y + m_floatMaxOffset;

		if (m_floatUpDown)
		{
			StartCoroutine(FloatDownUp());
		}
		else
		{
			StartCoroutine(FloatUpDown());
		}
	}

	private IEnumerator FloatDownUp()
	{
		m_rectTransform.DOLocalMoveY(m_floatMin, m_floatDurationHalf).SetEase(Ease.InOutQuad);
		yield return new WaitForSeconds(m_floatDurationHalf);
		m_rectTransform.DOLocalMoveY(m_floatMax, m_floatDurationHalf).SetEase(Ease.InOutQuad);
		yield return new WaitForSeconds(m_floatDurationHalf);

		// Starts a fresh coroutine each cycle, so it loops until the behaviour is disabled or
		// destroyed.
		StartCoroutine(FloatDownUp());
	}

	private IEnumerator FloatUpDown()
	{
		m_rectTransform.DOLocalMoveY(m_floatMax, m_floatDurationHalf).SetEase(Ease.InOutQuad);
		yield return new WaitForSeconds(m_floatDurationHalf);
		m_rectTransform.DOLocalMoveY(m_floatMin, m_floatDurationHalf).SetEase(Ease.InOutQuad);
		yield return new WaitForSeconds(m_floatDurationHalf);

		StartCoroutine(FloatUpDown());
	}
}
