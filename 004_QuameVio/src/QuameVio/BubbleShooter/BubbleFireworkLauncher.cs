using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// After a win, sends every shot left in the queue up from the firework spawn point as a
	/// bursting firework. The shot count itself is not changed.
	/// </summary>
	public class BubbleFireworkLauncher : MonoBehaviour
	{
		[SerializeField]
		private float m_launchInterval = 0.15f;
		[SerializeField]
		private float m_flightDuration = 0.6f;
		[SerializeField]
		private float m_flightHeight = 5f;

		private BubbleQueue m_bubbleQueue;

		public event Action BubbleFireworkStartEvent;

		public bool isPlaying { get; private set; }

		public void Init(IBoard board, BubbleQueue bubbleQueue)
		{
			m_bubbleQueue = bubbleQueue;
			isPlaying = false;
		}

		public void Finish()
		{
			// Also stops fireworks in flight, which then never pop and are not removed from the
			// queue.
			StopAllCoroutines();
			isPlaying = false;
		}

		public void Launch()
		{
			// Calls while a launch runs are ignored.
			if (!isPlaying && m_bubbleQueue != null)
			{
				StartCoroutine(LaunchRoutine());
			}
		}

		private IEnumerator LaunchRoutine()
		{
			isPlaying = true;
			if (BubbleFireworkStartEvent != null)
			{
				BubbleFireworkStartEvent();
			}

			var launched = new HashSet<IBubble>();
			// bubbleCount can exceed the bubbles present, so missing ones are generated as the
			// loop goes.
			while (launched.Count < m_bubbleQueue.bubbleCount)
			{
				// Launched bubbles stay in the array until their burst removes them, so the set
				// skips them.
				IBubble firework = Array.Find(m_bubbleQueue.bubbles, bubble => !launched.Contains(bubble));
				if (firework == null)
				{
					// The loop stops when the queue can make no more bubbles.
					if (!m_bubbleQueue.GenerateNextBubble())
					{
						break;
					}
					continue;
				}
				launched.Add(firework);
				firework.gameObject.SetActive(true);
				StartCoroutine(FlyAndBurst(firework));
				yield return new WaitForSeconds(m_launchInterval);
			}

			// Waits one flight after the last launch. The final pops may still be running when
			// isPlaying turns false.
			yield return new WaitForSeconds(m_flightDuration);
			isPlaying = false;
		}

		private IEnumerator FlyAndBurst(IBubble firework)
		{
			Transform fireworkTransform = firework.gameObject.transform;
			Vector3 start = m_bubbleQueue.bubbleFireworkSpawnPoint != null ? m_bubbleQueue.bubbleFireworkSpawnPoint.position : fireworkTransform.position;
			// The target is up to 2 units to either side and 60–100% of the flight height up.
			Vector3 target = start + new Vector3(UnityEngine.Random.Range(-2f, 2f), m_flightHeight * UnityEngine.Random.Range(0.6f, 1f), 0f);
			for (float elapsedTime = 0f; elapsedTime < m_flightDuration; elapsedTime += Time.deltaTime)
			{
				// The loop ends before elapsedTime reaches the duration, so the last frame can
				// stop just short of the target.
				fireworkTransform.position = Vector3.Lerp(start, target, Interpolate.EaseOutQuad(0f, 1f, elapsedTime, m_flightDuration));
				yield return null;
			}
			// The handler is subscribed before Pop so an end raised during Pop is still caught.
			firework.PopEndEvent += OnFireworkBurst;
			firework.Pop();
		}

		private void OnFireworkBurst(IBubble firework)
		{
			// The handler is unsubscribed before removal so each firework is removed once.
			firework.PopEndEvent -= OnFireworkBurst;
			m_bubbleQueue.RemoveBubble(firework);
		}
	}
}
