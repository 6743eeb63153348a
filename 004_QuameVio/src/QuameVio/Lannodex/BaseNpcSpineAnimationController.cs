/*
 * Plays Spine clips on track 0 of an animation state that a subclass supplies. Hit, miss, super
 * and win play a one-shot clip, then queue a loop of the first idle clip. Lose and
 * PlaySuperSmurfAnim share one pending clip name and callback, and HandleAnimEnd fires that
 * callback when the clip completes. Separately, a coroutine started on enable waits until the
 * state exists and hooks HandleComplete, which switches between weighted idle clips whenever an
 * idle loop completes. Each clip name is looked up in the skeleton data before it is played.
 */
using System;
using System.Collections;
using UnityEngine;
using Spine;

namespace QuameVio.Lannodex
{
    public abstract class BaseNpcSpineAnimationController : BaseNpcAnimationController
	{
        [SerializeField]
        private IdleClip[] m_idleClips;
        [SerializeField]
        private SometimesClip m_hitClip;
        [SerializeField]
        private SometimesClip m_missClip;
        [SerializeField]
        private string m_superClipName = "Super";
        [SerializeField]
		private string m_loseClipName = "Lose";
        [SerializeField]
        private string m_winClipName;

        /// <summary>
        /// Name and callback of the one clip whose completion is awaited. A new Lose or
        /// PlaySuperSmurfAnim call overwrites both, so only the latest callback fires.
        /// </summary>
        private string m_playingAnimClipName;
        private Action m_animFinishedCallback;
        private Raffle<string> m_idleRaffle;

        /// <summary>
        /// Code here treats either value as possibly null. Bind polls each frame until the state
        /// exists.
        /// </summary>
        protected abstract AnimationState animationState{ get; }
        protected abstract SkeletonData skeletonData { get; }

        void Awake()
        {
            // PlayRandomIdle needs this raffle, and it refills the weights before each pick.
            m_idleRaffle = new Raffle<string>();
        }

        public override void Idle()
        {
            LogIt.Warn("Use animator states, not code to change animations!");
            animationState.SetAnimation(0, m_idleClips[0].name, true);
        }

        public override void Lose(Action finishedCallback = null)
        {
            // On any failure the callback still runs at once, so a caller waiting for the lose
            // clip to end is not left waiting.
            if (animationState == null || string.IsNullOrEmpty(m_loseClipName) || !HasClip(m_loseClipName))
            {
                LogIt.Error("NpcAnimationController", "Null m_loseClipName or missing m_loseClipName");
                if(finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }
            m_playingAnimClipName = m_loseClipName;
            // Removing before adding keeps HandleAnimEnd subscribed only once across repeated
            // calls. Nothing is queued after the lose clip.
            animationState.Complete -= HandleAnimEnd;
            animationState.Complete += HandleAnimEnd;
            m_animFinishedCallback = finishedCallback;
            animationState.SetAnimation(0, m_loseClipName, false);
        }

        public override void Hit()
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            if (animationState !=null && !string.IsNullOrEmpty(m_hitClip.name) && HasClip(m_hitClip.name))
            {
                if (UnityEngine.Random.value <= m_hitClip.chance)
                {
                    animationState.SetAnimation(0, m_hitClip.name, false);
                    // Queued behind the hit clip on the same track, so the character returns to
                    // its first idle loop afterwards.
                    animationState.AddAnimation(0, m_idleClips[0].name, true, 0);
                }
            }
        }

        public override void Miss()
        {
            if (animationState !=null && !string.IsNullOrEmpty(m_missClip.name) && HasClip(m_missClip.name))
            {
                if (UnityEngine.Random.value <= m_missClip.chance)
                {
                    animationState.SetAnimation(0, m_missClip.name, false);
                    animationState.AddAnimation(0, m_idleClips[0].name, true, 0);
                }
            }
        }

        public override void Super()
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            if (animationState == null || string.IsNullOrEmpty(m_superClipName))
            {
                LogIt.Error("NpcAnimationController", "Null m_skeletonAnimation or missing m_superClipName");
                return;
            }

            // A missing super clip is skipped without a log, unlike the null checks above.
            if (!HasClip(m_superClipName))
                return;


            animationState.SetAnimation(0, m_superClipName, false);
            animationState.AddAnimation(0, m_idleClips[0].name, true, 0);
        }

        public override void Win()
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            if (animationState == null || string.IsNullOrEmpty(m_winClipName) || !HasClip(m_winClipName))
            {
                LogIt.Error("NpcAnimationController", "Null m_winClipName or missing m_winClipName");
                return;
            }
            // Emptying track 0 first means the win clip starts from a cleared track, not from
            // whatever was playing.
            animationState.ClearTrack(0);
            animationState.SetAnimation(0, m_winClipName, false);
            animationState.AddAnimation(0, m_idleClips[0].name, true, 0);
        }

        public override void LoopSuperSmurfAnim(string animClipName)
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            if (animationState == null)
            {
                return;
            }

            bool hasClip = HasClip(animClipName);
            if (!hasClip)
            {
                LogIt.Error("SmurfBoard", "Unable to find " + animClipName);
                return;
            }
            // Loops until another clip is set. No callback and no idle follow-up are attached.
            animationState.SetAnimation(0, animClipName, true);
        }

		/// <summary>
		/// Looks the name up in the skeleton's animation list. Returns false when no skeleton data
		/// exists yet.
		/// </summary>
		private bool HasClip(string animClipName)
		{
            if(skeletonData == null)
            {
                return false;
            }
			Spine.Animation anim = skeletonData.FindAnimation(animClipName);
            if (anim == null)
			{
				return false;
			}

			return true;
		}

		public override void PlaySuperSmurfAnim(string animClipName, Action finishedCallback)
		{
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            // Stored before the checks, so even a call that fails replaces any earlier pending
            // name and callback.
            m_playingAnimClipName = animClipName;
            m_animFinishedCallback = finishedCallback;
            if (animationState == null)
            {
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }

			bool hasClip = HasClip(animClipName);
            if (hasClip)
            {
                animationState.Complete -= HandleAnimEnd;
                animationState.Complete += HandleAnimEnd;
                // Clears the track before setting the clip, as Win does.
                animationState.ClearTrack(0);
                animationState.SetAnimation(0, m_playingAnimClipName, false);
            }
            else
            {
                if(finishedCallback != null)
                {
                    finishedCallback();
                }
                LogIt.Error("BaseNpcSpineAnimationController", "PlaySuperSmurfAnim(" + animClipName + ", Action) cannot find clip " + animClipName);
                return;
            }
        }

        void OnEnable()
        {
            // A new Bind starts on each enable, matching the unsubscribe in OnDisable, so
            // HandleComplete is hooked once per enabled period.
            StartCoroutine(Bind());
        }

        IEnumerator Bind()
        {
            // Polls once per frame until the subclass exposes a state.
            while(animationState == null)
            {
                yield return null;
            }

            animationState.Complete += HandleComplete;
        }

        void OnDisable()
        {
            if (animationState != null)
            {
                animationState.Complete -= HandleComplete;
            }
        }

        /// <summary>
        /// Spine raises Complete at the end of every pass of a looping entry, so each pass of an
        /// idle loop is a chance to switch idles.
        /// </summary>
        void HandleComplete(TrackEntry trackEntry)
        {
            if (m_idleClips != null && m_idleClips.Length >= 2 && IsIdleClip(trackEntry))
            {
                PlayRandomIdle();
            }
        }

        void PlayRandomIdle()
        {
            if (m_idleClips == null || m_idleRaffle == null)
            {
                LogIt.Warn("BaseNpcSpineAnimationController", "null m_idleClips or m_idleRaffle");
                return;
            }

            // Weights are rebuilt from the inspector array on every pick, so edited weights take
            // effect on the next pick.
            m_idleRaffle.ClearAllWeights();
            for (int i = 0; i < m_idleClips.Length; i++)
            {
                m_idleRaffle.SetWeight(m_idleClips[i].name, m_idleClips[i].weight);
            }
            string winner = m_idleRaffle.PickWinner();

            // If the winner is already playing, nothing is queued and the current loop continues.
            if (animationState.GetCurrent(0).Animation.name == winner)
            {//same animation, no need to reset it
                return;
            }
            // Queued rather than set, so the switch waits for the current entry instead of cutting
            // it off.
            animationState.AddAnimation(0, winner, true, 0f);
        }

        bool IsIdleClip(TrackEntry trackEntry)
        {
            if (m_idleClips == null)
            {
                LogIt.Warn("BaseNpcSpineAnimationController", "null m_idleClips");
                return false;
            }
            
            // Only names listed in m_idleClips count. Hit, miss and other one-shot clips never
            // trigger an idle switch.
            string clipName = trackEntry.Animation.name;
            if (string.IsNullOrEmpty(clipName))
            {
                return false;
            }

            for (int i = 0; i < m_idleClips.Length; i++)
            {
                if (clipName == m_idleClips[i].name)
                {
                    return true;
                }
            }
            return false;
        }

        void HandleAnimEnd(TrackEntry trackEntry)
		{
            // Other clips that complete meanwhile, such as idle loops, are only logged, and the
            // handler stays attached.
            if (trackEntry.Animation.name == m_playingAnimClipName)
            {
                animationState.Complete -= HandleAnimEnd;
                if (m_animFinishedCallback != null)
                {
                    m_animFinishedCallback();
                }
            }
            else
            {
                LogIt.Log("Got the end of " + trackEntry.Animation.name);
            }
		}
    }
}
