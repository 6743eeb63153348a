/*
 * PlayMaker action that finds a BossAnimationController in the scene, plays its death animation
 * and finishes in the same frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterBossDeathAnim : BubbleShooter.BubbleShooterAction 
    {
        public override void OnEnter()
        {
            base.OnEnter();
            BossAnimationController bossAnim = GameObject.FindObjectOfType<BossAnimationController>();
            bossAnim.Die();
            Finish();
        }
    }
}
