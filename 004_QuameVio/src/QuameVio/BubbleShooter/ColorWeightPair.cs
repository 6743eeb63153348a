using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// How likely the bubble queue is to generate a color, relative to the other pairs.
	/// </summary>
	[Serializable]
	public class ColorWeightPair
	{
		public BubbleColorMask color;

		private float m_weight;

		public event Action<float> WeightChangedEvent;

		public ColorWeightPair(BubbleColorMask color, float weight)
		{
			this.color = color;
			m_weight = weight;
		}

		public float weight
		{
			get { return m_weight; }
			set
			{
				// Raised on every set, also with an unchanged value, so listeners can refresh.
				m_weight = value;
				if (WeightChangedEvent != null)
				{
					WeightChangedEvent(m_weight);
				}
			}
		}
	}
}
