using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Counts progress toward a super as a fractional bubble total against a required count. It
	/// reports that progress as a 0 to 1 value through SuperFillChanged.
	/// </summary>
	public class SuperFillContainer
	{

		public event Action<float> SuperFillChanged;

		/// <summary>
		/// A negative requirement gives -1, and zero gives 1. Otherwise it is the clamped ratio,
		/// for example 3 of 12 gives 0.25.
		/// </summary>
		public float fillValue
		{
			get
			{
				if (bubblesNeededForSuper < 0)
				{
					return -1;
				}
				if (bubblesNeededForSuper == 0)
				{
					return 1;
				}
				return Mathf.Clamp((float)m_bubblesSoFar / (float)bubblesNeededForSuper, 0f, 1f);
			}
		}
		
		public int bubblesNeededForSuper
		{
			get => m_bubblesNeededForSuper;
			set
			{
				// Setting the same value raises no event.
				if (m_bubblesNeededForSuper != value)
				{
					m_bubblesNeededForSuper = value;
					DispatchChangedEvent();
				}
			}
		}
		
		private int m_bubblesNeededForSuper;
		private float m_bubblesSoFar;

		/// <summary>
		/// Raises no event itself. SuperManager dispatches afterwards only when supers are enabled.
		/// </summary>
		internal void Increment( int amount, float fillMultiplier )
		{
            LogIt.Log(this, "Increment bubblesSoFar:" + m_bubblesSoFar + " amount:" + amount + " result:" + (m_bubblesSoFar + amount));
			if (m_bubblesSoFar == Int32.MaxValue)
			{
				Debug.LogError("Holy moly we have a lot of bubbles in our fill container.");
				return;
			}
			
			// The multiplier applies only to the amount, not the running total, and fractions are
			// kept. For example, 4 so far plus 2 at 1.5 gives 7, clamped to at most
			// bubblesNeededForSuper.
			m_bubblesSoFar = Mathf.Clamp( m_bubblesSoFar + amount * fillMultiplier, 0, bubblesNeededForSuper);
		}
		
		internal void Reset()
		{
			m_bubblesSoFar = 0;
			DispatchChangedEvent();
		}

		public void DispatchChangedEvent()
		{
			// A negative requirement suppresses every notification.
			if (bubblesNeededForSuper < 0)
			{
				return;
			}
			
			if (SuperFillChanged != null)
			{
				if (bubblesNeededForSuper == 0)
				{
					SuperFillChanged(1);
				}
				else
				{
					var newValue = fillValue;
					SuperFillChanged(newValue);
				}

			}
		}

		internal void Fill()
		{
			// Raises the event only when the total actually changes.
			if (m_bubblesSoFar != bubblesNeededForSuper)
			{
				m_bubblesSoFar = bubblesNeededForSuper;
				DispatchChangedEvent();
			}
		}
	}
}
