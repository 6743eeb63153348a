using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Puts every renderer of this object and its children on the sorting layer.
	/// </summary>
	public class SetSortingLayer : MonoBehaviour
	{
		[SerializeField]
		private string m_sortingLayer;

		public string sortingLayer
		{
			get { return m_sortingLayer; }
			set
			{
				m_sortingLayer = value;
				Apply();
			}
		}

		private void Awake()
		{
			Apply();
		}

		private void Apply()
		{
			if (string.IsNullOrEmpty(m_sortingLayer))
			{
				return;
			}
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
			{
				renderer.sortingLayerName = m_sortingLayer;
			}
		}
	}
}
