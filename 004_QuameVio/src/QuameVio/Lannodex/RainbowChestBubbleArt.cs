/*
 * Plays idle animations on a pooled chest art through Spine. OnSpawn starts the default idle on a
 * loop and subscribes to the track's Complete event. Each time that event fires, the handler
 * queues one more idle that is either the default or, about one time in four, the alternate.
 * OnDespawn removes the subscription.
 */
using Spine.Unity;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class RainbowChestBubbleArt : BubbleArtPoolable
    {
        [SerializeField]
        private SkeletonAnimation m_rainbowChestAnimation;

        [SerializeField]
        private string m_defaultIdleAnimation = "idle1";

        [SerializeField]
        private string m_alternateIdleAnimation = "idle2";

        public override void OnSpawn()
        {
            base.OnSpawn();

            if (m_rainbowChestAnimation)
            {
                m_rainbowChestAnimation.AnimationState.SetAnimation(0, m_defaultIdleAnimation, true);
                m_rainbowChestAnimation.AnimationState.Complete += AnimationStateOnComplete;
            }
        }

        /// <summary>
        /// Unsubscribing here matters because OnSpawn adds the handler on every spawn. Without
        /// this, each reuse from the pool would add one more handler.
        /// </summary>
        public override void OnDespawn()
        {
            base.OnDespawn();

            if (m_rainbowChestAnimation)
            {
                m_rainbowChestAnimation.AnimationState.Complete -= AnimationStateOnComplete;
            }
        }

        private void AnimationStateOnComplete(Spine.TrackEntry trackentry)
        {
            // Random.Range with int bounds returns 0 to 3, so 0 (one chance in four) picks the
            // alternate idle and 1 to 3 pick the default. The chosen idle is queued once, without
            // looping, on track 0.
            int randomTrack = Random.Range(0, 4);
            m_rainbowChestAnimation.AnimationState.AddAnimation(0, randomTrack != 0 ? m_defaultIdleAnimation : m_alternateIdleAnimation, false, 0);
        }
    }
}
