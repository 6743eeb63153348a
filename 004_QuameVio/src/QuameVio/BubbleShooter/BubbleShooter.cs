/*
 * Runs one bubble-shooter level in Unity: it builds the board, launcher, queue and firework
 * launcher, fills the board from level data, and reacts to throws, pops and drops through board
 * and bubble events. Init must run first, once Board has been assigned, because Initialize creates
 * the launcher and queue that Bind subscribes to. A throw goes from the launcher's thrown event,
 * to landing resolution, placement, neighbor and board-wide handler callbacks, jiggle coroutines
 * and the bubble managers. Two hash sets track bubbles that are popping or dropping, and turn,
 * win, lose and second-chance coroutines run an overridable sequence before raising their events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Bubbles.Managers;
using QuameVio.BubbleShooter.Subboards;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public abstract class BubbleShooter : MonoBehaviour
	{
		/// <summary>
		/// Shared by every instance and reused by each GetAllCellsNonAlloc call, so its contents
		/// are only valid until the next call; it is passed by ref, so the board may replace it.
		/// </summary>
		public static IBubble[] PreAllocatedBubbleCache = new IBubble[PreAllocationMaxSize];

		private const int PreAllocationMaxSize = 3000;

		[SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("bubbleDatabase")]
		private BubbleDatabase m_bubbleDatabase;

		[SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("bubbleLauncherPrefab")]
		private BubbleLauncher m_bubbleLauncherPrefab;

		/// <summary>
		/// Bubbles removed from the board that are still falling; a bubble leaves the set in
		/// OnBubbleDropEnded or OnBubblePopped.
		/// </summary>
		private HashSet<IBubble> m_bubblesDropping;

		/// <summary>
		/// Bubbles scheduled to pop or locked; BubblesArePopping is true while this is non-empty.
		/// </summary>
		private HashSet<IBubble> m_bubblesScheduledToPop;

		private BubbleQueue m_bubbleQueue;

		private bool m_madeMove;

		/// <summary>
		/// Reused neighbor buffer for OnBubbleLauncherFinishedThrow and GetBubblesToJiggle; it must
		/// hold exactly six entries, one per hex neighbor.
		/// </summary>
		private VectorHex[] m_tempNeighborArray = new VectorHex[6];

		private static VectorHex[] m_tempNeighborArray2 = new VectorHex[6];

		private MultilayerDropUnanchoredBubblesCommand m_dropUnanchoredBubbles;
		private bool m_isInputEnabled;

		private bool m_isWinCheatActivated;

		/// <summary>
		/// Count of running Jiggle coroutines; each coroutine adds one on entry and removes one on
		/// every exit path, so CurrentlyJiggling stays accurate.
		/// </summary>
		private int m_jigglingBubbles;

		private BubbleManagerCollection m_bubbleManagerCollection;

		public abstract void StartGame();

		protected BubbleDatabase BubbleDatabase
		{
			get
			{
				return this.m_bubbleDatabase;
			}
		}

		protected Dictionary<RandomType, ColorRandomizer> ColorRandomizers { get; set; }

		public int FirstRowIndex { get; protected set; }

		public bool GameIsOver { get; protected set; }

		private bool DroppingIsEnabled { get; set; }

		public bool FinalBossBubbleDropped { get; protected set; }

		public int TurnCount { get; private set; }

		public bool CurrentlyJiggling
		{
			get { return this.m_jigglingBubbles > 0; }
		}

		public static bool IsAppQuitting { get; private set; }

		public bool MadeMove
		{
			get
			{
				return this.m_madeMove;
			}

			// FirstActionEvent fires only on a false-to-true change, so it is raised once per
			// level after Initialize resets the flag to false, however many throws follow.
			private set
			{
				bool oldMadeMove = this.m_madeMove;
				this.m_madeMove = value;
				if (oldMadeMove == this.m_madeMove)
				{
					return;
				}

				if (this.FirstActionEvent != null && this.m_madeMove)
				{
					this.FirstActionEvent();
				}
			}
		}

		public IBoard Board { get; set; }

		public BubbleLauncher BubbleLauncher { get; private set; }

		public BubbleQueue BubbleQueue
		{
			get
			{
				return this.m_bubbleQueue;
			}

			private set
			{
				this.m_bubbleQueue = value;
				if (this.BubbleQueueSetEvent != null)
				{
					this.BubbleQueueSetEvent(value);
				}
			}
		}

		public BubbleFireworkLauncher FireworkLauncher { get; private set; }

		private bool Paused { get; set; }

		public bool BubblesArePopping
		{
			get { return this.m_bubblesScheduledToPop.Count > 0; }
		}

		public bool BubblesAreDropping
		{
			get { return this.m_bubblesDropping.Count > 0; }
		}

		public bool InputEnabled
		{
			get
			{
				return this.m_isInputEnabled;
			}

			// Launcher shooting and queue swapping are updated on every set, even when the value
			// is unchanged, but InputEnabledChangeEvent fires only on a real change. Setting this
			// before Initialize has created the launcher and queue would fail on the null
			// references.
			set
			{
				bool inputEnabled = this.m_isInputEnabled;
				this.m_isInputEnabled = value;

				this.BubbleLauncher.shootingEnabled = value;
				this.BubbleQueue.swappingEnabled = value;

				if (inputEnabled == this.m_isInputEnabled)
				{
					return;
				}

				if (this.InputEnabledChangeEvent != null)
				{
					this.InputEnabledChangeEvent(this.m_isInputEnabled);
				}
			}
		}

		public event Action<bool> GameOverEvent;

		public event Action FirstActionEvent;

		public event Action ActionEvent = delegate {};

		public void DispatchActionEvent()
		{
			if (this.ActionEvent != null)
			{
				this.ActionEvent();
			}
		}

		public event Action TurnStartEvent;

		public event Action TurnEndEvent;

		public event Action SecondChanceEvent;

		public event Action<bool> InputEnabledChangeEvent;

		public event Action IntroEvent;

		public event Action WinEventStart;

		public BubbleManagerCollection BubbleManagerCollection
		{
			get { return this.m_bubbleManagerCollection; }
		}

		private void OnApplicationQuit()
		{
			IsAppQuitting = true;
		}

		private void DispatchSecondChance()
		{
			if (this.SecondChanceEvent != null)
			{
				this.SecondChanceEvent();
			}
		}

		/// <summary>
		/// Raised from the BubbleQueue setter, which Initialize calls once the queue component is
		/// found.
		/// </summary>
		public event Action<BubbleQueue> BubbleQueueSetEvent = delegate {};

		/// <summary>
		/// Initialize must come before Bind: Bind subscribes to the launcher and queue that
		/// Initialize creates.
		/// </summary>
		public void Init()
		{
			// initialize all member fields
			this.Initialize();

			// bind event handlers
			this.Bind();
		}

		/// <summary>
		/// Board must already be assigned. The queue and firework launcher are components on the
		/// same GameObject as the instantiated launcher prefab, and the board is initialized before
		/// the queue and launchers, which all receive it.
		/// </summary>
		protected virtual void Initialize()
		{
			this.DroppingIsEnabled = true;
			this.m_bubblesScheduledToPop = new HashSet<IBubble>();
			this.m_bubblesDropping = new HashSet<IBubble>();
			this.MadeMove = false;
			this.m_isWinCheatActivated = false;

			this.BubbleLauncher = Instantiate(this.m_bubbleLauncherPrefab);
			this.BubbleQueue = this.BubbleLauncher.GetComponent<BubbleQueue>();
			this.FireworkLauncher = this.BubbleLauncher.GetComponent<BubbleFireworkLauncher>();

			this.Board.Init();
			this.BubbleQueue.Init(this.Board);
			this.BubbleLauncher.Init(this.Board, this.BubbleQueue);
			this.FireworkLauncher.Init(this.Board, this.BubbleQueue);

			this.m_dropUnanchoredBubbles = new MultilayerDropUnanchoredBubblesCommand(this);
			this.m_bubbleManagerCollection = new BubbleManagerCollection();
		}

		public void Finish()
		{
			this.Board.Finish();
			this.FireworkLauncher.Finish();
			this.BubbleLauncher.Finish();
			this.BubbleQueue.Finish();

			Debug.LogWarning("BubbleShooter.Finish() does not Finish colorRandomizers.");
		}

		protected virtual void Bind()
		{
			this.Board.BubbleAddedEvent += this.OnBubbleAddedOnBoard;
			this.Board.BubbleRemovedEvent += this.OnBubbleRemovedOnBoard;

			this.BubbleLauncher.BubbleLandedEvent += this.OnBubbleLauncherFinishedThrow;
			this.BubbleLauncher.BubbleThrownEvent += this.OnBubbleLauncherStartedThrow;
			this.BubbleQueue.BubbleAddedEvent += this.OnBubbleAddedOnQueue;
			this.BubbleQueue.BubbleSwapEvent += this.OnBubbleSwapped;
		}

		/// <summary>
		/// Each reference is checked because OnDestroy can run before Init has bound anything; the
		/// launcher uses Unity's object test, which is also false for a destroyed object.
		/// </summary>
		protected virtual void UnBind()
		{
			if (this.Board != null)
			{
				this.Board.BubbleAddedEvent -= this.OnBubbleAddedOnBoard;
				this.Board.BubbleRemovedEvent -= this.OnBubbleRemovedOnBoard;
			}

			if (this.BubbleLauncher)
			{
				this.BubbleLauncher.BubbleThrownEvent -= this.OnBubbleLauncherStartedThrow;
				this.BubbleLauncher.BubbleLandedEvent -= this.OnBubbleLauncherFinishedThrow;
			}

			if (this.BubbleQueue != null)
			{
				this.BubbleQueue.BubbleAddedEvent -= this.OnBubbleAddedOnQueue;
				this.BubbleQueue.BubbleSwapEvent -= this.OnBubbleSwapped;
			}
		}

		/// <summary>
		/// Non-landing bubbles never reach the board, so they do not get OnBubbleAddedOnBoard's
		/// subscriptions; these two are added here and removed again when the bubble pops.
		/// </summary>
		private void OnNonLandingBubbleThrown(IBubble bubble)
		{
			bubble.ActivateEvent += this.OnBubbleActivated;
			bubble.PopEvent += this.OnNonLandingBubblePopped;
		}

		private void OnBubbleActivated(IBubble bubble)
		{
		}
		
		private void OnNonLandingBubblePopped(IBubble bubble)
		{
			bubble.ActivateEvent -= this.OnBubbleActivated;
			bubble.PopEvent -= this.OnNonLandingBubblePopped;
		}

		public virtual void Load(ILevelData levelData, int levelIndex, bool testing = false)
		{
			// Make random more psuedo-random
			var time = DateTime.Now;
			UnityEngine.Random.InitState(time.Millisecond);

			// Bubble count selection: an A/B value is used only when present and not testing, else
			// the level's own count; infinity and mini-map levels force the level count
			// afterwards. Example: A/B gives 30, level data 25, not testing, gives 30; with
			// isInfinity set it becomes 25.
			this.BubbleQueue.SetStartingBubbles(levelData.startingBubbles);
			CheckColorWeights(levelData.colorWeights);
			this.BubbleQueue.SetBubbleWeights(levelData.colorWeights);
			
			if(ABTesting.Instance == null) LogIt.Error("ABTesting", "Missing the ABTesting instance");
			int? bubbleCount = (ABTesting.Instance != null)
								  ? ABTesting.Instance.GetBubbles(levelIndex + 1)
								  : null;

			// A non-positive A/B count is logged but still used, which makes IsGameLost true at
			// once.
			if (bubbleCount.HasValue
				&& bubbleCount.Value <= 0)
			{
				LogIt.Error("BubbleShooter", "Received 0 bubble count");
			}

			// in testing, A/B test bubble counts are not available when a level is loaded.
			this.BubbleQueue.bubbleCount = bubbleCount.HasValue && !testing
											   ? bubbleCount.Value
											   : levelData.bubbleCount;

			if (BaseGameInitializer.GetLevelConfiguration<bool>("isInfinity", false))
				this.BubbleQueue.bubbleCount = levelData.bubbleCount;

			if (BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false))
				this.BubbleQueue.bubbleCount = levelData.bubbleCount;

			// Each randomizer is reset before being stored; Dictionary.Add throws if two
			// randomizers share a randomType.
			this.ColorRandomizers = new Dictionary<RandomType, ColorRandomizer>();
			if (levelData.colorRandomizers != null)
			{
				for (int i = 0; i < levelData.colorRandomizers.Length; i++)
				{
					levelData.colorRandomizers[i].ResetActiveRandomBubble();
					this.ColorRandomizers.Add(levelData.colorRandomizers[i].randomType, levelData.colorRandomizers[i]);
				}
			}

			this.Board.Clear();
			// Keeps the column count and sizes the rows to the level's rowCount plus 20.
			this.Board.Resize(this.Board.colCount, levelData.rowCount + 20);

			if (levelData.bubbles != null)
			{
				foreach (BubbleTypeBubbleDataPair marshaledBubble in levelData.bubbles)
				{
					int bubbleType = marshaledBubble.bubbleType;

					GameObject prefab = this.m_bubbleDatabase.GetBubblePrefab(bubbleType);

					// Bubbles come from the pool, get their board and type, and then load their
					// saved data; col, row and layer used by SetCell below are read from the
					// bubble after Load.
					GameObject instance = PoolManager.GetInstance(prefab);
					IBubble bubble = instance.GetComponent<IBubble>();
					bubble.board = this.Board;
					bubble.bubbleType = bubbleType;
					bubble.Load(marshaledBubble.bubbleData);

					var coloredBubble = bubble as ColoredBubble;
					if (coloredBubble != null && coloredBubble.isRandomizable && this.ColorRandomizers.ContainsKey(coloredBubble.randomType))
					{
						coloredBubble.colorRandomizer = this.ColorRandomizers[coloredBubble.randomType];
						coloredBubble.Randomize();
					}

					// Each side of a two-color bubble gets its randomizer on its own, and
					// Randomize is called even when neither side got one.
					var twoColor = bubble as DoubleColorBubble;
					if (twoColor != null)
					{
						if (twoColor.isRightRandomizable && this.ColorRandomizers.ContainsKey(twoColor.rightRandomType))
						{
							twoColor.rightColorRandomizer = this.ColorRandomizers[twoColor.rightRandomType];
						}

						if (twoColor.isLeftRandomizable && this.ColorRandomizers.ContainsKey(twoColor.leftRandomType))
						{
							twoColor.leftColorRandomizer = this.ColorRandomizers[twoColor.leftRandomType];
						}
						twoColor.Randomize();
					}

					var npcBubble = bubble as NpcBubble;
					if (npcBubble != null)
					{
						var missionService = MissionService.Instance;
						// The mission reward is looked up with levelIndex itself, while the A/B
						// lookup above uses levelIndex + 1.
						npcBubble.Init(missionService.GetNpcRewardForMission(levelIndex));
					}

					this.Board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
				}
			}

			// The color snapshot, first row index and ceiling are computed only after every bubble
			// is placed; UpdateCeilingPosition reads FirstRowIndex, so it must follow
			// UpdateFirstRowIndex.
			this.Board.levelBubbleColors = this.Board.GetBubbleColorsOnBoard();
			this.UpdateFirstRowIndex();
			this.UpdateCeilingPosition();
		}

		private void CheckColorWeights(ColorWeightPair[] levelDataColorWeights)
		{
		}

		/// <summary>
		/// Runs when a bubble leaves the launcher: raises ActionEvent, marks the first move,
		/// activates non-landing bubbles at once, tells every IHandleBubbleThrown cell, and moves
		/// the bubble art to the Foreground layer for its flight.
		/// </summary>
		protected virtual void OnBubbleLauncherStartedThrow(IBubble thrownBubble)
		{
			if (this.ActionEvent != null)
			{
				this.ActionEvent();
			}

			this.MadeMove = true;

			var nonLandingBubble = thrownBubble as IDontLandOnBoard;
			if (nonLandingBubble != null)
			{
				thrownBubble.Activate();
			}

			IBubble[] cells = this.Board.cells;
			foreach (IBubble eachCell in cells)
			{
				IHandleBubbleThrown handler = eachCell as IHandleBubbleThrown;
				if (handler != null)
				{
					handler.OnBubbleThrown(thrownBubble);
				}
			}

			if (thrownBubble.bubbleArt != null)
			{
				SetSortingLayer setSortingLayer = thrownBubble.bubbleArt.GetComponent<SetSortingLayer>();
				if (!setSortingLayer)
				{
					setSortingLayer = thrownBubble.bubbleArt.AddComponent<SetSortingLayer>();
				}
				setSortingLayer.sortingLayer = "Foreground";

				if (thrownBubble is IDontLandOnBoard)
				{
					this.OnNonLandingBubbleThrown(thrownBubble);
				}
			}
		}

		/// <summary>
		/// Subscribes the six bubble events that OnBubbleRemovedOnBoard removes again; the two
		/// lists must stay matched or pooled bubbles keep stale handlers.
		/// </summary>
		protected virtual void OnBubbleAddedOnBoard(IBubble bubble)
		{
			if (bubble == null)
			{
				LogIt.Error(this, "null bubble");
				return;
			}
			
			bubble.DropEvent += this.OnBubbleDropped;
			bubble.PopScheduledEvent += this.OnBubbleScheduledToPop;
			bubble.LockEvent += this.OnBubbleLock;
			bubble.UnlockEvent += this.OnBubbleUnlock;
			bubble.PopEvent += this.OnBubblePopped;
			bubble.ActivateEvent += this.OnBubbleActivated;

			var handleZOrder = bubble as IHandleZOrderOnBoard;
			if (handleZOrder != null)
			{
				handleZOrder.HandleZOrderingOnBoard();
			}
			else if (bubble.bubbleArt != null)
			{
				SortingOrder sortingOrder = bubble.bubbleArt.GetComponent<SortingOrder>();
				if (!sortingOrder)
				{
					sortingOrder = bubble.bubbleArt.AddComponent<SortingOrder>();
				}
				// Order grows row by row: with 11 columns, col 3 in row 2 gets 3 + 2 * 11 = 25, so
				// later rows draw over earlier ones.
				sortingOrder.sortingOrder = bubble.col + bubble.row * this.Board.colCount;

				SetSortingLayer setSortingLayer = bubble.bubbleArt.GetComponent<SetSortingLayer>();
				if (!setSortingLayer)
				{
					setSortingLayer = bubble.bubbleArt.AddComponent<SetSortingLayer>();
				}
				setSortingLayer.sortingLayer = "Board";
			}
		}

		private void OnBubbleRemovedOnBoard(IBubble bubble)
		{
			bubble.DropEvent -= this.OnBubbleDropped;
			bubble.PopScheduledEvent -= this.OnBubbleScheduledToPop;
			bubble.LockEvent -= this.OnBubbleLock;
			bubble.UnlockEvent -= this.OnBubbleUnlock;
			bubble.PopEvent -= this.OnBubblePopped;
			bubble.ActivateEvent -= this.OnBubbleActivated;
		}
		
		private void OnBubbleAddedOnQueue(IBubble bubble)
		{
			if (bubble.bubbleArt != null)
			{
				SetSortingLayer setSortingLayer = bubble.bubbleArt.GetComponent<SetSortingLayer>();
				if (!setSortingLayer)
				{
					setSortingLayer = bubble.bubbleArt.AddComponent<SetSortingLayer>();
				}
				setSortingLayer.sortingLayer = "BubbleQueueMiddle";
			}
		}

		protected virtual void OnBubbleSwapped()
		{
			if (this.ActionEvent != null)
			{
				this.ActionEvent();
			}
		}

		/// <summary>
		/// The popping bubble is tracked, then every bubble on any layer in its valid neighbor
		/// cells that implements IHandleAdjacentBubbleScheduledToPop is told, with the same delay.
		/// </summary>
		private void OnBubbleScheduledToPop(IBubble bubble, float delay)
		{
			this.m_bubblesScheduledToPop.Add(bubble);

			// A local array is used here, so a handler that schedules another pop and re-enters
			// this method does not overwrite the neighbors still being walked.
			var neighborIndices = new VectorHex[6];
			VectorHex.GetNeighborsNonAlloc(bubble.Position, neighborIndices);
			foreach (VectorHex bubbleIndex in neighborIndices)
			{
				if (!this.Board.IsValidGridPosition(bubbleIndex))
				{
					continue;
				}

				// The cell list is copied, so handlers that change the cell while being notified
				// do not disturb this loop.
				IBubble[] adjacent = this.Board.GetCells(bubbleIndex)?.ToArray() ?? Array.Empty<IBubble>();
				int numOfAdjacent = adjacent.Length;

				for (int i = 0; i < numOfAdjacent; i++)
				{
					IBubble adjBubble = adjacent[i];
					var adjBubbleHandler = adjBubble as IHandleAdjacentBubbleScheduledToPop;
					if (null != adjBubbleHandler)
					{
						adjBubbleHandler.OnAdjacentBubbleScheduledToPop(bubble, delay);
					}
				}
			}
		}

		/// <summary>
		/// A locked bubble is counted with the popping ones, keeping BubblesArePopping true until
		/// it unlocks or pops.
		/// </summary>
		private void OnBubbleLock(IBubble bubble)
		{
			this.m_bubblesScheduledToPop.Add(bubble);
		}

		private void OnBubbleUnlock(IBubble bubble)
		{
			this.m_bubblesScheduledToPop.Remove(bubble);
		}

		/// <summary>
		/// Pop handlers on the board are told first, while the popped bubble still occupies its
		/// cell; it is then removed, dropped from both tracking sets, and returned to the pool only
		/// once its pop animation raises PopEndEvent.
		/// </summary>
		protected virtual void OnBubblePopped(IBubble bubble)
		{
			IBubble[] cells = this.Board.cells;
			foreach (IBubble eachCell in cells)
			{
				var handler = eachCell as IHandleBubblePop;
				if (handler != null)
				{
					handler.OnBubblePopped(bubble);
				}
			}

			if(this.Board.GetCell(bubble.col, bubble.row, bubble.layer) == null)
			{
				Debug.LogError("hmm:" + bubble.gameObject.name + " type: " + bubble.GetType());
			}
			// moving this out is going to break pooling. need to find a way to set every
			// bubbles .board to null when the level is complete
			this.Board.RemoveCell(bubble.col, bubble.row, bubble.layer);

			this.m_bubblesScheduledToPop.Remove(bubble);
			if (this.m_bubblesDropping.Contains(bubble))
			{
				this.m_bubblesDropping.Remove(bubble);
			}

			 bubble.PopEndEvent += this.OnBubblePopEnded;
		}

		/// <summary>
		/// Pop-end handlers run before the bubble goes back to the pool, while its object is still
		/// live.
		/// </summary>
		private void OnBubblePopEnded(IBubble bubble)
		{
			bubble.PopEndEvent -= this.OnBubblePopEnded;

			IBubble[] cells = this.Board.cells;
			foreach (IBubble eachCell in cells)
			{
				var handler = eachCell as IHandleBubblePop;
				if (handler != null)
				{
					handler.OnBubblePopEnded(bubble);
				}
			}
			
			PoolManager.PoolObject(bubble.gameObject);
		}

		/// <summary>
		/// A dropping bubble leaves the board at once and moves from the popping set to the
		/// dropping set; it is pooled when its fall ends.
		/// </summary>
		protected virtual void OnBubbleDropped(IBubble bubble)
		{
			this.Board.RemoveCell(bubble.col, bubble.row, bubble.layer);

			if (this.m_bubblesScheduledToPop.Contains(bubble))
			{
				this.m_bubblesScheduledToPop.Remove(bubble);
			}

			this.m_bubblesDropping.Add(bubble);
			bubble.DropEndEvent += this.OnBubbleDropEnded;
		}

		private void OnBubbleDropEnded(IBubble bubble)
		{
			bubble.DropEndEvent -= this.OnBubbleDropEnded;
			this.m_bubblesDropping.Remove(bubble);
			PoolManager.PoolObject(bubble.gameObject);

			if (bubble is NpcBubble)
			{
				this.FinalBossBubbleDropped = true;
			}
		}

		/// <summary>
		/// Lands a thrown bubble in order: find the cell, let interrupt handlers veto it, place it,
		/// notify touched neighbors before and after activation, jiggle nearby bubbles, tell
		/// landing handlers, then the managers.
		/// </summary>
		protected virtual void OnBubbleLauncherFinishedThrow(IBubble thrownBubble, IBubble hitBubble)
		{
			VectorHex actualLandingPosition;
			// A color-clear booster that hit a bubble takes the hit bubble's occupied cell instead
			// of a free one.
			if (thrownBubble is ColorClearBoosterBubble && hitBubble != null)
			{
				actualLandingPosition = this.Board.GetIndexFromWorldPoint(hitBubble.gameObject.transform.position);
			}
			else
			{
				bool foundLandingPosition = this.Board.GetNearestAvailableIndexFromWorldPoint(thrownBubble.gameObject.transform.position,
				                                                                               out actualLandingPosition);
				// With no free cell near the bubble, the grid cell under it is used and any
				// layer-0 bubble there is popped to make room.
				if (!foundLandingPosition)
				{
					actualLandingPosition = this.Board.GetIndexFromWorldPoint(thrownBubble.gameObject.transform.position);
					IBubble existingBubble = this.Board.GetCell(actualLandingPosition, 0);
					if(existingBubble == null)
					{
						LogIt.Error(this, "Something went wrong. Couldn't find available index on the board but there was no existingBubble found either.");
					}
					else
					{
						LogIt.Error(this, "Something went wrong. Couldn't find available index on the board so popping the blocking bubble.");
						existingBubble.Pop();
					}
				}
			}
			
			int size = this.Board.GetAllCellsNonAlloc(ref PreAllocatedBubbleCache);
			bool shouldLand = true;
			// The first handler that returns false stops the loop; the thrown bubble is then
			// popped and never placed.
			for (int i = 0 ; i < size ; i++)
			{
				var handler = PreAllocatedBubbleCache[i] as IHandleInterruptBubbleLanding;
				if (handler != null)
				{
					shouldLand = handler.OnInterruptBubbleLanding(thrownBubble, actualLandingPosition);
					if (!shouldLand)
					{
						break;
					}
				}
			}
			if (!shouldLand)
			{
				thrownBubble.Pop();
				return;
			}


			this.Board.SetCell(actualLandingPosition, thrownBubble, thrownBubble.layer);

			// This shared buffer is overwritten again by GetBubblesToJiggle, so both touch loops
			// below must finish before that call.
			VectorHex[] neighborIndices = this.m_tempNeighborArray;
			VectorHex currentIndex = thrownBubble.Position;
			VectorHex.GetNeighborsNonAlloc(currentIndex, neighborIndices);
			foreach (VectorHex bubbleIndex in neighborIndices)
			{
				if (!this.Board.IsValidGridPosition(bubbleIndex))
				{
					continue;
				}

				// The cell list is copied, so handlers may change the cell while it is walked.
				IBubble[] touched = this.Board.GetCells(bubbleIndex)?.ToArray() ?? Array.Empty<IBubble>();
				int count = touched.Length;
				for(int i = 0 ; i < count ; i++)
				{
					IBubble existingBubble = touched[i];
					var handler = existingBubble as IHandleBubbleTouchBeforeActivation;
					if (null != handler)
					{
						handler.OnBubbleTouchBeforeActivation(thrownBubble);
					}
				}
			}
			// A before-activation handler may already have popped, dropped or scheduled the thrown
			// bubble, and such a bubble is not activated.
			if (!thrownBubble.isPopped && !thrownBubble.isDropped && !thrownBubble.isScheduledToPop)
			{
				thrownBubble.Activate();
			}
			foreach (VectorHex bubbleIndex in neighborIndices)
			{
				if (!this.Board.IsValidGridPosition(bubbleIndex))
				{
					continue;
				}

				IBubble[] touched = this.Board.GetCells(bubbleIndex)?.ToArray() ?? Array.Empty<IBubble>();
				int count = touched.Length;
				for(int i = 0 ; i < count ; i++)
				{
					IBubble existingBubble = touched[i];
					var handler = existingBubble as IHandleBubbleTouchAfterActivation;
					if (null != handler)
					{
						handler.OnBubbleTouchAfterActivation(thrownBubble);
					}
				}
			}
			IBubble[] bumpedBubbles = this.GetBubblesToJiggle(thrownBubble.col, thrownBubble.row);

			foreach (IBubble bubble in bumpedBubbles)
			{
				this.StartCoroutine(this.Jiggle(bubble, currentIndex));
			}

			// The cell list is fetched again because placement, activation and touch handlers may
			// have changed the board.
			size = this.Board.GetAllCellsNonAlloc(ref PreAllocatedBubbleCache);
			for(int i = 0 ; i < size ; i++)
			{
				IBubble existingBubble = PreAllocatedBubbleCache[i];
				var handler = existingBubble as IHandleBubbleLanded;
				if (handler != null)
				{
					handler.OnBubbleLanded(thrownBubble);
				}
			}

			foreach(IBubbleManager mgr in m_bubbleManagerCollection)
				mgr.OnBubbleLandedOnBoard(thrownBubble, hitBubble, this.Board);
		}

		/// <summary>
		/// Collects live bubbles within two hex steps of the origin: first the direct neighbors,
		/// then each neighbor's neighbors except the origin cell. The hash set keeps a bubble
		/// reached through two first-ring neighbors from jiggling twice. Popped, dropped and
		/// scheduled bubbles are skipped.
		/// </summary>
		protected virtual IBubble[] GetBubblesToJiggle(int originCol, int originRow)
		{
			var bubblesToJiggle = new HashSet<IBubble>();

			VectorHex origin = VectorHex.FromColumnRowCoordinates(originCol, originRow);

			// m_tempNeighborArray variable MUST have a Length of 6
			if (this.m_tempNeighborArray == null || this.m_tempNeighborArray.Length != 6)
			{
				LogIt.Error(this, "neighborIndices should have Length 6");
				this.m_tempNeighborArray = new VectorHex[6];
			}

			VectorHex.GetNeighborsNonAlloc(origin, this.m_tempNeighborArray);

			var neighborsToJiggle = new HashSet<VectorHex>();

			// First gather all neighbors surrounding the target and add them to bubblesToJiggle
			foreach (VectorHex bubbleIndex in this.m_tempNeighborArray)
			{
				if (!this.Board.IsValidGridPosition(bubbleIndex))
				{
					continue;
				}

				List<IBubble> cells = this.Board.GetCells(bubbleIndex);
				foreach (IBubble bubble in cells)
				{
					if (bubble.isScheduledToPop || bubble.isPopped || bubble.isDropped)
					{
						continue;
					}

					bubblesToJiggle.Add(bubble);
					neighborsToJiggle.Add(new VectorHex(bubbleIndex));
				}
			}

			// Then for each of those neighbors try to find their neighbors, and add those into bubblesToJiggle
			foreach (VectorHex index in neighborsToJiggle)
			{
				// Overwriting the shared buffer here is harmless, because the first ring was
				// already read out into neighborsToJiggle.
				VectorHex[] neighborIndices = this.m_tempNeighborArray;

				VectorHex.GetNeighborsNonAlloc(index, neighborIndices);

				foreach (VectorHex neighborIndex in neighborIndices)
				{
					if (!this.Board.IsValidGridPosition(neighborIndex))
					{
						continue;
					}

					if (neighborIndex.col == originCol && neighborIndex.row == originRow)
					{
						continue;
					}

					List<IBubble> cells = this.Board.GetCells(neighborIndex);
					foreach (IBubble indexBubble in cells)
					{
						if (indexBubble.isScheduledToPop || indexBubble.isPopped || indexBubble.isDropped)
						{
							continue;
						}

						bubblesToJiggle.Add(indexBubble);
					}
				}
			}

			IBubble[] list = new IBubble[bubblesToJiggle.Count];
			bubblesToJiggle.CopyTo(list, 0);
			return list;
		}

		/// <summary>
		/// Pushes the bubble away from the landing cell by 30% of a cell radius (radius 0.5 gives
		/// 0.15 units), then eases it back toward its own cell each frame. The bubble stops early
		/// if it pops, drops or is scheduled to pop.
		/// </summary>
		private IEnumerator Jiggle(IBubble bumpedBubble, VectorHex thrownLandingPosition)
		{
			this.m_jigglingBubbles++;

			if (bumpedBubble.isDropped || bumpedBubble.isPopped || bumpedBubble.isScheduledToPop)
			{
				this.m_jigglingBubbles--;
				yield break;
			}

			Vector2 landingWorldPosition = this.Board.GetWorldPosition(thrownLandingPosition);
			Vector2 bumpDirection = landingWorldPosition - (Vector2)bumpedBubble.gameObject.transform.position;

			bumpDirection = bumpDirection.normalized * this.Board.cellRadius * 2f * 0.15f;

            bumpedBubble.gameObject.transform.position = bumpedBubble.gameObject.transform.position - (Vector3)bumpDirection;

			float distanceFromTargetSqr;
			do
			{
				yield return null;

				if (bumpedBubble.isDropped || bumpedBubble.isPopped || bumpedBubble.isScheduledToPop)
				{
					this.m_jigglingBubbles--;
					yield break;
				}

				// The target is read every frame from the bubble's current cell, and only x and y
				// are eased, keeping the bubble's depth.
				Vector3 target = this.Board.GetWorldPosition(bumpedBubble.Position);
				target.z = bumpedBubble.gameObject.transform.position.z;

				// Each frame covers deltaTime * 5 of the remaining gap, about 8% at 60 frames per
				// second; the loop ends below a squared distance of 1e-5 (about 0.003 units) and
				// then snaps exactly into place.
				bumpedBubble.gameObject.transform.position = Vector3.Lerp(bumpedBubble.gameObject.transform.position, target, Time.deltaTime * 5);

				distanceFromTargetSqr = (target - bumpedBubble.gameObject.transform.position).sqrMagnitude;
			} while (distanceFromTargetSqr >= 1e-5f);

			Vector3 finalTarget = this.Board.GetWorldPosition(bumpedBubble.Position);
			bumpedBubble.gameObject.transform.position = finalTarget;
			
			this.m_jigglingBubbles--;
		}

		public void DropUnanchoredBubbles()
		{
			this.m_dropUnanchoredBubbles.Execute();
		}

		/// <summary>
		/// Only bubbles still on the board and not already popping, popped or dropped are told to
		/// drop, so each leaves once.
		/// </summary>
		public void DropAllBubbles()
		{
			IBubble[] cells = this.Board.cells;
			foreach (IBubble eachCell in cells)
			{
				if (eachCell == null)
				{
					continue;
				}

				if (eachCell.isScheduledToPop)
				{
					continue;
				}

				if (eachCell.isDropped)
				{
					continue;
				}

				if (eachCell.isPopped)
				{
					continue;
				}

				eachCell.Drop();
			}
		}

		/// <summary>
		/// The level is won by the cheat flag or when the board reports no bubbles left.
		/// </summary>
		public virtual bool IsGameWon()
		{
			if (this.m_isWinCheatActivated)
			{
				return true;
			}

			return this.Board.GetSize() == 0;
		}

		public virtual bool IsGameLost()
		{
			// Lost once the queue has no bubbles left to give; a second chance raises the count
			// again.
			return this.BubbleQueue.bubbleCount <= 0;
		}

		public void Intro()
		{
			if(this.IntroEvent != null)
			{
				this.IntroEvent();
			}
		}

		public void StartTurn()
		{
			this.StartCoroutine(this.StartTurnRoutine());
		}

		protected virtual IEnumerator StartTurnSequence()
		{
			yield break;
		}

		/// <summary>
		/// The overridable sequence finishes first; then the turn is counted, turn-start handlers
		/// run, unanchored bubbles drop, and only then is TurnStartEvent raised.
		/// </summary>
		private IEnumerator StartTurnRoutine()
		{
			yield return this.StartCoroutine(this.StartTurnSequence());

			this.TurnCount++;

			IBubble[] bubbles = this.Board.cells;

			foreach (IBubble eachCell in bubbles)
			{
				var handler = eachCell as IHandleTurnStart;
				if (handler != null)
				{
					handler.OnTurnStart();
				}
			}

			this.DropUnanchoredBubbles();

			if (this.TurnStartEvent != null)
			{
				this.TurnStartEvent();
			}
		}

		public void EndTurn()
		{
			this.StartCoroutine(this.EndTurnRoutine());
		}

		protected virtual IEnumerator EndTurnSequence()
		{
			yield break;
		}

		/// <summary>
		/// Same order as the turn start, but with turn-end handlers and no turn count change.
		/// </summary>
		private IEnumerator EndTurnRoutine()
		{
			yield return this.StartCoroutine(this.EndTurnSequence());

			IBubble[] cells = this.Board.cells;
			foreach (IBubble bubble in cells)
			{
				var handler = bubble as IHandleTurnEnd;
				if (handler != null)
				{
					handler.OnTurnEnd();
				}
			}

			this.DropUnanchoredBubbles();

			if (this.TurnEndEvent != null)
			{
				this.TurnEndEvent();
			}
		}

		/// <summary>
		/// WinEventStart fires at once, before the win sequence; GameOverEvent(true) follows only
		/// when the sequence ends. Lose raises no start event.
		/// </summary>
		public void Win()
		{
			if(this.WinEventStart != null)
			{
				this.WinEventStart();
			}
			this.StartCoroutine(this.WinRoutine());
		}

		protected virtual IEnumerator WinSequence()
		{
			yield break;
		}

		private IEnumerator WinRoutine()
		{
			yield return this.StartCoroutine(this.WinSequence());
			this.GameIsOver = true;

			if (this.GameOverEvent != null)
			{
				this.GameOverEvent(true);
			}
		}

		public void Lose()
		{
			this.StartCoroutine(this.LoseRoutine());
		}

		protected virtual IEnumerator LoseSequence()
		{
			yield break;
		}

		private IEnumerator LoseRoutine()
		{
			yield return this.StartCoroutine(this.LoseSequence());
			this.GameIsOver = true;

			if (this.GameOverEvent != null)
			{
				this.GameOverEvent(false);
			}
		}

		public void SecondChance()
		{
			this.StartCoroutine(this.SecondChanceRoutine());
		}

		/// <summary>
		/// Sets the remaining count from the game constant, or 5 when it is missing, then fills the
		/// queue up to the smaller of its size and that count. Example: size 3, count 5, one bubble
		/// queued: two more are generated.
		/// </summary>
		private IEnumerator SecondChanceSequence()
		{
			// generate remaining bubbles required
			int requiredMinimumBubbles;
			if (GameConstants.TryGetInt("SECOND_CHANCE_BUBBLES_GIVEN", out requiredMinimumBubbles))
			{
				this.BubbleQueue.bubbleCount = requiredMinimumBubbles;
			}
			else
			{
				LogIt.Error("BubbleShooter", "Failed to get SecondChanceBubblesGiven");
				this.BubbleQueue.bubbleCount = 5;
			}

			while (this.BubbleQueue.bubbles.Length < this.BubbleQueue.size &&
				   this.BubbleQueue.bubbles.Length < this.BubbleQueue.bubbleCount)
			{
				bool generatedNextBubble = this.BubbleQueue.GenerateNextBubble();
				if (!generatedNextBubble)
				{
					Debug.LogError("There was a problem generating all the bubbles needed for the second chance!");
					break;
				}
			}
			this.BubbleQueue.Reposition();

			yield break;
		}

		/// <summary>
		/// GameIsOver is cleared only after the queue is refilled, and SecondChanceEvent is raised
		/// last.
		/// </summary>
		private IEnumerator SecondChanceRoutine()
		{
			yield return this.StartCoroutine(this.SecondChanceSequence());
			this.GameIsOver = false;
			this.DispatchSecondChance();
		}

		/// <summary>
		/// Pause does nothing unless input is on and the game is not yet paused, so Resume
		/// re-enables input only after a Pause that actually turned it off.
		/// </summary>
		public void Pause()
		{
			if (!this.InputEnabled || this.Paused == true)
			{
				return;
			}
			
			this.Paused = true;
			this.InputEnabled = false;
		}

		public void Resume()
		{
			if (!this.Paused)
			{
				return;
			}

			this.InputEnabled = true;
			this.Paused = false;
		}
		
		/// <summary>
		/// Every bubble manager gets the board once per frame.
		/// </summary>
		protected virtual void Update()
		{
			foreach(IBubbleManager mgr in m_bubbleManagerCollection)
			{
				mgr.OnUpdate(this.Board);
			}
		}

		protected void OnDestroy()
		{
			this.UnBind();
		}

		/// <summary>
		/// Any anchor bubble on the board pins the first row to 0; otherwise the board's first
		/// occupied row is used.
		/// </summary>
		private void UpdateFirstRowIndex()
		{
			bool hasAnchor = false;

			int numOfBubblesOnBoard = this.Board.GetAllCellsNonAlloc(ref PreAllocatedBubbleCache);

			for(int i = 0 ; i < numOfBubblesOnBoard ; i++)
			{
				IBubble eachBubble = PreAllocatedBubbleCache[i];
				if (!eachBubble.isAnchor)
				{
					continue;
				}

				hasAnchor = true;
				break;
			}

			this.FirstRowIndex = hasAnchor ? 0 : this.Board.firstOccupiedRow;
		}

		/// <summary>
		/// Moves the ceiling to the first row's local height while keeping its x and z, then picks
		/// one of two texture offsets depending on whether that row's local x is above 0.6.
		/// </summary>
		private void UpdateCeilingPosition()
		{
			int firstOccupiedRow = this.FirstRowIndex;

			// Reposition based on anchor
			VectorHex firstOccupiedRowIndex = VectorHex.FromColumnRowCoordinates(0, firstOccupiedRow);
			var firstOccupiedRowLocalPosition = this.Board.GetLocalPosition(firstOccupiedRowIndex);
			Vector3 adjustedCeilingLocalPosition = this.Board.ceiling.localPosition;
			adjustedCeilingLocalPosition.y = firstOccupiedRowLocalPosition.y;
			this.Board.ceiling.localPosition = adjustedCeilingLocalPosition;
			
			int firstOccupiedOnBoard = this.Board.firstOccupiedRow;
			int lastOccupiedOnBoard = this.Board.lastOccupiedRow;
			int numOfOccupiedRow = lastOccupiedOnBoard - firstOccupiedOnBoard + 1;
				
			this.Board.ceiling.GetComponentInChildren<Renderer>().material.mainTextureOffset = firstOccupiedRowLocalPosition.x > 0.6f ? 
			                                                                                    new Vector2(0.03f, -0.04f) : 
			                                                                                    new Vector2(-0.45f, -0.04f);
		}
	}
}
