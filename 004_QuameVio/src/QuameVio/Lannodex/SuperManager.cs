using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Super meter logic. It decides which popped or dropped bubbles count toward the super, feeds
	/// them to a SuperFillContainer, and signals the moment the meter fills. When the meter is
	/// full, ActivateSuper puts the super bubble into the queue. Init must run first because it
	/// creates the container that SuperValueUpdated and most methods use. LoadSuperStuff then sets
	/// the super type, color, required count and board for a level. Shots of super types never add
	/// fill, and SetSuperBlock can switch filling off.
	/// </summary>
	public class SuperManager : MonoBehaviour
	{
		public enum PopOrDrop
		{
			Unknown,
			Pop,
			Drop,
			OtherMove
		}
		
		/// <summary>
		/// Forwards subscriptions to the container, so subscribing before Init throws a
		/// NullReferenceException.
		/// </summary>
		public event Action<float> SuperValueUpdated
		{
			add
			{
				m_superContainer.SuperFillChanged += value;
			}
			remove
			{
				m_superContainer.SuperFillChanged -= value;
			}
		}
		
		public event Action SuperActivatedEvent;
		
		public event Action SuperCompletelyFilled;
		
		public bool supersAreEnabled { get; private set; }

		/// <summary>
		/// Scales every increment, and fractions are kept. For example, 1.5 turns one counted
		/// bubble into 1.5.
		/// </summary>
		public float fillMultiplier = 1;

		[SerializeField]
		private AudioClip m_superSfx;
		/// <summary>
		/// While true, CanFillSuperMeter returns false for every bubble.
		/// </summary>
		private bool m_fillSuperBlocked;

		private SuperFillContainer m_superContainer;
		private SmurfBoard m_mivilinBoard;
		private BubbleQueue m_bubbleQueue;

		private BubbleLauncher m_bubbleLauncher;

		public BubbleColorMask superColor { get; private set; }

		public float fillValue => m_superContainer.fillValue;

		public string superType { get; private set; }
		
		public void PlaySuperAnim( IBubble poppedSuperBubble)
		{
			if (m_mivilinBoard.smurfAnim != null)
			{
				m_mivilinBoard.smurfAnim.Super();
			}
		}

		void PlaySuperMeterFilledSfx()
		{
			if (m_superSfx == null)
			{
				LogIt.Error(nameof(SuperManager), "Missing m_superSfx");
				return;
			}
			AudioManager.instance.PlaySFXOnceWithinOneSecond(m_superSfx);
		}

		public void Init(BubbleQueue bubbleQueue, BubbleLauncher bubbleLauncher )
		{
			m_superContainer = new SuperFillContainer();
			m_bubbleQueue = bubbleQueue;
			m_bubbleLauncher = bubbleLauncher;
		}

		public void ActivateSuper()
		{
			// Only a full meter activates, and it is reset only after the bubble is inserted.
			if (m_superContainer.fillValue < 1f)
			{
				return;
			}

			//insert a bubble in bubblequeue
			var superBubbleType = SuperManager.GetSuperBubbleType(superType);
			// An unrecognized superType makes the lookup return -1, and that value is passed on to
			// the queue.
			m_bubbleQueue.InsertBubbleInQueue(superBubbleType);

            m_bubbleQueue.Reposition();

			// The inserted bubble is added to the queue's bubble count.
			m_bubbleQueue.bubbleCount ++;
			
			m_superContainer.Reset();

			SuperActivatedEvent?.Invoke();

			if ( m_mivilinBoard != null && m_mivilinBoard.smurfSfxSuper != null)
			{
				AudioManager.instance.PlaySoundEffect(m_mivilinBoard.smurfSfxSuper);
			}
			
			m_bubbleLauncher.SetBubbleIndexForAimline(superBubbleType);

            QuestEventBus.Publish(QuestType.popAnyBubble, 1);
		}
		
		
		/// <summary>
		/// Maps the level's super name to a bubble type, for example "V Split" to VSplit. Unknown
		/// names, including null, log an error and return -1.
		/// </summary>
		public static int GetSuperBubbleType(string superType)
		{
			switch (superType)
			{
				case "Bomb":
					 return BubbleType.SuperBubble;
				case "Bounce":
					return BubbleType.BounceSuper;
				case "North":
					return BubbleType.NorthSuper;
				case "V Split":
					return BubbleType.VSplit;
			}

			LogIt.Error(nameof(SuperManager), "SuperManager does not recognize superType " + superType);
			return -1;
		}

		public void IncrementSuperIfNeeded(IBubble droppedOrPoppedBubble, PopOrDrop popOrDrop)
		{
			if (CanFillSuperMeter(droppedOrPoppedBubble, popOrDrop))
			{
				//increment
				var beforeValue = m_superContainer.fillValue;
				var amount = 1;
				var superFillBubble = droppedOrPoppedBubble as SuperFillBubble;
				// A SuperFillBubble whose effectApplied is false counts for its own fillAmount
				// instead of 1.
				if (superFillBubble != null && !superFillBubble.effectApplied)
				{
					amount = superFillBubble.fillAmount;
					superFillBubble.effectApplied = false;
				}


				m_superContainer.Increment(amount, fillMultiplier);

				// Fires only when this increment crosses the threshold. For example, 9 of 10 plus
				// 1 goes from 0.9 to 1, and later increments at 1 do not fire again.
				if (beforeValue < 1 && m_superContainer.fillValue >= 1)
				{
					PlaySuperMeterFilledSfx();
					if (SuperCompletelyFilled != null)
					{
						SuperCompletelyFilled.Invoke();
					}
				}
				
				if (supersAreEnabled)
				{
					m_superContainer.DispatchChangedEvent();
				}
			}
		}

		/// <summary>
		/// Pops caused by the four super bubble types never fill the meter.
		/// </summary>
		public bool LastBubbleShotGeneratesSuper()
		{
			if (m_bubbleLauncher.lastBubbleShot == null)
			{
				return false;
			}
			
			var type = m_bubbleLauncher.lastBubbleShot.bubbleType;
			if (type == BubbleType.SuperBubble || type == BubbleType.NorthSuper || type == BubbleType.VSplit || type == BubbleType.BounceSuper)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// A popped double-color bubble counts only if the last shot's color is exactly the super
		/// color and that color is not colorless. A dropped one counts if any of its colors is the
		/// super color. Other PopOrDrop values log an error and return false.
		/// </summary>
		public bool ColorMatchesDoubleColorBubble(IBubble bubble, PopOrDrop popOrDrop)
		{
			// it is wild, but can we see if this thing is a DoubleColorBubble?
			var doubleColorBubble = bubble as DoubleColorBubble;
			if (doubleColorBubble != null)
			{
				if (popOrDrop == PopOrDrop.Pop) // we have to match the last color exactly if we pop it. since wild will never be last
				{
					bool result1 = m_bubbleLauncher.lastBubbleShot.bubbleColorMask == superColor;
					bool result2 = doubleColorBubble != null; //if it's a mivilin bubble we are good.
					bool result3 = superColor != BubbleColorMask.colorless;
					
					return result1 && result2 && result3;
				}
				else if (popOrDrop == PopOrDrop.Drop)
				{
					if (doubleColorBubble.bubbleColorMask.HasAtLeastOneColor(superColor) && superColor != 0)
					{
						return true;
					}
				}
				else
				{
					LogIt.Error(this, "CanFillSuperMeter Unexpected popOrDrop:" + popOrDrop);
				}
			}

			return false;
		}
		
		public bool CanFillSuperMeter( IBubble bubble, PopOrDrop popOrDrop)
		{
			if (!supersAreEnabled || m_fillSuperBlocked)
			{
				return false;
			}
			
			if (!LastBubbleShotGeneratesSuper())
			{
				return false;
			}
			
			// A SuperFillBubble counts only when popped, whatever its color.
			if (bubble is SuperFillBubble)
			{
				return popOrDrop == PopOrDrop.Pop;
			}
			
			// An exact color match counts, except for ghosts. Bubbles that fail are then tried as
			// double-color bubbles.
			var result = superColor != 0 && bubble.bubbleColorMask == superColor;
			
			// ghosts can have the super color but they should never contribute...
			if (bubble is GhostBubble)
			{
				result = false;
			}

			if (!result)
			{
				result = ColorMatchesDoubleColorBubble(bubble, popOrDrop);
			}
			
			return result;
		}

		public void LoadSuperStuff(ILevelData smurfsLevelData, SmurfBoard sBoard, int levelIndex)
		{
			superType = smurfsLevelData.SmurfsData.SuperType;
			
			m_mivilinBoard = sBoard;
			//show board stuff
			m_mivilinBoard.ShowSuperSmurfAnim(superType);
			
			// Supers are on when a type other than "None" is given, and a levelIndex of -1 turns
			// them on regardless.
			supersAreEnabled = !string.IsNullOrEmpty(superType) && superType != "None";
			var fillSuperAmount = smurfsLevelData.SmurfsData.SuperBubblesRequired;
			
			if (levelIndex == -1)
			{
				supersAreEnabled = true;
			}

			if (supersAreEnabled)
			{
				var superColorString = smurfsLevelData.SmurfsData.SuperColor;
				// Only names defined in BubbleColorMask are parsed, otherwise superColor keeps its
				// previous value.
				if (!String.IsNullOrEmpty(superColorString) && Enum.IsDefined(typeof(BubbleColorMask), superColorString))
				{
					superColor = (BubbleColorMask) Enum.Parse(typeof(BubbleColorMask), superColorString);
				}
				else
				{
					LogIt.Warn("How are supers enabled but we have no super color? Old level?");
				}
			}

			m_superContainer.bubblesNeededForSuper = fillSuperAmount;
			// Setting the count and resetting the fill both dispatch, so listeners start from an
			// empty meter.
			m_superContainer.Reset();
		}
		
		public void Fill()
		{
			// Uses the same threshold crossing as IncrementSuperIfNeeded, so filling an already
			// full meter plays no sound and raises no event.
			var beforeValue = m_superContainer.fillValue;
			
			m_superContainer.Fill();
			
			if (beforeValue < 1 && m_superContainer.fillValue >= 1)
			{
				PlaySuperMeterFilledSfx();
				if (SuperCompletelyFilled != null)
				{
					SuperCompletelyFilled.Invoke();
				}
			}
		}

		public void SetSuperBlock(bool isBlocked)
		{
			m_fillSuperBlocked = isBlocked;
		}
	}
}
