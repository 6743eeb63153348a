/*
 * PlayMaker action that scans the board's cells for freeze-ball bubbles when entered. It plays the
 * boss cast animation once before the first one, then starts each freeze ball's own cast
 * animation. m_freezeBallsCount counts the balls started, and each ball's completion event
 * decrements it. The action finishes when the count reaches zero, or at once if the board holds no
 * freeze balls.
 */
using QuameVio.BubbleShooter;
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterBossOnSegmentLoaded : BubbleShooter.BubbleShooterAction 
    {
        private int m_freezeBallsCount;

        #region Unity lifecycle
        public override void OnEnter()
        {
            base.OnEnter();
            StartCoroutine(CastFreezeBalls());         
        }
        #endregion

        private IEnumerator CastFreezeBalls()
        {
            // Makes the boss cast play only once, before the first freeze ball found.
            bool bossCastAnimationComplete = false;

            if (bubbleShooter == null || bubbleShooter.Board == null)
            {
                LogIt.Error(this, "null bubbleShooter or board");
                yield break;
            }
            IBubble[] allBubbles = bubbleShooter.Board.cells; 

            if (allBubbles == null)
            {
                LogIt.Error(this, "null allBubbles");
                yield break;
            }

            m_freezeBallsCount = 0;
            for(int i = 0; i < allBubbles.Length; i ++)
            {
                if (allBubbles[i] == null)
                {
                    continue;
                }

                FreezeBallBubble freezeBall = allBubbles[i] as FreezeBallBubble;
                if(freezeBall == null)
                {
                    continue;
                }

                m_freezeBallsCount ++;

                if (bossCastAnimationComplete == false)
                {
                    bossCastAnimationComplete = true;
                    BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
                    if (bossShooter != null && bossShooter.BossAnimController != null && m_freezeBallsCount > 0)
                    {                        
                        bossShooter.BossAnimController.Cast();
                        // Only the first ball waits this second before its cast starts. Later
                        // balls start without waiting.
                        yield return new WaitForSeconds(1f);                        
                    }
                }

                freezeBall.CastAnimationCompleted += CastAnimationCompleteForFreezeBall;
                freezeBall.PlayCastAnimation();
            }

            if (m_freezeBallsCount == 0)
            {
                Finish();
            }
        }
        
        private void CastAnimationCompleteForFreezeBall(IBubble bubble)
        {
            FreezeBallBubble freezeBall = bubble as FreezeBallBubble;
            if (freezeBall != null)
            {
                // Unsubscribing means a later cast on the same ball does not call back into this
                // action.
                freezeBall.CastAnimationCompleted -= CastAnimationCompleteForFreezeBall;
            }
            m_freezeBallsCount--;
            if (m_freezeBallsCount == 0)
            {
                Finish();
            }
        }
    }
}
