/*
 * Clears a zigzag column above the super bubble. It covers nine rows north, each popping two or
 * three cells with a growing delay and a matching screen shake, then schedules the super bubble's
 * own pop. SchedulePopAt does the per-cell work across every layer at a position.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex
{
	public class NorthSuperBubble : BaseSuperBubble
	{
		[SerializeField] private GameObject m_perBubblePopVFXPrefab;
		[SerializeField] private float m_effectDelay = 0.2f;

		[Header("screenshake")]
		[SerializeField] private float m_screenshakePerPop;
		[SerializeField] private float m_initialScreenshake;

		public const int SUPER_HEIGHT = 9;

		override public void Activate()
		{
			AnnounceSuperActivated();
			// For example, on row 10 oppositeDirection is -1, so northNumber 1 pops columns col-1
			// and col on row 9.
			var oppositeDirection = (row % 2 == 1) ? 1 : -1; //set this to the opposite direction of the northsuper's row, so the zigzag is correct
			ScreenShake.Screenshake(m_initialScreenshake);
			for (int northNumber = 1; northNumber <= SUPER_HEIGHT; northNumber++)
			{
				int perRowNumber = row - northNumber;

				// With the default 0.2 s effect delay, row 1 pops at 0.29 s and row 9 at 1.01 s.
				float delay = northNumber * .09f;
				if (northNumber % 2 == 1)
				{
					//Skip to-the-orientation of the northsuper center
					ScreenShake.Screenshake(m_screenshakePerPop * 2f, m_effectDelay + delay);
					SchedulePopAt(VectorHex.FromColumnRowCoordinates(col + oppositeDirection, perRowNumber), m_effectDelay + delay);
					SchedulePopAt(VectorHex.FromColumnRowCoordinates(col, perRowNumber), m_effectDelay + delay);
				}
				else
				{
					//Pop one to-the-orientation of the northsuper center
					ScreenShake.Screenshake(m_screenshakePerPop * 3f, m_effectDelay + delay);
					SchedulePopAt(VectorHex.FromColumnRowCoordinates(col - 1, perRowNumber), m_effectDelay + delay);
					SchedulePopAt(VectorHex.FromColumnRowCoordinates(col, perRowNumber), m_effectDelay + delay);
					SchedulePopAt(VectorHex.FromColumnRowCoordinates(col + 1, perRowNumber), m_effectDelay + delay);
				}
			}
			SchedulePop(0f, false); // ISchedulePoppable-style pops don't pop"self"
		
			base.Activate();
		}

		/// <summary>
		/// Skips off-grid positions and empty cells. It pops each poppable, undropped layer there
		/// that is a BaseBubble and gives it this super's pop effect; chaining follows each
		/// bubble's own isChainable.
		/// </summary>
		void SchedulePopAt(VectorHex position, float delay)
		{
			if (!board.IsValidGridPosition(position))
			{
				return;
			}
			var cells = board.GetCells(position);
			if (cells == null || cells.Count == 0)
			{
				return;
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
					cell.SchedulePop(delay, bb.isChainable);
				}
			}
		}
	}

}
