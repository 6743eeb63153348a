using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Picks colors for the randomizable bubbles of one RandomType by the six color weights. With
	/// RandomMethod.once every bubble gets the same color; with each, every bubble rolls its own.
	/// Complement bubbles get a color other than that active color, once for all of them or each.
	/// </summary>
	[Serializable]
	public class ColorRandomizer
	{
		public RandomType randomType;
		public RandomMethod randomMethod;
		public float blueRandomWeight;
		public float redRandomWeight;
		public float greenRandomWeight;
		public float yellowRandomWeight;
		public float purpleRandomWeight;
		public float tealRandomWeight;

		[NonSerialized]
		private BubbleColorMask m_activeColor;
		[NonSerialized]
		private BubbleColorMask m_activeComplement;

		public ColorRandomizer()
		{
		}

		public ColorRandomizer(RandomType randomType, RandomMethod randomMethod, float blueWeight, float redWeight,
			float greenWeight, float yellowWeight, float purpleWeight, float tealWeight)
		{
			this.randomType = randomType;
			this.randomMethod = randomMethod;
			blueRandomWeight = blueWeight;
			redRandomWeight = redWeight;
			greenRandomWeight = greenWeight;
			yellowRandomWeight = yellowWeight;
			purpleRandomWeight = purpleWeight;
			tealRandomWeight = tealWeight;
		}

		/// <summary>
		/// Forgets the active color and complement, so the next picks roll again.
		/// </summary>
		public void ResetActiveRandomBubble()
		{
			m_activeColor = BubbleColorMask.colorless;
			m_activeComplement = BubbleColorMask.colorless;
		}

		public BubbleColorMask GetRandomColor()
		{
			if (randomMethod == RandomMethod.each || m_activeColor == BubbleColorMask.colorless)
			{
				m_activeColor = Roll(BubbleColorMask.colorless);
			}
			return m_activeColor;
		}

		public BubbleColorMask GetRandomComplementOnce()
		{
			if (m_activeComplement == BubbleColorMask.colorless)
			{
				m_activeComplement = GetRandomComplementEach();
			}
			return m_activeComplement;
		}

		public BubbleColorMask GetRandomComplementEach()
		{
			if (m_activeColor == BubbleColorMask.colorless)
			{
				m_activeColor = Roll(BubbleColorMask.colorless);
			}
			return Roll(m_activeColor);
		}

		/// <summary>
		/// Weighted pick among the colors with a positive weight, leaving out excludedColor;
		/// colorless when no weight is left.
		/// </summary>
		private BubbleColorMask Roll(BubbleColorMask excludedColor)
		{
			BubbleColorMask[] colors = { BubbleColorMask.blue, BubbleColorMask.red, BubbleColorMask.green, BubbleColorMask.yellow, BubbleColorMask.purple, BubbleColorMask.teal };
			float[] weights = { blueRandomWeight, redRandomWeight, greenRandomWeight, yellowRandomWeight, purpleRandomWeight, tealRandomWeight };

			float totalWeight = 0f;
			for (int i = 0; i < colors.Length; i++)
			{
				if (colors[i] != excludedColor && weights[i] > 0f)
				{
					totalWeight += weights[i];
				}
			}

			float pick = UnityEngine.Random.Range(0f, totalWeight);
			BubbleColorMask result = BubbleColorMask.colorless;
			for (int i = 0; i < colors.Length; i++)
			{
				if (colors[i] == excludedColor || weights[i] <= 0f)
				{
					continue;
				}
				result = colors[i];
				pick -= weights[i];
				if (pick < 0f)
				{
					break;
				}
			}
			return result;
		}
	}
}
