/*
 * Cover bubble on layer 1 that sits over a board cell and locks the bubble in that cell until the
 * cover pops, drops or despawns. The lock moves only through the affectedBubble setter.
 * OnTurnStart points it again at whatever bubble is at the cover's position. A neighbor popped by
 * a color match, or any bubble landing next to the cover, schedules the cover to pop after 0.1
 * seconds.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Bubble whose layer is above the other bubbles. Lives right above a normal bubble
	/// and locks it until the cover is popped or dropped.
	/// </summary>
	public class CoverBubble : BaseBubble, IHandleTurnStart, IHandleBubblePop, IHandleBubbleLanded
	{
		const int LAYER = 1;
		private const int defaultLayer = 0;
		[SerializeField]
		private GameObject artPrefab;

		private IBubble m_affectedBubble;
		/// <summary>
		/// Assigning a value first unlocks the previous bubble, then locks the new one. Null
		/// releases the lock, and reassigning the same bubble removes its lock and adds it again.
		/// </summary>
		private IBubble affectedBubble
		{
			get
			{
				return m_affectedBubble;
			}
			set
			{
				if (m_affectedBubble != null)
				{
					m_affectedBubble.RemoveLock();
				}

				m_affectedBubble = value;

				if (m_affectedBubble != null)
				{
					m_affectedBubble.AddLock();
				}
			}
		}

		public override int layer
		{
			get
			{
				return CoverBubble.LAYER;
			}
		}

		public override void Pop()
		{
			base.Pop();
			affectedBubble = null;
		}

		public override void Drop()
		{
			base.Drop();
			affectedBubble = null;
		}

		int m_scheduledOnFrame = -1;
		/// <summary>
		/// A second request made in a later frame that would end after the recorded pop end time
		/// goes to the covered bubble instead. A repeat in the frame that scheduled the pop, or one
		/// ending earlier, is ignored.
		/// </summary>
		public override void SchedulePop( float delay, bool activateUponPop )
		{
			if( isScheduledToPop && m_scheduledOnFrame != Time.frameCount &&
			    Time.time + delay > m_schedulePopEndTime && affectedBubble != null )
			{
				affectedBubble.SchedulePop( delay, activateUponPop );
			}
			else if( !isScheduledToPop )
			{
				base.SchedulePop( delay, activateUponPop );
				m_scheduledOnFrame = Time.frameCount;
			}
		}

		public override void OnSpawn()
		{
			base.OnSpawn();
			SetArt(artPrefab, artPlacement);
			m_scheduledOnFrame = -1;
			affectedBubble = null;
		}

		public override void OnDespawn()
		{
			affectedBubble = null;
			base.OnDespawn();
		}

		public void OnTurnStart()
		{
			affectedBubble = board.GetCell( Position );
		}

		public void OnBubblePopped( IBubble bubble )
		{
			if( isPopped || isDropped || isScheduledToPop ){ return; }
			if ( Position.IsNeighbor( bubble.Position ) && bubble.wasPoppedBy == PopCondition.Match )
			{
				SchedulePop( 0.1f, false );
			}
		}

		public void OnBubblePopEnded( IBubble bubble )
		{
		}

		public void OnBubbleLanded( IBubble bubble )
		{
			if( isPopped || isDropped || isScheduledToPop){ return; }
			if( Position.IsNeighbor( bubble.Position ) )
			{
				SchedulePop( 0.1f, false );
			}
		}
	}
}
