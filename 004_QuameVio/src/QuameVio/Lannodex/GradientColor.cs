using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Tints a graphic with a vertical gradient, firstColor at its top and secondColor at its
	/// bottom, multiplied into the vertex colours.
	/// </summary>
	public class GradientColor : BaseMeshEffect
	{
		[SerializeField]
		private Color m_firstColor = Color.white;

		[SerializeField]
		private Color m_secondColor = Color.black;

		public Color firstColor
		{
			get { return m_firstColor; }
			set { m_firstColor = value; Refresh(); }
		}

		public Color secondColor
		{
			get { return m_secondColor; }
			set { m_secondColor = value; Refresh(); }
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive() || vh.currentVertCount == 0)
			{
				return;
			}

			UIVertex vertex = new UIVertex();
			// The first pass finds the mesh's vertical extent.
			float bottom = float.MaxValue;
			float top = float.MinValue;
			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);
				bottom = Mathf.Min(bottom, vertex.position.y);
				top = Mathf.Max(top, vertex.position.y);
			}

			float height = top - bottom;
			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);
				// 0 at the bottom gives secondColor and 1 at the top gives firstColor. A flat mesh
				// gets firstColor. Example: bottom -50, top 50, a vertex at 0 gets t 0.5.
				Color gradient = Color.Lerp(m_secondColor, m_firstColor, height > 0f ? (vertex.position.y - bottom) / height : 1f);
				// Multiplying keeps the vertex colours, so a white gradient leaves them unchanged.
				vertex.color = (Color)vertex.color * gradient;
				vh.SetUIVertex(vertex, i);
			}
		}

		private void Refresh()
		{
			// Marking the vertices dirty makes the graphic rebuild, so ModifyMesh runs with the
			// new colours.
			Graphic graphic = GetComponent<Graphic>();
			if (graphic != null)
			{
				graphic.SetVerticesDirty();
			}
		}
	}
}
