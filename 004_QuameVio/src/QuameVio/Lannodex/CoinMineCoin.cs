/*
 * A pooled coin that flies to a target transform along an animation curve and passes taps to the
 * callback set by Init. The callback is cleared on despawn, so a reused coin does not call its
 * previous owner.
 */
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex {
	public class CoinMineCoin : BasePoolable {
		
		[SerializeField]
		private AnimationCurve m_lerpCurve;
		
		[SerializeField]
		protected ParticleSystem m_trail = default(ParticleSystem);
		
		public CoinMineCoinData Data { get; private set; }
		
		private event Action<CoinMineCoin> OnTapEvent;
        
		public void LerpToTarget(Transform target, Action<CoinMineCoin> onFinished) {
			if (target == null) {
				Debug.LogError("CoinMineCoin.LerpToTarget: null target");
				return;
			}

			StartCoroutine(LerpToTargetCoroutine(target, onFinished));
		}

		private IEnumerator LerpToTargetCoroutine(Transform target, Action<CoinMineCoin> onFinished) {
			var startPos = transform.position;

			var amount = 0f;
			var time = 0f;
			var reached = false;

			// The flight lasts until the time of the curve's last key. Curve values act as Lerp
			// factors, where 0 is the start and 1 is the target, and Vector3.Lerp clamps them to
			// that range.
			var endtime = m_lerpCurve[m_lerpCurve.keys.Length - 1].time;
			
			transform.SetParent(target);
			m_trail.Play();
			
			while (!reached) {
				time += Time.deltaTime;

				// The last frame evaluates the curve at or past its end, so the coin lands on the
				// curve's final value.
				if (time >= endtime) {
					reached = true;
				}

				amount = m_lerpCurve.Evaluate(time);

				// target.position is read again each frame, so a moving target is followed.
				transform.position = Vector3.Lerp(startPos, target.position, amount);

				yield return null;
			}

			m_trail.Stop();
			
			if (onFinished != null) {
				onFinished.Invoke(this);
			}
		}

		public void Init(Action<CoinMineCoin> onTap, CoinMineCoinData data) {
			OnTapEvent = onTap;
			Data = data;
		}
        
		public override void OnDespawn() {
			base.OnDespawn();
			OnTapEvent = null;
		}

		public virtual void CallTapEvent() {
			if (OnTapEvent != null) {
				OnTapEvent(this);
			}
		}
	}
}
