/*
 * Contract for a bubble: it is a grid cell and saveable, links to its board and GameObject, and
 * carries an int type id and a color mask. Its life is reported through events for pop, scheduled
 * pop, lock, drop and activation, and the methods below drive those steps.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public interface IBubble : IGridCell, ISaveable
	{
		[PublicAPI]
		event Action<IBubble> PopEvent;
		[PublicAPI]
		event Action<IBubble, float> PopScheduledEvent;
		event Action<IBubble> LockEvent;
		event Action<IBubble> UnlockEvent;
		event Action<IBubble> PopEndEvent; 
		event Action<IBubble> DropEvent; 
		event Action<IBubble> DropEndEvent;  
		event Action<IBubble> ActivateEvent;
		event Action<IBubble> ParticlesReachedMeterEvent;

		bool isOnBoard { get; set; }

		int id { get; }

		GameObject gameObject { get; }

		Collider2D collider2d { get; }

		IBoard board { get; set; }

		int bubbleType { get; set; }

		BubbleColorMask bubbleColorMask { get; set; }

		bool isAnchor { get; set; }

		bool isPoppable { get; }

		bool isScheduledToPop { get; }

		bool isPopped { get; }
		bool isDropped { get; }

		[PublicAPI]
		int popScore { get; }

		int OnScreenRadius { get; }

		[PublicAPI]
		PopCondition wasPoppedBy { get; set; }

		[PublicAPI]
		GameObject bubbleArt { get; }

		/// <summary>
		/// Takes a float delay; PopScheduledEvent likewise carries a float along with the bubble.
		/// </summary>
		[PublicAPI]
		void SchedulePop(float delay, bool activateUponPop);
		[PublicAPI]
		void Activate();


		[PublicAPI]
		void Pop();

		[PublicAPI]
		void PopIgnoreDrop();

		[PublicAPI]
		void Drop();

		/// <summary>
		/// Locks are added and removed by separate calls, alongside LockEvent and UnlockEvent.
		/// </summary>
		[PublicAPI]
		void AddLock();
		[PublicAPI]
		void RemoveLock();
	}
}
