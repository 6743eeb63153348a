using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A one-shot animation: Play sets the animator's play trigger, and the animation ends after its
    /// duration.
    /// </summary>
    public class AnimatorOneShotAnimation : MonoBehaviour, IOneShotAnimation
    {
        public event Action<IOneShotAnimation> StartEvent;
        public event Action<IOneShotAnimation> EndEvent;

        [SerializeField]
        private string m_playTrigger = "Play";
        [SerializeField]
        private float m_duration = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // The object is activated first because coroutines cannot start on an inactive object.
            gameObject.SetActive(true);
            Animator animator = GetComponent<Animator>();
            if (animator)
            {
                animator.SetTrigger(m_playTrigger);
            }
            // Each Play starts its own routine. An earlier routine still ends, sets isPlaying
            // false and raises EndEvent.
            StartCoroutine(PlayRoutine());
        }

        private IEnumerator PlayRoutine()
        {
            isPlaying = true;
            StartEvent?.Invoke(this);
            // The end is timed, not tied to the animator state. The object stays active
            // afterwards.
            yield return new WaitForSeconds(m_duration);
            isPlaying = false;
            EndEvent?.Invoke(this);
        }
    }
}
