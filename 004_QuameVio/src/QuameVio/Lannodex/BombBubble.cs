/*
 * Bomb super bubble. Being shot starts its art spinning. Activation stops the spin, announces the
 * super and shakes the screen. It then gives every live, poppable bubble at the positions
 * Position.GetInRange returns for ExplosionRange the bomb's pop effect and schedules it to pop
 * after m_effectDelay. Finally the bomb schedules its own pop and runs the base activation.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class BombBubble : BaseSuperBubble, INotifyWhenShot
	{
		public const int ExplosionRange = 2; // centered around bomb
		[SerializeField]
		private float m_effectDelay = 0.2f;

		[SerializeField] 
		private GameObject m_perBubblePopVFXPrefab;

		private bool m_shouldRotate;
		
		[Header("screenshake")]
		[SerializeField] private float m_screenshakeIntensity;

		[SerializeField] 
		private float m_rotateSpeed = 50f;

		public override void OnSpawn()
		{
			m_shouldRotate = false;
			artPlacement.rotation = Quaternion.identity;
			
			base.OnSpawn();
		}

		private void Update()
		{
			if (m_shouldRotate)
			{
				// Turns by m_rotateSpeed degrees every rendered frame, so the spin speed follows
				// the frame rate.
				artPlacement.Rotate(new Vector3(0,0,1) * m_rotateSpeed);
			}
		}

		public override void Activate()
		{
			m_shouldRotate = false;
			AnnounceSuperActivated();
			
			ScreenShake.Screenshake(m_screenshakeIntensity, 0);
			
			VectorHex[] positionsInRange = Position.GetInRange(ExplosionRange);
			
			for (int i = 0; i < positionsInRange.Length; i++)
			{
				if (!board.IsValidGridPosition(positionsInRange[i]))
				{
					continue;
				}
				
				List<IBubble> bubbles = board.GetCells(positionsInRange[i]);
				
				if (bubbles == null || bubbles.Count == 0)
				{
					continue;
				}
				
				foreach (var otherBubble in bubbles)
				{
					if (otherBubble == this)
					{
						continue; // it is included in all the bubbles just so we are getting a list of all bubbles in normal positions, but not affected by cover layer positions
					}
					
					if (otherBubble.isDropped || otherBubble.isPopped || !otherBubble.isPoppable)
					{
						continue;
					}
					
					var otherBaseBubble = otherBubble as BaseBubble;

					if (otherBaseBubble == null)
					{
						continue;
					}

					otherBaseBubble.OverridePopEffectPrefab = m_perBubblePopVFXPrefab;

                    // Every target gets the same delay. Whether each pop carries on as a chain
                    // comes from that bubble's own isChainable.
                    otherBubble.SchedulePop(m_effectDelay, otherBaseBubble.isChainable);
				}
			}
			
			SchedulePop();

			base.Activate();
		}

		public void NotifyShot()
		{
			m_shouldRotate = true;
		}
	}
}
