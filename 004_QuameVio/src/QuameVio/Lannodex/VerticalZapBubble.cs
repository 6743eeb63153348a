/*
 * Implements a bubble that, when activated, schedules pops in a narrow column over the nine rows
 * below its own row, with the delay and a screen shake stepped per row, and then pops itself. Its
 * targets get this bubble's per-pop VFX and are marked as destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class VerticalZapBubble : BaseBubble
    {
        /// <summary>
        /// With the default delays, row offset i pops at 0.1 + i × 0.1 seconds, which runs from 0.2
        /// for the nearest row to 1.0 for the ninth.
        /// </summary>
        [SerializeField]
        private float m_initialActivationDelay = 0.1f;
        [SerializeField]
        private float m_perBubblePopDelay = 0.1f;

        [SerializeField]
        private GameObject m_artPrefab;
        [SerializeField]
        private GameObject m_perBubblePopVFXPrefab;

        [Header("Screenshake")]
        [SerializeField]
        private float m_screenshakeIntensity;
        [SerializeField]
        private float m_perPopScreenshakeIntensity;

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

        public const int AFFECTED_HEIGHT = 9;
        public override void Activate()
        {
            // Rows at an odd offset hit two cells: this column and its neighbor on the side chosen
            // by the parity of this row. Rows at an even offset hit only this column. Starting
            // from row 4, column 3, offset 1 hits row 3 at columns 2 and 3, and offset 2 hits row
            // 2 at column 3.
            int lowerAdjust = (this.row % 2 == 1) ? 1 : -1;
            for (int i = 1; i <= AFFECTED_HEIGHT; ++i)
            {
                int lowerRow = this.row - i;
                float lowerDelay = i * m_perBubblePopDelay;
                if (i % 2 == 1)
                {
                    SchedulePopAtPosition(VectorHex.FromColumnRowCoordinates(this.col + lowerAdjust, lowerRow),
                        m_initialActivationDelay + lowerDelay);
                    SchedulePopAtPosition(VectorHex.FromColumnRowCoordinates(this.col, lowerRow),
                        m_initialActivationDelay + lowerDelay);
                    // Rows with two target cells shake at twice the per-pop intensity.
                    ScreenShake.Screenshake(m_perPopScreenshakeIntensity * 2, m_initialActivationDelay + lowerDelay);
                }
                else
                {
                    SchedulePopAtPosition(VectorHex.FromColumnRowCoordinates(this.col, lowerRow),
                        m_initialActivationDelay + lowerDelay);
                    ScreenShake.Screenshake(m_perPopScreenshakeIntensity, m_initialActivationDelay + lowerDelay);
                }
            }
            // The zap schedules its own pop at 0.05 seconds, before any target row, together with
            // its own shake.
            SchedulePop(0.05f, false);
            ScreenShake.Screenshake(m_screenshakeIntensity, 0.05f);

            base.Activate();
        }

        private void SchedulePopAtPosition(VectorHex position, float delayPop)
        {
            List<IBubble> tempBubbles = board.GetCells(position);

            if (tempBubbles == null || 
                tempBubbles.Count == 0)
                return;

            foreach (IBubble tempBubble in tempBubbles)
            {
                // Poppable bubbles that are already scheduled are left alone, while ghost, magic
                // mirror and prime explode bubbles are popped even though they are not poppable.
                if (tempBubble.isDropped || tempBubble.isPopped)
                    continue;

                if (tempBubble.isPoppable)
                {
                    if (tempBubble.isScheduledToPop)
                        continue;

                    ModifyPopEffectOnBubbleAndPop(tempBubble as BaseBubble, delayPop);
                }
                else if (tempBubble is GhostBubble)
                {
                    // An invisible ghost ends the scan of the whole cell, so bubbles listed after
                    // it in that cell are not popped.
                    if (((GhostBubble)tempBubble).IsInvisible)
                        break;

                    ModifyPopEffectOnBubbleAndPop(tempBubble as BaseBubble, delayPop);
                }
                else if(tempBubble is LannodexMagicMirrorBubble)
                {
                    ModifyPopEffectOnBubbleAndPop(tempBubble as BaseBubble, delayPop);
                }
                else if(tempBubble is PrimeExplodeBubble)
                {
                    if (tempBubble.isPopped == false)
                    {
                        ModifyPopEffectOnBubbleAndPop(tempBubble as BaseBubble, delayPop);
                    }
                }
            }
        }

        private void ModifyPopEffectOnBubbleAndPop(BaseBubble tempBubble, float delayPop)
        {
            // Other vertical zap bubbles are not popped through this method.
            if (tempBubble is VerticalZapBubble)
                return;

            tempBubble.OverridePopEffectPrefab = m_perBubblePopVFXPrefab;
            tempBubble.wasPoppedBy = PopCondition.Destroyed;
            tempBubble.SchedulePop(delayPop, tempBubble.isChainable);
        }
    }
}
