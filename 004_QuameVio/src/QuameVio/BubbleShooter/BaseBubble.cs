using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Base of the bubbles on the board: grid position and layer, the pop and drop sequences, locks,
	/// pooled art and pop effect, and save data mapped from data keys to property names.
	/// </summary>
	public abstract class BaseBubble : MonoBehaviour, IBubble, IPoolable, IHandleOnOffScreen
	{
		[SerializeField]
		private Transform m_artPlacement;
		[SerializeField]
		private GameObject m_popEffectPrefab;
		[SerializeField]
		private AudioClip m_popSfx;
		[SerializeField]
		private float m_popSfxVolume = 1f;
		[SerializeField]
		private bool m_isChainable;
		[SerializeField]
		private bool m_isAnchor;
		[SerializeField]
		private int m_popScore = 10;
		[SerializeField]
		private int m_onScreenRadius = 1;

		private int m_layer;
		private BubbleColorMask m_bubbleColorMask;
		private int m_lockCount;
		private Collider2D m_collider2d;
		private static SuperManager s_superManager;
		private static SuperMeterHud s_superMeterHud;

		protected PopCondition m_wasPoppedBy;
		protected float m_schedulePopEndTime;

		public event Action<IBubble> PopEvent;
		public event Action<IBubble, float> PopScheduledEvent;
		public event Action<IBubble> LockEvent;
		public event Action<IBubble> UnlockEvent;
		public event Action<IBubble> PopEndEvent;
		public event Action<IBubble> DropEvent;
		public event Action<IBubble> DropEndEvent;
		public event Action<IBubble> ActivateEvent;
		public event Action<IBubble> ParticlesReachedMeterEvent;

		#region Grid

		public IBoard board { get; set; }

		public int col { get; set; } = -1;

		public int row { get; set; } = -1;

		public VectorHex Position
		{
			get { return VectorHex.FromColumnRowCoordinates(col, row); }
			set
			{
				col = value.col;
				row = value.row;
			}
		}

		public virtual int layer
		{
			get { return m_layer; }
			protected set { m_layer = value; }
		}

		public bool isOnBoard { get; set; }

		public int id { get { return GetInstanceID(); } }

		public int bubbleType { get; set; }

		public virtual BubbleColorMask bubbleColorMask
		{
			get { return m_bubbleColorMask; }
			set { m_bubbleColorMask = value; }
		}

		public bool isAnchor
		{
			get { return m_isAnchor; }
			set { m_isAnchor = value; }
		}

		#endregion

		#region State

		/// <summary>
		/// A locked bubble (see AddLock) cannot be popped.
		/// </summary>
		public virtual bool isPoppable { get { return m_lockCount <= 0; } }

		/// <summary>
		/// Passed as activateUponPop when a blast schedules this bubble, so it also activates.
		/// </summary>
		public bool isChainable { get { return m_isChainable; } }

		public bool isScheduledToPop { get; private set; }

		public bool isPopped { get; private set; }

		public bool isDropped { get; private set; }

		public PopCondition wasPoppedBy
		{
			get { return m_wasPoppedBy; }
			set { m_wasPoppedBy = value; }
		}

		public int popScore { get { return m_popScore; } }

		public int OnScreenRadius { get { return m_onScreenRadius; } }

		#endregion

		#region Art and effects

		protected Transform artPlacement
		{
			get { return m_artPlacement != null ? m_artPlacement : transform; }
		}

		public GameObject bubbleArt { get; private set; }

		public virtual GameObject popEffectPrefab
		{
			get { return m_popEffectPrefab; }
			set { m_popEffectPrefab = value; }
		}

		/// <summary>
		/// Replaces popEffectPrefab for the next pop; cleared on spawn.
		/// </summary>
		public GameObject OverridePopEffectPrefab { get; set; }

		public AudioClip popSfx { get { return m_popSfx; } }

		public float popSfxVolume { get { return m_popSfxVolume; } }

		public Collider2D collider2d
		{
			get
			{
				if (m_collider2d == null)
				{
					m_collider2d = GetComponent<Collider2D>();
				}
				return m_collider2d;
			}
		}

		protected SuperManager superManager
		{
			get
			{
				if (s_superManager == null)
				{
					s_superManager = FindObjectOfType<SuperManager>();
				}
				return s_superManager;
			}
		}

		protected SuperMeterHud superMeterHud
		{
			get
			{
				if (s_superMeterHud == null)
				{
					s_superMeterHud = FindObjectOfType<SuperMeterHud>();
				}
				return s_superMeterHud;
			}
		}

		/// <summary>
		/// Pools the current art and puts a pooled instance of artPrefab under the placement; a null
		/// prefab only removes the art.
		/// </summary>
		protected virtual void SetArt(GameObject artPrefab, Transform artPlacement)
		{
			if (bubbleArt != null)
			{
				PoolManager.PoolObject(bubbleArt);
				bubbleArt = null;
			}

			if (artPrefab == null)
			{
				return;
			}

			bubbleArt = PoolManager.GetInstance(artPrefab);
			bubbleArt.transform.SetParent(artPlacement != null ? artPlacement : transform, false);
			bubbleArt.transform.localPosition = Vector3.zero;
			bubbleArt.transform.localRotation = Quaternion.identity;
			bubbleArt.transform.localScale = Vector3.one;
		}

		public void PlayPopSfx()
		{
			if (popSfx != null)
			{
				AudioManager.instance.PlaySoundEffect(popSfx, popSfxVolume);
			}
		}

		/// <summary>
		/// True when the bubble, widened by OnScreenRadius cells, overlaps the main camera's view.
		/// </summary>
		protected static bool IsOnScreen(IBubble bubble)
		{
			Camera camera = Camera.main;
			if (camera == null || bubble == null || bubble.gameObject == null)
			{
				return false;
			}

			float radius = bubble.OnScreenRadius * (bubble.board != null ? bubble.board.cellRadius : 0.5f);
			Vector3 position = bubble.gameObject.transform.position;
			Vector3 min = camera.WorldToViewportPoint(position - new Vector3(radius, radius, 0f));
			Vector3 max = camera.WorldToViewportPoint(position + new Vector3(radius, radius, 0f));
			return max.x >= 0f && min.x <= 1f && max.y >= 0f && min.y <= 1f;
		}

		public virtual void HandleOnScreenEnter()
		{
			if (bubbleArt != null)
			{
				bubbleArt.SetActive(true);
			}
		}

		public virtual void HandleOnScreenExit()
		{
			if (bubbleArt != null)
			{
				bubbleArt.SetActive(false);
			}
		}

		#endregion

		#region Locks

		public void AddLock()
		{
			m_lockCount++;
			if (m_lockCount == 1 && LockEvent != null)
			{
				LockEvent(this);
			}
		}

		public void RemoveLock()
		{
			if (m_lockCount <= 0)
			{
				return;
			}

			m_lockCount--;
			if (m_lockCount == 0 && UnlockEvent != null)
			{
				UnlockEvent(this);
			}
		}

		private string boardLockKey { get { return GetType() + "-" + GetInstanceID(); } }

		/// <summary>
		/// Holds the turn on the board until UnlockBoard.
		/// </summary>
		protected void LockBoard()
		{
			SmurfBoard smurfBoard = board as SmurfBoard;
			if (smurfBoard != null && smurfBoard.TurnLocks != null)
			{
				smurfBoard.TurnLocks.Add(boardLockKey);
			}
		}

		protected void UnlockBoard()
		{
			SmurfBoard smurfBoard = board as SmurfBoard;
			if (smurfBoard != null && smurfBoard.TurnLocks != null)
			{
				smurfBoard.TurnLocks.Remove(boardLockKey);
			}
		}

		#endregion

		#region Life cycle

		public virtual void Activate()
		{
			ActivateEvent.Dispatch(this);
		}

		public void SchedulePop(float delay = 0f)
		{
			SchedulePop(delay, false);
		}

		/// <summary>
		/// Pops after the delay, activating first when activateUponPop is set. A bubble already
		/// scheduled, popped or dropped is left alone.
		/// </summary>
		public virtual void SchedulePop(float delay, bool activateUponPop)
		{
			if (isScheduledToPop || isPopped || isDropped)
			{
				return;
			}

			isScheduledToPop = true;
			m_schedulePopEndTime = Time.time + delay;
			if (PopScheduledEvent != null)
			{
				PopScheduledEvent(this, delay);
			}
			StartCoroutine(ScheduledPopRoutine(delay, activateUponPop));
		}

		private IEnumerator ScheduledPopRoutine(float delay, bool activateUponPop)
		{
			yield return new WaitForSeconds(delay);
			if (isPopped || isDropped)
			{
				yield break;
			}

			if (activateUponPop)
			{
				Activate();
			}
			Pop();
			isScheduledToPop = false;
		}

		public virtual void Pop()
		{
			if (isPopped || isDropped)
			{
				return;
			}

			isPopped = true;
			isScheduledToPop = false;
			PopEvent.Dispatch(this);

			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(PopSequenceRoutine());
			}
			else
			{
				PopEndEvent.Dispatch(this);
			}
		}

		/// <summary>
		/// Pops a bubble even while it is falling.
		/// </summary>
		public virtual void PopIgnoreDrop()
		{
			isDropped = false;
			Pop();
		}

		public virtual void Drop()
		{
			if (isPopped || isDropped)
			{
				return;
			}

			isDropped = true;
			isScheduledToPop = false;
			DropEvent.Dispatch(this);

			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(DropSequenceRoutine());
			}
			else
			{
				DispatchDropEndEvent();
			}
		}

		protected virtual IEnumerator PopSequenceRoutine()
		{
			yield return StartCoroutine(PopAnimationSequence());
			PopEndEvent.Dispatch(this);
		}

		/// <summary>
		/// Plays the pop sound and effect, hides the art and sends the effect to the super meter when
		/// this bubble can fill it; ends when the effect's particles stop.
		/// </summary>
		protected virtual IEnumerator PopAnimationSequence()
		{
			PlayPopSfx();

			GameObject effectPrefab = OverridePopEffectPrefab != null ? OverridePopEffectPrefab : popEffectPrefab;
			GameObject popEffect = effectPrefab != null ? PoolManager.GetInstance(effectPrefab) : null;
			ParticleSystem particles = null;
			if (popEffect != null)
			{
				popEffect.transform.SetParent(transform, false);
				popEffect.transform.localPosition = Vector3.zero;
				popEffect.transform.localRotation = Quaternion.identity;
				popEffect.transform.localScale = Vector3.one;

				particles = popEffect.GetComponentInChildren<ParticleSystem>();
				if (particles != null)
				{
					particles.Play(true);
				}

				IPopEffectPoolable effectPoolable = popEffect.GetComponent<IPopEffectPoolable>();
				if (effectPoolable != null)
				{
					SuperManager.PopOrDrop popOrDrop = isDropped ? SuperManager.PopOrDrop.Drop : SuperManager.PopOrDrop.Pop;
					if (superManager != null && superMeterHud != null && superManager.CanFillSuperMeter(this, popOrDrop))
					{
						Action reachedTarget = null;
						reachedTarget = () =>
						{
							effectPoolable.EffectReachedTarget -= reachedTarget;
							ParticlesReachedMeterEvent.Dispatch(this);
						};
						effectPoolable.EffectReachedTarget += reachedTarget;
						effectPoolable.InitTarget(superMeterHud.MeterOrbLocationTransform);
					}
					else
					{
						effectPoolable.InitTarget(null);
					}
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

			while (particles != null && particles.isPlaying && popEffect.activeInHierarchy)
			{
				yield return null;
			}

			if (popEffect != null)
			{
				PoolManager.PoolObject(popEffect);
			}
		}

		/// <summary>
		/// Falls away from the board for half a second to a second, then bursts.
		/// </summary>
		protected virtual IEnumerator DropSequenceRoutine()
		{
			Vector3 velocity = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(0f, 2f), 0f);
			float dropDuration = UnityEngine.Random.Range(0.5f, 1f);
			for (float elapsedTime = 0f; elapsedTime < dropDuration; elapsedTime += Time.deltaTime)
			{
				velocity.y -= 9.81f * Time.deltaTime;
				transform.position += velocity * Time.deltaTime;
				yield return null;
			}

			yield return StartCoroutine(PopAnimationSequence());
			DispatchDropEndEvent();
		}

		protected void DispatchDropEndEvent()
		{
			DropEndEvent.Dispatch(this);
		}

		#endregion

		#region Pooling

		public virtual bool shouldPersistInPool { get { return false; } }

		public GameObject prefab { get; set; }

		public virtual void OnSpawn()
		{
			isPopped = false;
			isDropped = false;
			isScheduledToPop = false;
			isOnBoard = false;
			// A bubble back from the pool leaves the board's physics layer, or the launcher's cast
			// would hit the bubble it shoots.
			gameObject.layer = prefab != null ? prefab.layer : 0;
			m_wasPoppedBy = PopCondition.Unknown;
			m_lockCount = 0;
			col = -1;
			row = -1;
			OverridePopEffectPrefab = null;
			if (collider2d != null)
			{
				collider2d.enabled = true;
			}
			if (bubbleArt != null)
			{
				bubbleArt.SetActive(true);
			}
		}

		public virtual void OnDespawn()
		{
			StopAllCoroutines();
			board = null;
			isOnBoard = false;
		}

		#endregion

		#region Save data

		/// <summary>
		/// Maps each save-data key to the name of the property holding its value.
		/// </summary>
		protected virtual Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			return new Dictionary<string, string>
			{
				{ "col", nameof(col) },
				{ "row", nameof(row) }
			};
		}

		public virtual Dictionary<string, object> GetSaveData()
		{
			var saveData = new Dictionary<string, object>();
			foreach (KeyValuePair<string, string> keyAndProperty in KeyAndPropertyNameMapping())
			{
				PropertyInfo property = GetMappedProperty(keyAndProperty.Value);
				if (property != null)
				{
					saveData[keyAndProperty.Key] = property.GetValue(this);
				}
			}
			return saveData;
		}

		public virtual void Load(Dictionary<string, object> saveData)
		{
			if (saveData == null)
			{
				return;
			}

			foreach (KeyValuePair<string, string> keyAndProperty in KeyAndPropertyNameMapping())
			{
				object value;
				if (!saveData.TryGetValue(keyAndProperty.Key, out value) || value == null)
				{
					continue;
				}

				PropertyInfo property = GetMappedProperty(keyAndProperty.Value);
				if (property == null || !property.CanWrite)
				{
					LogIt.Error(this, "Cannot load " + keyAndProperty.Key + " into " + keyAndProperty.Value);
					continue;
				}
				property.SetValue(this, ToPropertyType(value, property.PropertyType));
			}
		}

		private PropertyInfo GetMappedProperty(string propertyName)
		{
			return GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		/// <summary>
		/// Saved values come back as JSON primitives (long, double, string), so they are converted to
		/// the property's type; enums may be saved as numbers or names.
		/// </summary>
		private static object ToPropertyType(object value, Type type)
		{
			if (type.IsInstanceOfType(value))
			{
				return value;
			}
			if (value is Newtonsoft.Json.Linq.JToken)
			{
				return ((Newtonsoft.Json.Linq.JToken)value).ToObject(type);
			}
			if (type.IsEnum)
			{
				return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
