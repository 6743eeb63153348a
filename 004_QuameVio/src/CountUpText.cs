using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label that counts from zero up to its target value over countDuration while Counting;
/// setting Counting to false shows the target at once.
/// </summary>
[RequireComponent(typeof(Text))]
public class CountUpText : MonoBehaviour
{
	[SerializeField]
	private float m_countDuration = 1f;

	private int m_targetValue;
	private float m_elapsed;
	private bool m_counting;

	public bool Counting
	{
		get { return m_counting; }
		set
		{
			m_counting = value;
			if (!value)
			{
				Show(m_targetValue);
			}
		}
	}

	public void SetTargetValue(int targetValue)
	{
		m_targetValue = targetValue;
		m_elapsed = 0f;
		Show(0);
		Counting = true;
	}

	private void Update()
	{
		if (!m_counting)
		{
			return;
		}

		m_elapsed += Time.deltaTime;
		if (m_elapsed >= m_countDuration)
		{
			Counting = false;
			return;
		}

		Show(Mathf.RoundToInt(m_targetValue * m_elapsed / m_countDuration));
	}

	private void Show(int value)
	{
		GetComponent<Text>().text = value.ToString("N0");
	}
}
