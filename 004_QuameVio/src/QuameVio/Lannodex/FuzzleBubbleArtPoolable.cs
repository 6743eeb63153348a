/*
 * Drives the Spine animation on a pooled fuzzle bubble's art. While idling, it chains non-looping
 * idle clips and picks the next one at random whenever a clip completes. PlayFreeAnimation
 * switches to a one-shot free clip followed by a looping one, with an optional sound. The art can
 * also be lifted to other render layers, and the layers captured at spawn are restored on despawn.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class FuzzleBubbleArtPoolable : BubbleArtPoolable
    {
        [SerializeField]
        private string m_defaultIdleAnimation = "idle1";
        [SerializeField]
        private string m_alternateIdleAnimation1 = "idle2";
        [SerializeField]
        private string m_alternateIdleAnimation2 = "idle3";
        [SerializeField]
        private string m_freeAnimation = "free";
        [SerializeField]
        private string m_freeAnimationLoop = "free";

        [SerializeField]
        private float m_freeSfxVolume = 1f;

        /// <summary>
        /// Together with the next flag, this picks what AnimationStateOnComplete does; when both
        /// are false (after despawn, or once the free loop starts), completions are ignored.
        /// </summary>
        private bool m_isIdling = true;
        private bool m_isPlayingFreeInitialFreeAnimation = false;

        /// <summary>
        /// Captured in OnSpawn so that ResetLayer can undo SetToUIForeground or
        /// SetToBoardForeground.
        /// </summary>
        private int m_originalLayer;
        private int m_originalSortingLayer;

        [SerializeField]
        private Spine.Unity.SkeletonAnimation m_animation;
        [SerializeField]
        private MeshRenderer m_meshRenderer;
        [SerializeField]
        private AudioClip m_freeSfx;

        public override void OnSpawn()
        {
            base.OnSpawn();

            m_isIdling = true;
            m_isPlayingFreeInitialFreeAnimation = false;
            
            m_originalLayer = m_meshRenderer.gameObject.layer;
            m_originalSortingLayer = m_meshRenderer.sortingLayerID;
            
            if(m_animation)
            {
                m_animation.AnimationState.ClearTracks();
                Spine.TrackEntry trackEntry = m_animation.AnimationState.SetAnimation(0, m_defaultIdleAnimation, false);
                // Starts at a random time within the first clip, so separate instances don't idle
                // in step.
                trackEntry.trackTime = UnityEngine.Random.Range(0, trackEntry.Animation.duration);
                // Paired with the unsubscribe in OnDespawn; without it, a pooled instance would
                // add the handler again on every spawn and run it several times per completion.
                m_animation.AnimationState.Complete += AnimationStateOnComplete;
            }
        }
        
        public override void OnDespawn()
        {
            base.OnDespawn();
            
            m_isIdling = false;
            m_isPlayingFreeInitialFreeAnimation = false;
            
            ResetLayer();
            
            if(m_animation)
            {
                m_animation.AnimationState.ClearTracks();
                m_animation.AnimationState.Complete -= AnimationStateOnComplete;
            }
        }

        private void AnimationStateOnComplete(Spine.TrackEntry trackentry)
        {
            if (m_isIdling)
            {
                string selectedAnimation = m_defaultIdleAnimation;
                m_animation.AnimationState.ClearTracks();

                // include the default animation in the mix
                int randomValue    = Random.Range (0, 4);
                if (randomValue == 0)
                {
                    int alternateRandomValue = Random.Range(0, 2);
                    selectedAnimation = alternateRandomValue != 0 ? m_alternateIdleAnimation2 : m_alternateIdleAnimation1;
                }

                m_animation.AnimationState.SetAnimation (0, selectedAnimation, false);
            }
            else if (m_isPlayingFreeInitialFreeAnimation)
            {
                // Cleared before the loop starts, so later completions of the looping clip match
                // neither branch and it keeps running.
                m_isPlayingFreeInitialFreeAnimation = false;
                
                m_animation.AnimationState.ClearTracks();
                m_animation.AnimationState.SetAnimation (0, m_freeAnimationLoop, true);
            }
        }

        public void PlayFreeAnimation()
        {
            m_isIdling = false;
            m_isPlayingFreeInitialFreeAnimation = true;
            
            m_animation.AnimationState.ClearTracks();
            m_animation.AnimationState.SetAnimation (0, m_freeAnimation, false);

            if (m_freeSfx)
            {
                AudioManager.instance.PlaySoundEffect(m_freeSfx, m_freeSfxVolume);
            }
        }

        public void SetToUIForeground()
        {
            // Moves the renderer's object to layer 5 and the OnTop sorting layer; ResetLayer
            // restores both.
            m_meshRenderer.gameObject.layer = 5;
            m_meshRenderer.sortingLayerName = "OnTop";
        }

        public void SetToBoardForeground()
        {
            // Changes only the sorting layer; the object's layer stays as it was.
            m_meshRenderer.sortingLayerName = "BoardForeground";
        }

        public void ResetLayer()
        {
            m_meshRenderer.gameObject.layer = m_originalLayer;
            m_meshRenderer.sortingLayerID = m_originalSortingLayer;
        }
    }
}
