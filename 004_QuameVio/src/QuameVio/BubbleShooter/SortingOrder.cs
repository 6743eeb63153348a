using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Gives the renderers of this object and its children a band of sorting orders: the band
	/// starts at sortingOrder * multiplier and each renderer, in hierarchy order, takes the next.
	/// </summary>
	public class SortingOrder : MonoBehaviour
	{
		public const int multiplier = 10;

		[SerializeField]
		private int m_sortingOrder;

		public int sortingOrder
		{
			get { return m_sortingOrder; }
			set
			{
				m_sortingOrder = value;
				Apply();
			}
		}

		private void Awake()
		{
			Apply();
		}

		private void Apply()
		{
			int order = m_sortingOrder * multiplier;
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
			{
				renderer.sortingOrder = order++;
			}
		}
	}
}
