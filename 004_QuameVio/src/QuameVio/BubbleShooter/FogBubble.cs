/*
 * Keeps a fog layer over a bubble and ties the two together. At each turn start the fog links to
 * the bubble that board.GetCell returns for its position, and listens to that bubble's drop, pop
 * and pop-scheduled events. If the linked bubble drops, the fog drops. If it pops, the fog pops.
 * When it is scheduled to pop, it gets a color-specific pop effect. The fog also pops when a
 * bubble lands beside it, or when a neighbor is popped by a Match and the fog is poppable. Every
 * path that ends the link goes through the affectedBubble setter, which owns the event
 * subscriptions.
 */
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter.LevelEditor;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class FogBubble : BaseBubble, IHandleTurnStart, IHandleBubbleLanded, IHandleBubblePop
    {
        #region Inspector

        /// <summary>
        /// Returned by layer; FogBubblePaintable stores the fog at its own layer index, so it does
        /// not replace the bubble it covers.
        /// </summary>
        private const int LAYER = 1;

        [SerializeField]
        private GameObject artPrefab;

        [SerializeField]
        private ColorGameObjectPair[] affectedBubblePopEffectPrefabPairs;
        /// <summary>
        /// Lazily filled from the serialized array; two pairs with the same color make
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<BubbleColorMask, GameObject> m_affectedBubblePopEffectPrefabPairs;

        private IBubble m_affectedBubble;

        private IBubble affectedBubble
        {
            get { return m_affectedBubble; }
            // Unsubscribing the old bubble before subscribing the new one means a previous bubble
            // can no longer reach this fog. Assigning the same bubble again removes and re-adds
            // the handlers, so they are never attached twice.
            set
            {
                if (m_affectedBubble != null)
                {
                    m_affectedBubble.DropEvent -= OnAffectedBubbleDropped;
                    m_affectedBubble.PopEvent -= OnAffectedBubblePopped;
                    m_affectedBubble.PopScheduledEvent -= OnAffectedBubbleScheduledToPop;
                }

                m_affectedBubble = value;

                if (m_affectedBubble != null)
                {
                    m_affectedBubble.DropEvent += OnAffectedBubbleDropped;
                    m_affectedBubble.PopEvent += OnAffectedBubblePopped;
                    m_affectedBubble.PopScheduledEvent += OnAffectedBubbleScheduledToPop;
                }
            }
        }

        #endregion

        #region Unity

        /// <summary>
        /// Built on first access only, so edits to the serialized array after that are not
        /// reflected.
        /// </summary>
        private Dictionary<BubbleColorMask, GameObject> affectedBubblepopEffectPrefabs
        {
            get
            {
                if (m_affectedBubblePopEffectPrefabPairs == null)
                {
                    m_affectedBubblePopEffectPrefabPairs = new Dictionary<BubbleColorMask, GameObject>();
                    foreach (var pair in affectedBubblePopEffectPrefabPairs)
                    {
                        m_affectedBubblePopEffectPrefabPairs.Add(pair.color, pair.gameObject);
                    }
                }

                return m_affectedBubblePopEffectPrefabPairs;
            }
        }

        #endregion

            #region IBubble implementation

        public override int layer
        {
            get{return LAYER;}
        }
            
        /// <summary>
        /// Clears any link left over from a previous use; the next OnTurnStart sets a fresh one.
        /// </summary>
        public override void OnSpawn()
        {
            base.OnSpawn();

            SetArt(artPrefab, artPlacement);
            affectedBubble = null;
        }

        public override void OnDespawn()
        {
            affectedBubble = null;
            base.OnDespawn();
        }

        /// <summary>
        /// The bubble beneath is popped along with the fog only when the fog's pop condition is
        /// Destroyed; any other condition just unlinks it.
        /// </summary>
        public override void Pop()
        {
            base.Pop();
            var bubbleBeneath = affectedBubble;
            // Cleared before popping so that the affected bubble's own PopEvent, raised by the call
            // below, no longer reaches this fog.
            affectedBubble = null;
            if(wasPoppedBy == PopCondition.Destroyed)
            {
                bubbleBeneath.Pop();
            }
        }

        public override void Drop()
        {
            base.Drop();
            
            affectedBubble = null;
        }

            #endregion

            #region IHandleTurnStart implementation

        /// <summary>
        /// Relinking each turn lets the link follow whatever occupies the cell at the start of that
        /// turn.
        /// </summary>
        public void OnTurnStart()
        {
            affectedBubble = board.GetCell(Position);
        }

            #endregion
            
            #region IHandleBubbleLanded implementation

        /// <summary>
        /// A bubble landing in any neighboring cell pops the fog; a null argument is logged and
        /// ignored.
        /// </summary>
        public void OnBubbleLanded(IBubble bubble)
        {
            if (bubble == null) 
            {
                LogIt.Error (this, "OnBubbleLanded(null) was called.");
                return;
            }

            if (Position.IsNeighbor (bubble.Position))
            {
                Pop ();
            }
        }

        #endregion

        #region Bubble events

        private void OnAffectedBubbleDropped(IBubble obj)
        {
            // The fog drops whenever the bubble it covers drops.
            Drop();
            affectedBubble = null;
        }

        private void OnAffectedBubblePopped(IBubble bubble)
        {
			// Marking the popped bubble as a Match pop matters because OnBubblePopped ignores
			// every other condition, so other fogs handling this pop treat it as a match.
			bubble.wasPoppedBy = PopCondition.Match;
            Pop();
            affectedBubble = null;
        }

        private void OnAffectedBubbleScheduledToPop(IBubble bubble, float delay)
        {
            // Colors without a configured prefab keep the bubble's own pop effect.
            if (affectedBubblepopEffectPrefabs.ContainsKey(bubble.bubbleColorMask))
            {
                ((BaseBubble) bubble).OverridePopEffectPrefab = affectedBubblepopEffectPrefabs[bubble.bubbleColorMask];
            }
        }

        #endregion

        // This is required for FogBubbles to not pop on the CREATED RULE
        #region IHandleBubblePop implementation

        public void OnBubblePopped(IBubble bubble)
        {
			// Pops with any condition other than Match never spread fog popping.
			if(bubble.wasPoppedBy != PopCondition.Match) { return;}
			
			// Only direct neighbors count, and the fog's own isPoppable can veto the pop.
			if(Position.IsNeighbor(bubble.Position) && isPoppable)
			{
				Pop();
			}
        }

        /// <summary>
        /// Nothing to do once a pop finishes.
        /// </summary>
        public void OnBubblePopEnded(IBubble bubble)
        {
        }

        #endregion
    }
}
