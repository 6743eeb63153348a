using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A plain colored bubble. Its art shows the color through the art animator's color bools
	/// (colorless, red, yellow, ...), and the pop effect is picked by color.
	/// </summary>
	public class ColoredBubble : ColoredBubbleBase
	{
		[SerializeField]
		private GameObject m_artPrefab;

		[SerializeField]
		private ColorGameObjectPair[] m_popEffectPrefabPairs;

		public override BubbleColorMask bubbleColorMask
		{
			get { return base.bubbleColorMask; }
			set
			{
				base.bubbleColorMask = value;
				UpdateArtColor();
			}
		}

		public override GameObject popEffectPrefab
		{
			get
			{
				if (m_popEffectPrefabPairs != null)
				{
					foreach (ColorGameObjectPair pair in m_popEffectPrefabPairs)
					{
						if (pair.color == bubbleColorMask)
						{
							return pair.gameObject;
						}
					}
				}
				return base.popEffectPrefab;
			}
		}

		public override void OnSpawn()
		{
			// Subclasses with their own art set it before calling this and leave m_artPrefab empty.
			if (m_artPrefab != null)
			{
				SetArt(m_artPrefab, artPlacement);
			}
			base.OnSpawn();
		}

		protected override void SetArt(GameObject artPrefab, Transform artPlacement)
		{
			base.SetArt(artPrefab, artPlacement);
			UpdateArtColor();
		}

		private void UpdateArtColor()
		{
			Animator animator = bubbleArt != null ? bubbleArt.GetComponentInChildren<Animator>() : null;
			if (animator == null)
			{
				return;
			}

			foreach (BubbleColorMask color in Enum.GetValues(typeof(BubbleColorMask)))
			{
				animator.SetBool(color.ToString(), color == bubbleColorMask);
			}
		}
	}
}
