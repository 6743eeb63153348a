/*
 * Pops a V-shaped spread above the super bubble. It uses four diagonal arms, two leaning up-left
 * and two up-right, each climbing one step per row for four rows. Delays grow by row, and each
 * popped bubble adds a screen shake. The super bubble also schedules its own pop.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class VeeSuperBubble : BaseSuperBubble
	{
		[SerializeField] private GameObject m_perBubblePopVFXPrefab;

		[Header("Screenshake")]
		[SerializeField] private float m_startScreenshake;
		[SerializeField] private float m_perPopScreenshake;
		[SerializeField] private float m_effectDelay = 0.2f;
		
		override public void Activate()
		{
			AnnounceSuperActivated();
			SchedulePops();
			ScreenShake.Screenshake(m_startScreenshake);
			SchedulePop(0f, false); // ISchedulePoppable-style pops don't pop"self"
			
			base.Activate();
		}

		private void SchedulePops()
		{
			// The self pop gets a random delay of 1 to 1.5 s.
			SchedulePop(1f + 0.5f * Random.value, false); // ISchedulePoppable-style pops don't pop"self"
			PopBubbles(m_effectDelay);
		}


		private void PopBubbles(float initialDelay = 0f)
		{
			// Slots 0 and 3 are the outer arms, one cell further left or right than inner slots 1
			// and 2. Each later row moves every slot one more step in its arm's direction.
			VectorHex[] neighborPositions = new VectorHex[4];
			for (int rowNumber = 1; rowNumber <= 4; rowNumber++)
			{
				if (rowNumber == 1)
				{
					neighborPositions[0] = Position + VectorHex.UpLeft + VectorHex.Left;
					neighborPositions[1] = Position + VectorHex.UpLeft;
					neighborPositions[2] = Position + VectorHex.UpRight;
					neighborPositions[3] = Position + VectorHex.UpRight + VectorHex.Right;
				}
				else if (rowNumber > 1 && rowNumber <= 4)
				{
					neighborPositions[0] = neighborPositions[0] + VectorHex.UpLeft;
					neighborPositions[1] = neighborPositions[1] + VectorHex.UpLeft;
					neighborPositions[2] = neighborPositions[2] + VectorHex.UpRight;
					neighborPositions[3] = neighborPositions[3] + VectorHex.UpRight;
				}
				else
				{
					LogIt.Error(this, "Unexpected rowNumber " + rowNumber);
				}
				
				// With the default 0.2 s effect delay, rows pop at 0.4, 0.6, 0.8 and 1.0 s.
				var tempDelay = 0.2f * rowNumber;

				for(int posIndex = 0; posIndex < neighborPositions.Length; posIndex++) {
					if (!board.IsValidGridPosition(neighborPositions[posIndex]))
					{
						continue;
					}
					var cells = board.GetCells(neighborPositions[posIndex]);
					if (cells == null || cells.Count == 0)
					{
						continue;
					}
					
					foreach (var cell in cells)
					{
						if (!cell.isDropped && !cell.isPopped && cell.isPoppable)
						{
							var bb = cell as BaseBubble;
							if (bb == null)
							{
								continue;
							}

							bb.OverridePopEffectPrefab = m_perBubblePopVFXPrefab;
							cell.SchedulePop(initialDelay + tempDelay, bb.isChainable);
							ScreenShake.Screenshake(m_perPopScreenshake, initialDelay + tempDelay);
						}
					}
				}
			}
		}
	}
}
