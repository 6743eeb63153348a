using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Shows a 0..1 value as an image's fill. Setting fillAmount fills the image there over
	/// transitionDuration, or at once without hasTransitionEffect, and then raises
	/// TransitionDoneEvent with the value; SetInitialValue jumps there without the event. Finish
	/// ends a running fill at its value and makes later ones instant until Begin.
	/// </summary>
	public class ImageFillMeter : MonoBehaviour
	{
		[SerializeField]
		private Image m_fillImage;

		[SerializeField]
		private bool m_hasTransitionEffect = true;

		[SerializeField]
		private float m_transitionDuration = 0.5f;

		private float m_value;
		private float m_startValue;
		private float m_elapsed;
		private bool m_isTransitioning;
		private bool m_isFinished;

		public event Action<float> TransitionDoneEvent;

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

		public float fillAmount
		{
			get { return m_value; }
			set
			{
				m_value = value;
				m_startValue = fillImage.fillAmount;
				m_elapsed = 0f;
				m_isTransitioning = true;
				if (!hasTransitionEffect || m_isFinished)
				{
					EndTransition();
				}
			}
		}

		private Image fillImage
		{
			get
			{
				if (m_fillImage == null)
				{
					m_fillImage = GetComponent<Image>();
				}

				return m_fillImage;
			}
		}

		public void SetInitialValue(float value)
		{
			m_value = value;
			m_isTransitioning = false;
			fillImage.fillAmount = value;
		}

		public void Begin()
		{
			m_isFinished = false;
		}

		public void Finish()
		{
			m_isFinished = true;
			EndTransition();
		}

		private void Update()
		{
			if (!m_isTransitioning)
			{
				return;
			}

			m_elapsed += Time.deltaTime;
			if (m_elapsed >= transitionDuration)
			{
				EndTransition();
				return;
			}

			fillImage.fillAmount = Mathf.Lerp(m_startValue, m_value, m_elapsed / transitionDuration);
		}

		private void EndTransition()
		{
			if (!m_isTransitioning)
			{
				return;
			}

			m_isTransitioning = false;
			fillImage.fillAmount = m_value;
			if (TransitionDoneEvent != null)
			{
				TransitionDoneEvent(m_value);
			}
		}
	}
}
