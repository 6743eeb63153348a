using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class BaseSuperBubble : BaseBubble
	{

		[SerializeField]
		private GameObject m_artPrefab;
		
		public override void OnSpawn()
		{
			// Art is attached before base spawn logic runs.
			SetArt(m_artPrefab, artPlacement);
			base.OnSpawn();
		}

		
		protected void AnnounceSuperActivated()
		{
			var newBoard = board as SmurfBoard;
			
			// Activation is announced only on a SmurfBoard; any other board logs an error and
			// skips it.
			if (newBoard == null)
			{
				Debug.LogError("Missing a SmurfBoard. BombBubble cannot announce that a super has been activated.");
				return;
			}
			
			newBoard.AnnounceSuperActivated(this);
		}
	}
}
