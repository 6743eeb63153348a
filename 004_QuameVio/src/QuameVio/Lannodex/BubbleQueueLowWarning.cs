using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Shows the warning object while the shooter has a few shots left, but at least one.
	/// </summary>
	public class BubbleQueueLowWarning : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_warning;
		[SerializeField]
		private int m_lowBubbleCount = 5;

		private BubbleQueue m_bubbleQueue;

		public void BindTo(SmurfsBubbleShooter bubbleShooter)
		{
			Unbind();
			m_bubbleQueue = bubbleShooter.BubbleQueue;
			m_bubbleQueue.BubbleCountChangeEvent += OnBubbleCountChanged;
			OnBubbleCountChanged(m_bubbleQueue.bubbleCount, false);
		}

		private void Unbind()
		{
			if (m_bubbleQueue != null)
			{
				m_bubbleQueue.BubbleCountChangeEvent -= OnBubbleCountChanged;
			}
		}

		private void OnBubbleCountChanged(int count, bool hasBeenLow)
		{
			if (m_warning != null)
			{
				m_warning.SetActive(count > 0 && count <= m_lowBubbleCount);
			}
		}

		private void OnDestroy()
		{
			Unbind();
		}
	}
}
