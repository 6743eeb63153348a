/*
 * Pops any ColoredBubble or TripleDentGumBubble that lands in a cell adjacent to it and ignores
 * every other landing. OnSpawn sets its art before the base spawn logic runs.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex 
{
    public class SpikeBubble : BaseBubble, IHandleBubbleLanded
    {
        [SerializeField] private GameObject m_artPrefab;
        
        public void OnBubbleLanded(IBubble bubble)
        {
            if (!(bubble is ColoredBubble) && !(bubble is TripleDentGumBubble))
            {
                return;
            }
            if (bubble.Position.IsNeighbor(Position))
            {
                bubble.Pop();
            }
        }

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
            
        }
    }
}
