using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The bubbles waiting to be shot, on the launcher. bubbleCount is the number of shots left,
	/// queued bubbles included; the queue shows up to size of them, one per spawn point, the first
	/// being the active bubble. New bubbles take the level's starting colors first, then colors
	/// picked by weight among those still on the board.
	/// </summary>
	public class BubbleQueue : MonoBehaviour
	{
		[SerializeField]
		private BubbleDatabase m_bubbleDatabase;
		[SerializeField]
		private Transform[] m_spawnPoints;
		[SerializeField]
		private Transform m_bubbleFireworkSpawnPoint;
		[SerializeField]
		private Animator m_bubbleQueueAnimator;
		[SerializeField]
		private int m_lowBubbleCount = 5;
		[SerializeField]
		private float m_repositionDuration = 0.2f;

		private readonly List<IBubble> m_bubbles = new List<IBubble>();
		private IBoard m_board;
		private List<BubbleColorMask> m_startingBubbles = new List<BubbleColorMask>();
		private ColorWeightPair[] m_bubbleWeights = new ColorWeightPair[0];
		private int m_generatedCount;
		private int m_bubbleCount;
		private bool m_hasBeenLow;
		private Coroutine m_repositionRoutine;

		public event Action<IBubble> BubbleAddedEvent;
		public event Action BubbleSwapEvent;
		/// <summary>
		/// The new count, and whether the count had already fallen to the low mark before.
		/// </summary>
		public event Action<int, bool> BubbleCountChangeEvent;

		public Animator bubbleQueueAnimator { get { return m_bubbleQueueAnimator; } }

		public Transform bubbleFireworkSpawnPoint { get { return m_bubbleFireworkSpawnPoint; } }

		public bool isAnimating { get; private set; }

		public bool swappingEnabled { get; set; }

		public int size { get { return m_spawnPoints != null ? m_spawnPoints.Length : 0; } }

		public IBubble[] bubbles { get { return m_bubbles.ToArray(); } }

		public IBubble activeBubble { get { return m_bubbles.Count > 0 ? m_bubbles[0] : null; } }

		public int bubbleCount
		{
			get { return m_bubbleCount; }
			set
			{
				m_bubbleCount = value;
				if (BubbleCountChangeEvent != null)
				{
					BubbleCountChangeEvent(m_bubbleCount, m_hasBeenLow);
				}
				m_hasBeenLow |= m_bubbleCount <= m_lowBubbleCount;
			}
		}

		public void Init(IBoard board)
		{
			Finish();
			m_board = board;
			m_generatedCount = 0;
			m_bubbleCount = 0;
			m_hasBeenLow = false;
		}

		public void Finish()
		{
			if (m_repositionRoutine != null)
			{
				StopCoroutine(m_repositionRoutine);
			}
			isAnimating = false;
			foreach (IBubble bubble in m_bubbles)
			{
				PoolManager.PoolObject(bubble.gameObject);
			}
			m_bubbles.Clear();
		}

		public void SetStartingBubbles(List<BubbleColorMask> startingBubbles)
		{
			m_startingBubbles = startingBubbles ?? new List<BubbleColorMask>();
		}

		public void SetBubbleWeights(ColorWeightPair[] bubbleWeights)
		{
			m_bubbleWeights = bubbleWeights ?? new ColorWeightPair[0];
		}

		/// <summary>
		/// Takes the active bubble off the queue for a shot: one shot less, and the queue refills.
		/// </summary>
		public IBubble Dequeue()
		{
			IBubble bubble = activeBubble;
			if (bubble == null)
			{
				return null;
			}

			m_bubbles.RemoveAt(0);
			bubble.gameObject.transform.SetParent(null, true);
			bubbleCount--;
			while (m_bubbles.Count < size && m_bubbles.Count < bubbleCount && GenerateNextBubble())
			{
			}
			Reposition();
			return bubble;
		}

		/// <summary>
		/// Adds a bubble of the next color at the back of the queue; false when none could be made.
		/// </summary>
		public bool GenerateNextBubble()
		{
			BubbleColorMask color = BubbleColorMask.colorless;
			if (m_generatedCount < m_startingBubbles.Count)
			{
				color = m_startingBubbles[m_generatedCount];
			}
			m_generatedCount++;
			if (!color.HasColor())
			{
				color = PickWeightedColor();
			}

			IBubble bubble = CreateBubble((int)Bubble.Type.Colored);
			if (bubble == null)
			{
				return false;
			}

			bubble.bubbleColorMask = color;
			m_bubbles.Add(bubble);
			bubble.gameObject.transform.position = GetPositionOfSpawnPoint(Mathf.Min(m_bubbles.Count, size) - 1);
			if (BubbleAddedEvent != null)
			{
				BubbleAddedEvent(bubble);
			}
			return true;
		}

		/// <summary>
		/// Puts a bubble of the type in front, as the active bubble. The shot count is left to the
		/// caller.
		/// </summary>
		public IBubble InsertBubbleInQueue(int bubbleType)
		{
			IBubble bubble = CreateBubble(bubbleType);
			if (bubble == null)
			{
				return null;
			}

			m_bubbles.Insert(0, bubble);
			bubble.gameObject.transform.position = GetPositionOfSpawnPoint(0);
			if (BubbleAddedEvent != null)
			{
				BubbleAddedEvent(bubble);
			}
			return bubble;
		}

		/// <summary>
		/// Takes the bubble off the queue and back to the pool; the shot count is left to the caller.
		/// </summary>
		public void RemoveBubble(IBubble bubble)
		{
			if (bubble != null && m_bubbles.Remove(bubble))
			{
				PoolManager.PoolObject(bubble.gameObject);
			}
		}

		/// <summary>
		/// World position of a spawn point; zero when there is no such point.
		/// </summary>
		public Vector3 GetPositionOfSpawnPoint(int index)
		{
			return index >= 0 && index < size && m_spawnPoints[index] != null ? m_spawnPoints[index].position : Vector3.zero;
		}

		/// <summary>
		/// Moves each shown bubble to its spawn point; bubbles past the last point wait hidden.
		/// </summary>
		public void Reposition()
		{
			if (m_repositionRoutine != null)
			{
				StopCoroutine(m_repositionRoutine);
			}
			m_repositionRoutine = StartCoroutine(RepositionRoutine());
		}

		private IEnumerator RepositionRoutine()
		{
			isAnimating = true;
			var bubbles = new List<IBubble>(m_bubbles);
			var startPositions = new List<Vector3>();
			for (int i = 0; i < bubbles.Count; i++)
			{
				bubbles[i].gameObject.SetActive(i < size);
				startPositions.Add(bubbles[i].gameObject.transform.position);
			}

			for (float elapsedTime = 0f; ; elapsedTime += Time.deltaTime)
			{
				float t = m_repositionDuration > 0f ? Mathf.Clamp01(elapsedTime / m_repositionDuration) : 1f;
				for (int i = 0; i < bubbles.Count && i < size; i++)
				{
					if (bubbles[i].gameObject != null)
					{
						bubbles[i].gameObject.transform.position = Vector3.Lerp(startPositions[i], GetPositionOfSpawnPoint(i), t);
					}
				}
				if (t >= 1f)
				{
					break;
				}
				yield return null;
			}

			isAnimating = false;
			m_repositionRoutine = null;
		}

		private void Update()
		{
			// A tap on the active or the next bubble swaps the two.
			Vector3 tapPosition;
			if (!swappingEnabled || isAnimating || m_bubbles.Count < 2 || m_board == null || !MouseInput.GetMouseUp(out tapPosition))
			{
				return;
			}

			float reach = m_board.cellRadius * 2f;
			if (Vector2.Distance(tapPosition, GetPositionOfSpawnPoint(0)) > reach && Vector2.Distance(tapPosition, GetPositionOfSpawnPoint(1)) > reach)
			{
				return;
			}

			IBubble first = m_bubbles[0];
			m_bubbles[0] = m_bubbles[1];
			m_bubbles[1] = first;
			Reposition();
			if (BubbleSwapEvent != null)
			{
				BubbleSwapEvent();
			}
		}

		private IBubble CreateBubble(int bubbleType)
		{
			GameObject prefab = m_bubbleDatabase != null ? m_bubbleDatabase.GetBubblePrefab(bubbleType) : null;
			if (prefab == null)
			{
				LogIt.Error(this, "No bubble prefab for bubble type " + bubbleType);
				return null;
			}

			GameObject instance = PoolManager.GetInstance(prefab);
			instance.transform.SetParent(transform, true);
			IBubble bubble = instance.GetComponent<IBubble>();
			bubble.board = m_board;
			bubble.bubbleType = bubbleType;
			return bubble;
		}

		/// <summary>
		/// Weighted pick among the colors still on the board, else among the level's colors, else
		/// among all weighted colors.
		/// </summary>
		private BubbleColorMask PickWeightedColor()
		{
			BubbleColorMask[] filters =
			{
				m_board != null ? m_board.GetBubbleColorsOnBoard() : BubbleColorMask.colorless,
				m_board != null ? m_board.levelBubbleColors : BubbleColorMask.colorless,
				(BubbleColorMask)~0
			};

			foreach (BubbleColorMask filter in filters)
			{
				float totalWeight = 0f;
				foreach (ColorWeightPair pair in m_bubbleWeights)
				{
					if (pair.weight > 0f && filter.HasAtLeastOneColor(pair.color))
					{
						totalWeight += pair.weight;
					}
				}
				if (totalWeight <= 0f)
				{
					continue;
				}

				float pick = UnityEngine.Random.Range(0f, totalWeight);
				BubbleColorMask picked = BubbleColorMask.colorless;
				foreach (ColorWeightPair pair in m_bubbleWeights)
				{
					if (pair.weight > 0f && filter.HasAtLeastOneColor(pair.color))
					{
						picked = pair.color;
						if ((pick -= pair.weight) < 0f)
						{
							break;
						}
					}
				}
				return picked;
			}
			// A level without any weight still gets a playable color.
			return BubbleColorMask.red;
		}
	}
}
