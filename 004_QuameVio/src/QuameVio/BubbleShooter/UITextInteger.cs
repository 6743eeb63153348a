using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// An integer label. Setting amount counts the shown number to it over transitionDuration, or
	/// jumps without hasTransitionEffect; SetInitialValue sets the shown number at once.
	/// </summary>
	[RequireComponent(typeof(Text))]
	public class UITextInteger : MonoBehaviour, IUITextInteger
	{
		[SerializeField]
		private bool m_hasTransitionEffect = true;

		[SerializeField]
		private float m_transitionDuration = 0.5f;

		private Text m_text;
		private int m_amount;
		private int m_shownAmount;
		private int m_startAmount;
		private float m_elapsed;

		public bool hasTransitionEffect
		{
			get { return m_hasTransitionEffect; }
			set { m_hasTransitionEffect = value; }
		}

		public float transitionDuration
		{
			get { return m_transitionDuration; }
			set { m_transitionDuration = value; }
		}

		public int amount
		{
			get { return m_amount; }
			set
			{
				m_amount = value;
				// The count starts from the number shown now, so setting amount mid-count carries
				// on from where it is instead of jumping back.
				m_startAmount = m_shownAmount;
				m_elapsed = 0f;
				if (!hasTransitionEffect)
				{
					Show(value);
				}
			}
		}

		public void SetInitialValue(int value)
		{
			m_startAmount = value;
			m_elapsed = transitionDuration;
			Show(value);
		}

		private void Update()
		{
			// Once the shown number reaches amount nothing runs, so m_elapsed stops growing while
			// idle.
			if (m_shownAmount == m_amount)
			{
				return;
			}

			m_elapsed += Time.deltaTime;
			// A zero or negative duration jumps straight to amount. Example: from 100 to 200 over
			// 0.5 s, after 0.25 s t is 0.5 and 150 is shown.
			float t = transitionDuration > 0f ? Mathf.Clamp01(m_elapsed / transitionDuration) : 1f;
			Show(Mathf.RoundToInt(Mathf.Lerp(m_startAmount, m_amount, t)));
		}

		private void Show(int value)
		{
			if (m_text == null)
			{
				m_text = GetComponent<Text>();
			}

			m_shownAmount = value;
			m_text.text = value.ToString("N0");
		}
	}
}
