/*
 * PlayMaker action that asks the boss shooter's BossAnimationLoader to load one of two boss
 * animations, chosen by hasRainbowChest. It finishes only when the loader's callback runs. A
 * missing boss shooter or loader logs an error and finishes the action at once.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterBossInstantiateAnim : BubbleShooter.BubbleShooterAction 
    {
        private BossBubbleShooter bossShooter;

        public override void OnEnter()
        {
            base.OnEnter();
            bossShooter = bubbleShooter as BossBubbleShooter;
            if (bossShooter == null)
            {
                LogIt.Error("BubbleShooterBossInstantiateAnim", "Could not find a BossBubbleShooter");
                Finish();
                return;
            }

	        if (bossShooter.bossAnimationLoader == null)
	        {
	            LogIt.Error(this, "null bossAnimationLoader");
	            Finish();
	            return;
	        }

	        else
	        {
		        if (bossShooter.hasRainbowChest)
				{
		            bossShooter.bossAnimationLoader.LoadBossAnimation(HandleBossAnimationLoaded, BossAnimationLoader.Boss.Gargamel);				
		        }	
		        else
		        {
		            bossShooter.bossAnimationLoader.LoadBossAnimation(HandleBossAnimationLoaded, BossAnimationLoader.Boss.Azrael);	
		        }  
            }      
        }

        /// <summary>
        /// Called from the loader's coroutine, possibly frames after OnEnter. Both checks only log,
        /// so the action finishes even when loading failed.
        /// </summary>
        private void HandleBossAnimationLoaded(BossAnimationController bossAnim)
        {
            if (bossAnim == null)
            {
                LogIt.Error("BubbleShooterBossInstantiateAnim", "Error instantiating bossAnim");
            }

            if (bossShooter.BossAnimController == null)
            {
                LogIt.Error(this, "null BossAnimController");
            }
            Finish();
        }
    }
}
