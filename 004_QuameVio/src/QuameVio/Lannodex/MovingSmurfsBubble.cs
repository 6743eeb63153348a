/*
 * A pooled bubble that carries a registration flag, cleared on every spawn, and raises an event
 * with itself as the argument.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class MovingSmurfsBubble : BaseBubble
    {
        public bool IsRegistered { get; set; } = false;
        
        public override void OnSpawn()
        {
            base.OnSpawn();
            // Reset after base.OnSpawn, so a reused instance starts unregistered.
            IsRegistered = false;
        }

        public event System.Action<IBubble> ReachedDestinationEvent;
        protected void DispatchReachedTargetEvent()
        {
            ReachedDestinationEvent.Dispatch(this);
        }
    }
}
