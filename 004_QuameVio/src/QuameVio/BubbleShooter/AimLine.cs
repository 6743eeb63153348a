using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Shows the aimed path of the active bubble in the bubble's color, through a LineRenderer on
	/// this object.
	/// </summary>
	public class AimLine : MonoBehaviour
	{
		[SerializeField]
		private ColorUnityColorPair[] m_colorPairsArray;

		private Dictionary<int, ColorUnityColorPair> m_colorPairsDict;
		private LineRenderer m_lineRenderer;

		/// <summary>
		/// False in the aim modes that draw the line past the first bounce.
		/// </summary>
		public bool isNormal { get; set; } = true;

		public virtual bool isDisabled { get; set; }

		public BubbleColorMask currentBubbleColorMask { get; private set; }

		public IBubble bubbleBeingHit { get; set; }

		protected Vector2[] points { get; private set; } = new Vector2[0];

		protected Dictionary<int, ColorUnityColorPair> colorPairsDict
		{
			get
			{
				// Built once, on first use. A later entry with the same mask replaces an earlier
				// one, and later changes to the array are not seen.
				if (m_colorPairsDict == null)
				{
					m_colorPairsDict = new Dictionary<int, ColorUnityColorPair>();
					foreach (ColorUnityColorPair pair in m_colorPairsArray ?? new ColorUnityColorPair[0])
					{
						m_colorPairsDict[(int)pair.m_colorMask] = pair;
					}
				}
				return m_colorPairsDict;
			}
		}

		protected virtual void Awake()
		{
			m_lineRenderer = GetComponent<LineRenderer>();
		}

		protected virtual void Update()
		{
			if (m_lineRenderer == null)
			{
				return;
			}

			ColorUnityColorPair colorPair;
			// An unmapped mask leaves the previous color. Reading material gives this renderer its
			// own material instance.
			if (colorPairsDict.TryGetValue((int)currentBubbleColorMask, out colorPair) && m_lineRenderer.material != null)
			{
				m_lineRenderer.material.color = colorPair.m_unityColor;
			}
			// The line is rewritten every frame. An empty array hides it.
			m_lineRenderer.positionCount = points.Length;
			for (int i = 0; i < points.Length; i++)
			{
				m_lineRenderer.SetPosition(i, points[i]);
			}
		}

		public void SetColorMask(BubbleColorMask colorMask)
		{
			currentBubbleColorMask = colorMask;
		}

		public virtual void SetWorldSpacePoints(Vector2[] points)
		{
			// The array is kept by reference, not copied. Null counts as no points.
			this.points = points ?? new Vector2[0];
		}

		public virtual void Clear()
		{
			points = new Vector2[0];
			// Clearing also forgets the bubble being hit.
			bubbleBeingHit = null;
		}
	}
}
