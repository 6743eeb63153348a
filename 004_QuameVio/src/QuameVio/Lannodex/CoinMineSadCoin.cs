/*
 * Animates a pooled bag coin that springs out of its bag and collects itself once the drop ends.
 * Taps are ignored while it drops, and the drop coroutine calls CallTapEvent itself at the end.
 * While spawned, the coin passes itself to OnLevelChanged on the level preload event, so its owner
 * can credit it before the scene changes. Despawning unsubscribes and clears that callback, so a
 * reused coin carries no old handler.
 */
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex {
	public class CoinMineSadCoin : CoinMineCoin, IPlacematRepositionable {
		[SerializeField]
		AnimationCurve m_bounceCurve;

		[SerializeField]
		float m_bounceScaler;

		[SerializeField]
		float m_scalerVariation;

		[SerializeField]
		Vector2 m_speedVariation;

		bool dropping;
		public Action<CoinMineCoin> OnLevelChanged;

		Transform IPlacematRepositionable.transform => transform;

		void CallOnLevelChanged() => OnLevelChanged?.Invoke(this);

		public override void OnSpawn() {
			base.OnSpawn();
			LoadingScreen.PreLoadLevelEvent += CallOnLevelChanged;
		}

		public override void OnDespawn() {
			base.OnDespawn();
			OnLevelChanged = null;
			LoadingScreen.PreLoadLevelEvent -= CallOnLevelChanged;
		}

		public override void CallTapEvent() {
			if (dropping == false) {
				base.CallTapEvent();
			}
		}

		public void DropFromBag(Rect bounds) {
			StartCoroutine(DropFromBagCoroutine(bounds: bounds));
		}

		IEnumerator DropFromBagCoroutine(Rect bounds) {
			// Speed and bounce size are divided by the parent's scale so the local-space motion
			// looks the same at any parent scale.
			float parentScale = transform.parent.lossyScale.magnitude;

			var initPos = transform.localPosition;
			float endTime = Random.Range(0.5f, 1.2f);
			float scaler = m_bounceScaler + m_scalerVariation * Random.Range(-1f, 1f);
			scaler /= parentScale;
			Vector3 velocity = new Vector3(
				m_speedVariation.x * Random.Range(-1f, 1f),
				m_speedVariation.y * Random.Range(-1f, 1f),
				0
			);
			velocity /= parentScale;

			dropping = true;
			var pMain = m_trail.main;
			pMain.simulationSpace = ParticleSystemSimulationSpace.Custom;
			pMain.customSimulationSpace = transform.parent;
			m_trail.Play();
			// The loop ends at 90% of the random duration, so the coin settles before the curve's
			// end.
			for (float t = 0; t < endTime; t += Time.deltaTime) {
				if (t / endTime > 0.9f) {
					break;
				}

				SetPositionBasedOnCurve(initPos: initPos, time: t, ratio: t / endTime, scaler: scaler, velocity: velocity);
				yield return null;
			}

			dropping = false;
			m_trail.Stop();
			pMain.simulationSpace = ParticleSystemSimulationSpace.World;

			CallTapEvent();
		}

		void SetPositionBasedOnCurve(Vector3 initPos, float time, float ratio, float scaler, Vector3 velocity) {
			// Subtracting the curve's value at 0 makes the offset start at zero.
			float distance = (m_bounceCurve.Evaluate(time: ratio) - m_bounceCurve.Evaluate(time: 0)) * scaler;
			Vector3 position = velocity * time * distance;
			transform.localPosition = initPos + position;
		}
	}
}
