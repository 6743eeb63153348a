using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The aim line's beam: a line renderer along the points, drawn with one material shared by
	/// the beam, which takes the line's color; the gradients color the beam and its end.
	/// </summary>
	public class SmurfLine : MonoBehaviour
	{
		[SerializeField]
		private LineRenderer m_beam;
		[SerializeField]
		private Material m_sharedBeamMaterial;

		private Vector2[] m_points = new Vector2[0];

		public Material SharedBeamMaterial { get { return m_sharedBeamMaterial; } }

		public Color color
		{
			get { return m_sharedBeamMaterial != null ? m_sharedBeamMaterial.color : Color.white; }
			set
			{
				if (m_sharedBeamMaterial != null)
				{
					m_sharedBeamMaterial.color = value;
				}
			}
		}

		public Gradient gradientColor { get; set; }

		public Gradient endGradientColor { get; set; }

		public Vector2[] points
		{
			get { return m_points; }
			set
			{
				m_points = value ?? new Vector2[0];
				if (m_beam == null)
				{
					return;
				}
				m_beam.positionCount = m_points.Length;
				for (int i = 0; i < m_points.Length; i++)
				{
					m_beam.SetPosition(i, m_points[i]);
				}
			}
		}

		private void Awake()
		{
			if (m_beam != null && m_sharedBeamMaterial != null)
			{
				m_beam.material = m_sharedBeamMaterial;
			}
		}
	}
}
