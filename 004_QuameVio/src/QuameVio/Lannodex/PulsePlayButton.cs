/*
 * Lets any code start the pulse animation on every enabled PulsePlayButton at once through the
 * static Pulse method. Each instance adds DoPulse to a shared static delegate while enabled. On
 * disable it removes DoPulse and fires the off trigger.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class PulsePlayButton : MonoBehaviour
	{
		[SerializeField]
		private Animator m_pulseAnimation;
		[SerializeField]
		private string m_animationOnName = "PulseOn";
		[SerializeField]
		private string m_animationOffName = "PulseOff";

		/// <summary>
		/// Starts as NoOp, which is never removed, so Invoke never meets a null delegate even when
		/// no button is enabled.
		/// </summary>
		private static System.Action PulseEvent = NoOp;

		private static void NoOp()
		{
		}

		public static void Pulse()
		{
			PulseEvent.Invoke();
		}

		private void OnEnable()
		{
			PulseEvent += DoPulse;
		}

		private void OnDisable()
		{
			PulseEvent -= DoPulse;

			StopPulse();
		}

		private void DoPulse()
		{
			if (m_pulseAnimation.isActiveAndEnabled)
			{
				m_pulseAnimation.SetTrigger(m_animationOnName);
			}
		}

		private void StopPulse()
		{
			if (m_pulseAnimation.isActiveAndEnabled)
			{
				m_pulseAnimation.SetTrigger(m_animationOffName);
			}
		}
	}
}
