using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A bubble that places m_artPrefab at artPlacement before the base spawn runs.
	/// </summary>
	public class BirdBubble : BaseBubble
	{
		[SerializeField]
		private GameObject m_artPrefab;

		public override void OnSpawn()
		{
			SetArt(m_artPrefab, artPlacement);
			base.OnSpawn();
		}
	}
}
