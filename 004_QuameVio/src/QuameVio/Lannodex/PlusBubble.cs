/*
 * Defines a bubble that pops itself as soon as it is activated, touched by a thrown bubble, or
 * next to a bubble that lands. Each path checks isPoppable first. GetVFX hands out a pooled
 * instance of its trail effect for other code to use.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;

namespace QuameVio.Lannodex
{
    public sealed class PlusBubble : BaseBubble, IHandleBubbleTouchBeforeActivation, IHandleBubbleLanded
    {
        [SerializeField]
        private GameObject m_artPrefab;

        [SerializeField]
        private GameObject m_plusBubbleTrailVFX;

        /// <summary>
        /// Returns a pooled copy of the trail prefab. If no prefab is assigned, it logs an error
        /// and returns null.
        /// </summary>
        public GameObject GetVFX()
        {
            if (m_plusBubbleTrailVFX)
            {
                return QuameVio.BubbleShooter.PoolManager.GetInstance(m_plusBubbleTrailVFX);
            }
            else
            {
                LogIt.Error("PlusBubble", "Plus Bubble VFX is missing");
                return null;
            }
        }

        /// <summary>
        /// The art is set before base.OnSpawn runs, so the base spawn logic sees it in place.
        /// </summary>
        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

        public override void Activate()
        {
            base.Activate();
            if (isPoppable)
                Pop();
        }

        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (isPoppable)
                Pop();
        }

        /// <summary>
        /// Only a landing bubble that is one of this bubble's hex neighbors triggers the pop.
        /// </summary>
        public void OnBubbleLanded(IBubble bubble)
        {
            if (Position.IsNeighbor(bubble.Position) && isPoppable)
            {
                Pop();
            }
        }
    }
}
