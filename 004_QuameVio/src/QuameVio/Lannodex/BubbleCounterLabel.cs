using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Shows the shots left of the bubble queue this label sits under.
	/// </summary>
	public class BubbleCounterLabel : MonoBehaviour
	{
		[SerializeField]
		private TextMesh m_label;

		private BubbleQueue m_bubbleQueue;

		private void Start()
		{
			// The queue is looked up among the parents once. Without one, the label keeps its text
			// and listens to nothing.
			m_bubbleQueue = GetComponentInParent<BubbleQueue>();
			if (m_bubbleQueue != null)
			{
				m_bubbleQueue.BubbleCountChangeEvent += OnBubbleCountChanged;
				// Shows the current count at once instead of waiting for the first change.
				OnBubbleCountChanged(m_bubbleQueue.bubbleCount, false);
			}
		}

		private void OnBubbleCountChanged(int count, bool hasBeenLow)
		{
			if (m_label != null)
			{
				m_label.text = count.ToString();
			}
		}

		private void OnDestroy()
		{
			if (m_bubbleQueue != null)
			{
				m_bubbleQueue.BubbleCountChangeEvent -= OnBubbleCountChanged;
			}
		}
	}
}
