using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Shows one of two pictures, the on one while isOn and the off one (if any) otherwise.
	/// </summary>
	public class ImageOnOff : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_onImage;

		[SerializeField]
		private GameObject m_offImage;

		private bool m_isOn;

		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				m_isOn = value;
				m_onImage.SetActive(value);
				if (m_offImage != null)
				{
					m_offImage.SetActive(!value);
				}
			}
		}

		public void SetSortingLayer(string sortingLayerName)
		{
			foreach (Renderer pictureRenderer in GetComponentsInChildren<Renderer>(true))
			{
				pictureRenderer.sortingLayerName = sortingLayerName;
			}
		}
	}
}
