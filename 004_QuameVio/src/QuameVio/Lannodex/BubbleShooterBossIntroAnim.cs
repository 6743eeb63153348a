/*
 * PlayMaker action that polls on each update until the boss shooter exposes a BossAnimController,
 * then plays its intro animation and finishes. Until then it stays active and retries every frame.
 * Exceptions are logged instead of thrown, so an error leaves the action running and retrying.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterBossIntroAnim : BubbleShooter.BubbleShooterAction 
    {
        #region Unity lifecycle
        public override void OnUpdate()
        {
            try
            {
                base.OnUpdate();
                BossAnimationController bossAnim = GetBossAnim();
                if (bossAnim != null)
                {
                    bossAnim.Intro();
                    Finish();
                }
            }
            catch (System.Exception e)
            {
                LogIt.Error(this, "OnUpdate received " + e + ": " + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns null both when the shooter is not a BossBubbleShooter and when its controller is
        /// not set yet. OnUpdate treats either case as a reason to try again next frame.
        /// </summary>
        private BossAnimationController GetBossAnim()
        {
            try
            {
                BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
                if (bossShooter == null)
                {
                    LogIt.Error(this, "null bossShooter");
                    return null;
                }

                return bossShooter.BossAnimController;
            }
            catch (System.Exception e)
            {
                LogIt.Error(this, "GetBossAnim received " + e + ": " + e.Message);
                return null;
            }
        }
	}
}
