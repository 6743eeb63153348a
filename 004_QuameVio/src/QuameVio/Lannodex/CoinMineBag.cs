/*
 * Sets the configured animator parameter when tapped, then notifies the handler registered by
 * Init, passing this bag.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class CoinMineBag : MonoBehaviour
	{
		event Action<CoinMineBag> OnTapEvent;

		[SerializeField]
		private Animator m_animator;

		[SerializeField]
		private string m_animatorTrigger = "Pop";

		public void CallTapEvent()
		{
			m_animator.SetBool(m_animatorTrigger, true);

			if (OnTapEvent != null)
			{
				OnTapEvent.Invoke(this);
			}

		}

		public void Init(Action<CoinMineBag> onTap)
		{
			// Assignment replaces any earlier handler rather than adding another.
			OnTapEvent = onTap;
		}
	}

}
