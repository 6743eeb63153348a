/*
 * Super bubble that never lands on the board and pops the objects in a precomputed path list.
 * GetListOfAffectedObjects walks a bouncing path in steps and collects every distinct object the
 * sweeps touch, and a caller stores the result in BubblesToPop. After Activate, each FixedUpdate
 * sweeps a cell-sized circle over the distance moved since the last physics step. The first
 * contact with any listed object ends the flight and schedules all listed bubbles to pop in a
 * staggered order. Ending, by contact or by FinishedTrajectory, also schedules this bubble's own
 * pop. isDone turns true once its pop animation starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class BounceSuperBubble : BaseSuperBubble, IDontLandOnBoard, INotifyWhenShot
	{
		[SerializeField]
		private AudioClip m_launchSfx;
		/// <summary>
		/// Path length limit for GetListOfAffectedObjects, which stops once the distance walked
		/// plus 1 exceeds this value.
		/// </summary>
		private const float SUPER_DISTANCE = 6.0f;
		/// <summary>
		/// Reset to false by OnEnable, OnSpawn and Activate, and set true at the start of
		/// PopAnimationSequence.
		/// </summary>
		public bool isDone { get; private set; }

		[Header("Screenshake")]
		[SerializeField] private float m_screenshakeIntensity;
		[SerializeField] private float m_bubblePopDelay = 0.2f;
		[SerializeField] private float m_perBubbleDelay = 0.02f;

		/// <summary>
		/// True from Activate until End. It gates the sweep in FixedUpdate.
		/// </summary>
		private bool isOn { get; set; }
		private Vector2 m_lastPos;
		private float m_totalDistance;

		/// <summary>
		/// Shared hit buffer for the circle casts, so each cast reports at most five hits and any
		/// beyond that are not seen.
		/// </summary>
		private RaycastHit2D[] m_results = new RaycastHit2D[5];

		/// <summary>
		/// Null or empty means contact never triggers popping, and only FinishedTrajectory ends the
		/// flight.
		/// </summary>
		public List<GameObject> BubblesToPop { get; set; }
		/// <summary>
		/// Objects already handled in this activation, cleared by Activate so each object is
		/// scheduled at most once per flight.
		/// </summary>
		private HashSet<GameObject> m_hitBubbles = new HashSet<GameObject>();
		/// <summary>
		/// Bubbles found under covers that were hit. The list is replaced on spawn, not on
		/// activation.
		/// </summary>
		private List<IBubble> m_excludedBubblesFromPopping = new List<IBubble>();

		public override void Activate()
		{
			AnnounceSuperActivated();
			base.Activate();
			isOn = true;
			isDone = false;
			// Starting the sweep from the current position keeps the first FixedUpdate from
			// casting back to a stale position.
			m_lastPos = transform.position;
			
			m_hitBubbles.Clear();
		}

		public override void OnSpawn()
		{
			base.OnSpawn();
			m_excludedBubblesFromPopping = new List<IBubble>();
			m_totalDistance = 0;
			isOn = isDone = false;
		}

		public void NotifyShot()
		{
			if (m_launchSfx != null)
			{
				AudioManager.instance.PlaySoundEffect(m_launchSfx);
			}
		}

		private void End()
		{
			isOn = false;
			SchedulePop(m_bubblePopDelay);
		}

		/// <summary>
		/// Ends the flight even if no listed object was touched, which also schedules this bubble's
		/// pop.
		/// </summary>
		public void FinishedTrajectory()
		{
			End();
		}
		
		private void FixedUpdate()
		{
			if (isOn)
			{
				// In FixedUpdate Time.deltaTime is the fixed step, so the shake per step is
				// proportional to that step.
				ScreenShake.Screenshake(m_screenshakeIntensity * Time.deltaTime, 0);
				
				Vector2 newPos = transform.position;
				Vector2 directionVector = newPos - m_lastPos;
				Vector2 normalizedDirectionVector = directionVector.normalized;
				float magnitude = directionVector.magnitude;
			
				// Casts from the previous position along the movement for exactly the distance
				// moved, with the layer mask argument limiting which colliders count.
				int numResults = Physics2D.CircleCastNonAlloc(m_lastPos, board.cellRadius, normalizedDirectionVector, m_results, magnitude, 256);
				
				for (int i = 0; i < numResults && i < m_results.Length; i++)
				{
					if (BubblesToPop != null)
					{
						if (BubblesToPop.Contains(m_results[i].transform.gameObject))
						{
							// pop this bubble and all others we can find in range
							StartPoppingBubbles();
							// popping bubbles starts the effect deactivation process, so we can break out of the update loop now.
							return;
						}
					}
				}

				// A second sweep over the same segment on another layer mask, checked the same
				// way.
				numResults = Physics2D.CircleCastNonAlloc(m_lastPos, board.cellRadius, normalizedDirectionVector, m_results, magnitude, 1048576);
				
				for (int i = 0; i < numResults && i < m_results.Length; i++)
				{
					if (BubblesToPop != null)
					{
						if (BubblesToPop.Contains(m_results[i].transform.gameObject))
						{
							// pop this bubble and all others we can find in range
							StartPoppingBubbles();
							// popping bubbles starts the effect deactivation process, so we can break out of the update loop now.
							return;
						}
					}
				}
				
				// Advanced only when neither sweep found a listed object, since a match returns
				// earlier.
				m_lastPos = newPos;
				
			}
		}

		void OnEnable()
		{
			isOn = isDone = false;
		}

		private void StartPoppingBubbles()
		{
			End();

			if (BubblesToPop != null && BubblesToPop.Count > 0)
			{
				// Each pop starts 0.02 seconds after the previous one in list order. For example,
				// the third entry gets 0.04 seconds.
				float schedulePopTimer = 0;
				for (int i = 0; i < BubblesToPop.Count; i++)
				{
					TryPopBubble(BubblesToPop[i], schedulePopTimer);
					schedulePopTimer += 0.02f;
				}
			}
		}
		
		void TryPopBubble(GameObject hitObject, float schedulePopTimer)
		{
			// Destroyed objects compare equal to null in Unity and are skipped, as are objects
			// already handled.
			if (hitObject == null || m_hitBubbles.Contains(hitObject))
			{
				return;
			}
			
			BaseBubble hitBubble = hitObject.GetComponent<BaseBubble>();
			
			if (hitBubble != null)
			{
				//do not allow itself
				if (hitBubble == this)
				{
					return;
				}

				// Hitting a cover excludes the bubble in the cover's cell from this spawn's pops.
				// This only affects entries tried after the cover, because the check runs when the
				// cover itself comes up.
				if (hitBubble is CoverBubble)
				{
					var bubble = board.GetCell(hitBubble.Position);
					if (bubble != null)
					{
						m_excludedBubblesFromPopping.Add(bubble);
					}
				}
				
				// if it is an excluded bubble, we just pretend that we hit it and do nothing.
				if (m_excludedBubblesFromPopping.Contains(hitBubble))
				{
					LogIt.Warn(this, "This bubble is not allowed to pop by the super for specific reasons. Please check them in the script");
					return;
				}
				
				// Marked as hit before the poppable check, so a bubble that cannot pop is still
				// not tried again this flight.
				m_hitBubbles.Add(hitObject);
				
				if (!hitBubble.isDropped && !hitBubble.isPopped && hitBubble.isPoppable)
				{
					//apply pop effect after collision with our bomb
					BaseBubble hitBaseBubble = hitBubble;
					if (hitBaseBubble == null)
					{
						return;
					}
					hitBubble.SchedulePop(schedulePopTimer, hitBaseBubble.isChainable);
				}
			}
		}
		
		protected override IEnumerator PopAnimationSequence()
		{
			// Set before any early exit, so isDone turns true even when there is no pop effect.
			isDone = true;
			
			if (popEffectPrefab == null)
			{
				yield break;
			}
				
			PlayPopSfx();
			//show pop effect
			GameObject popEffectGameObject;
			
			if (OverridePopEffectPrefab != null)
			{
				popEffectGameObject = PoolManager.GetInstance(OverridePopEffectPrefab);
			}
			else
			{
				popEffectGameObject = PoolManager.GetInstance(popEffectPrefab);
			}
				
			ParticleSystem childParticleSystem = null;
			if (popEffectGameObject != null)
			{
				popEffectGameObject.transform.SetParent(gameObject.transform);
				popEffectGameObject.transform.localPosition = Vector3.zero;
				popEffectGameObject.transform.localScale = Vector3.one;
				popEffectGameObject.transform.localRotation = Quaternion.identity;

				var poolItem = popEffectGameObject.GetComponent<IPopEffectPoolable>();
				if (poolItem != null)
				{
					var poppedOrDropped = SuperManager.PopOrDrop.Unknown;
					if (isDropped)
					{
						poppedOrDropped = SuperManager.PopOrDrop.Drop;
					}
					else if (isPopped)
					{
						poppedOrDropped = SuperManager.PopOrDrop.Pop;
					}

					// The pooled effect is aimed at the super meter orb only when the super
					// manager says this bubble fills the meter, and otherwise gets no target.
					var shouldMove = superManager.CanFillSuperMeter(this, poppedOrDropped);
					
					if (shouldMove && superMeterHud != null)
					{
						poolItem.InitTarget(superMeterHud.MeterOrbLocationTransform);
					}
					else
					{
						poolItem.InitTarget(null);
					}
				}

				// Effects of bubbles with a grid position that were not dropped are moved under
				// the board's bubble container, so they stop following this bubble's transform.
				if (row != -1 && col != -1 && !isDropped)
				{
					popEffectGameObject.transform.parent = board.bubbleContainer;
				}

				childParticleSystem = popEffectGameObject.GetComponentInChildren<ParticleSystem>();
				if (childParticleSystem != null)
				{
					childParticleSystem.Play(true);
				}
			}
				
			if (collider2d != null)
			{
				collider2d.enabled = false;
			}
			
			if (bubbleArt != null)
			{
				bubbleArt.SetActive(false);
			}

			// Waits frame by frame until the particles stop, and exits early if the object is
			// deactivated meanwhile. The effect goes back to the pool only after a full wait.
			while (childParticleSystem != null && childParticleSystem.isPlaying)
			{
				yield return null;
				if (!gameObject.activeInHierarchy)
				{
					yield break;
				}
			}
				
			PoolManager.PoolObject(popEffectGameObject);
		}

		/// <summary>
		/// Walks the path step by step. Each step casts from forwardPosition along the
		/// current-to-forward direction for that step's length on three layer masks, and
		/// AddDistinct keeps each object once. A hit on the fourth mask mirrors the aim
		/// horizontally. Steps of 0.5 units stop after the eleventh, since 5.5 + 1 exceeds 6 while
		/// 5 + 1 does not.
		/// </summary>
		public static List<GameObject> GetListOfAffectedObjects(Vector2 currentPosition, Vector2 forwardPosition, Vector2 aimDirection, IBoard board, RaycastHit2D[] preAllocatedResults)
		{
			var bubblesToPop = new List<GameObject>();

			float totalDistance = 0;
			while (true)
			{
				var directionVector = (forwardPosition - currentPosition);
				var normalizedDirectionVector = directionVector.normalized;
				var magnitude = directionVector.magnitude;

				int numResults = Physics2D.CircleCastNonAlloc(forwardPosition, board.cellRadius, normalizedDirectionVector, preAllocatedResults, magnitude, 256);
				
				for (int i = 0; i < numResults && i < preAllocatedResults.Length; i++)
				{
					bubblesToPop.AddDistinct(preAllocatedResults[i].transform.gameObject);
				}
				
				numResults = Physics2D.CircleCastNonAlloc(forwardPosition, board.cellRadius, normalizedDirectionVector, preAllocatedResults, magnitude, 1048576);
				
				for (int i = 0; i < numResults && i < preAllocatedResults.Length; i++)
				{
					bubblesToPop.AddDistinct(preAllocatedResults[i].transform.gameObject);
				}
				
				numResults = Physics2D.CircleCastNonAlloc(forwardPosition, board.cellRadius, normalizedDirectionVector, preAllocatedResults, magnitude, 1);
				
				for (int i = 0; i < numResults && i < preAllocatedResults.Length; i++)
				{
					bubblesToPop.AddDistinct(preAllocatedResults[i].transform.gameObject);
				}
				
				numResults = Physics2D.CircleCastNonAlloc(forwardPosition, board.cellRadius, normalizedDirectionVector, preAllocatedResults, magnitude, 2048);
				if (numResults > 0)
				{
					// Flipping x mirrors the path, and the aim is cut to length 0.5.
					// forwardPosition is rebuilt from currentPosition so the next step leaves the
					// current point in the new direction.
					aimDirection = new Vector2(-aimDirection.x, aimDirection.y);
					aimDirection = aimDirection.normalized * 0.5f;
					forwardPosition = currentPosition + aimDirection;
				}

				totalDistance += magnitude;
				
				// The check runs before advancing, so the final step's casts are already counted.
				if (totalDistance + 1 > SUPER_DISTANCE)
				{
					break; // ended loop
				}
				
				Debug.DrawRay(currentPosition, aimDirection, Color.green);
				currentPosition = forwardPosition;
				forwardPosition = currentPosition + aimDirection;
			}
			
			return bubblesToPop;
		}

	}
}
