/*
 * Implements a bubble that sweeps its own row when activated. It walks left and right from its
 * cell to the board edge, scheduling a pop in each cell one step later than the last, with a small
 * screen shake per step. Only bubbles that are poppable, or of a few listed types, are hit, and
 * each is given this bubble's pop effect. The zap then pops itself shortly after.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class HorizontalZapBubble : BaseBubble
    {
        [SerializeField]
        private GameObject m_artPrefab;
        [SerializeField] 
        private GameObject m_perBubblePopVFXPrefab;

        [SerializeField]
        [Header("Screenshake")]
        private float m_screenshakeIntensity = 0f;
        [SerializeField] 
        private float m_perPopScreenshakeIntensity = 0f;
        
        // should be the same for front and back,
        // also we want the initial pop to ever so slightly delayed
        [SerializeField] 
        private float m_initialActivationDelay = 0.1f;
        [SerializeField] 
        private float m_perBubblePopDelay = 0.1f;

        public override void OnSpawn()
        {
            this.SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

        public override void Activate()
        {
            StartPoppingBubblesAtSide(VectorHex.Left);
            StartPoppingBubblesAtSide(VectorHex.Right);
            
            // Pops itself after 0.05 s, with false as activateUponPop.
            SchedulePop(0.05f, false);
            
            ScreenShake.Screenshake(m_screenshakeIntensity, 0.05f);
            
            // base.Activate does the points calculatios and display etc, so need to call in last.
            base.Activate();
        }

        private void StartPoppingBubblesAtSide(VectorHex side)
        {
            // The walk begins at the first neighbor, not at the zap's own cell.
            VectorHex tempPosition = Position + side;
            int tempIter = 1;
            while (true)
            {
                if (!board.IsValidGridPosition(tempPosition))
                {
                    break;
                }

                // With the defaults (0.1 s step, 0.1 s initial delay), the first neighbor pops at
                // 0.2 s, the next at 0.3 s, and so on.
                float delayPop = tempIter * m_perBubblePopDelay;
                SchedulePopAtPosition(tempPosition, delayPop + m_initialActivationDelay);
                // The shake is scheduled even for an empty cell, so the rhythm carries across
                // gaps.
                ScreenShake.Screenshake(m_perPopScreenshakeIntensity, delayPop + m_initialActivationDelay);

                tempPosition += side;
                tempIter += 1;
                // Caps a side at 20 cells: after the 20th is scheduled, tempIter becomes 21 and
                // the loop ends.
                if (tempIter > 20)
                {
                    LogIt.Error(this, "Why is this method iterating 20 times ? This should never happen");
                    break;
                }
            }
        }

        private void SchedulePopAtPosition(VectorHex position, float delayPop)
        {
            List<IBubble> bubbles = board.GetCells(position);

            if (bubbles == null || bubbles.Count == 0)
            {
                return;
            }

            foreach (IBubble bubble in bubbles)
            {
                if (bubble.isDropped || bubble.isPopped)
                {
                    continue;
                }
                
                // first priority is the setting on the bubble, so use that first and skip the next set of checks
                if (bubble.isPoppable)
                {
                    // A poppable bubble that is already scheduled keeps its existing pop time.
                    if (!bubble.isScheduledToPop)
                    {
                        ModifyPopEffectOnBubbleAndPop(bubble as BaseBubble, delayPop);
                    }
                    continue;
                }
                
                // everything after this requires an explicit override
                if (bubble is GhostBubble)
                {
                    // An invisible ghost ends the scan of the whole cell, so bubbles after it in
                    // the same list are not scheduled.
                    if ((bubble as GhostBubble).IsInvisible)
                    {
                        return;
                    }
                    ModifyPopEffectOnBubbleAndPop(bubble as BaseBubble, delayPop);
                    continue;
                }
                
                if (bubble is LannodexMagicMirrorBubble)
                {
                    ModifyPopEffectOnBubbleAndPop(bubble as BaseBubble, delayPop);
                    continue;
                }
                
                // These listed types are popped without the isScheduledToPop check; any other
                // non-poppable bubble falls through untouched.
                if (bubble is PrimeExplodeBubble && !bubble.isPopped)
                {
                    ModifyPopEffectOnBubbleAndPop(bubble as BaseBubble, delayPop);
                    continue;
                }
                
                
            }
        }

        private void ModifyPopEffectOnBubbleAndPop(BaseBubble tempBubble, float delayPop)
        {
            // Another zap bubble in the row is never restyled or popped by this one.
            if (tempBubble is HorizontalZapBubble)
            {
                return;
            }
            
            tempBubble.OverridePopEffectPrefab = m_perBubblePopVFXPrefab;
            tempBubble.wasPoppedBy = PopCondition.Destroyed;
            // Whether the hit bubble activates on its pop follows its own isChainable flag.
            tempBubble.SchedulePop(delayPop, tempBubble.isChainable);
        }
    }
}
