using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Plays its animator's one-shot state: Play shows the object, sets the play trigger, and after
	/// the clip's length raises EndEvent.
	/// </summary>
	public class AnimatorOneShotAnimation : MonoBehaviour, IOneShotAnimation
	{
		[SerializeField]
		private Animator m_animator;

		[SerializeField]
		private string m_playTrigger = "Play";

		[SerializeField]
		private AnimationClip m_clip;

		public event Action<IOneShotAnimation> StartEvent;
		public event Action<IOneShotAnimation> EndEvent;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			gameObject.SetActive(true);
			StopAllCoroutines();
			StartCoroutine(PlayRoutine());
		}

		private IEnumerator PlayRoutine()
		{
			isPlaying = true;
			if (StartEvent != null)
			{
				StartEvent(this);
			}

			if (m_animator != null)
			{
				m_animator.SetTrigger(m_playTrigger);
			}

			yield return new WaitForSeconds(m_clip != null ? m_clip.length : 0f);
			isPlaying = false;
			if (EndEvent != null)
			{
				EndEvent(this);
			}
		}
	}
}
