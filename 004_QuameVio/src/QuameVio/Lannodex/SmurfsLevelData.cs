/**
 * Data object for each level.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Level data for the bubble-shooter interfaces. Core counts and colors sit in the nested
	/// LevelSettings, mode-specific values sit in SmurfsData behind obsolete lowercase wrappers,
	/// and static helpers derive boss status, the super smurf and collect objectives from any
	/// ILevelData.
	/// </summary>
	public class SmurfsLevelData : QuameVio.BubbleShooter.ILevelData, QuameVio.BubbleShooter.ILevelDataEvents
	{
#region core level settings
		[Serializable]
		public class LevelSettings
		{
			public event Action<int> BubbleCountChangedEvent;

#region primary data members
			private short m_bubbleCount;
			public short bubbleCount
			{
				get { return m_bubbleCount; }
				set
				{
					// Assigning the current value again raises no event; only real changes notify
					// listeners.
					if (m_bubbleCount != value)
					{
						m_bubbleCount = value;

						if (BubbleCountChangedEvent != null)
						{
							BubbleCountChangedEvent(m_bubbleCount);
						}
					}
				}
			}
#endregion

#region Collections
			public ObservedList<BubbleShooter.BubbleColorMask> startingBubbles;
			public List<BubbleShooter.ColorWeightPair> colorWeights;
			/// <summary>
			/// Gives every color mask except colorless a weight of 1, and logs an error if teal is
			/// not among the enumerated values. Example: if GetValues yields colorless plus six
			/// colors, colorWeights holds six pairs, each of weight 1. startingBubbles then gets 50
			/// colorless slots.
			/// </summary>
			public LevelSettings()
			{
				colorWeights = new List<BubbleShooter.ColorWeightPair>();
				BubbleShooter.BubbleColorMask tealMask;
				bool tealFound = false;
				foreach (var colorMask in BubbleShooter.BubbleColorMaskExtensions.GetValues())
				{
					// Despite its name, tealMask holds each enumerated mask in turn.
					tealMask = (BubbleShooter.BubbleColorMask)colorMask;
					if (tealMask != BubbleShooter.BubbleColorMask.colorless)
					{
						BubbleShooter.ColorWeightPair colorWeight = new BubbleShooter.ColorWeightPair(tealMask, 1);
						colorWeights.Add(colorWeight);

						if (tealMask == BubbleShooter.BubbleColorMask.teal)
						{
							tealFound = true;
						}
					}
				}

				if (!tealFound)
				{
					LogIt.Error(this, "Missing Teal.");
				}

				startingBubbles = new ObservedList<BubbleShooter.BubbleColorMask>();
				for(int i = 0; i < 50; i++)
				{
					startingBubbles.Add(BubbleShooter.BubbleColorMask.colorless);
				}
			}
#endregion
		}
#endregion

#region Events
        /// <summary>
        /// Raised through OnBubbleCountChanged whenever levelSettings' count changes, so listeners
        /// here see changes made through bubbleCount or BubbleCount.
        /// </summary>
        public event Action<int> BubbleCountChangedEvent;
        public event Action<int> StarScore1ChangedEvent;
        public event Action<int> StarScore2ChangedEvent;
        public event Action<int> StarScore3ChangedEvent;
        public event Action<int> TargetWinRateChangedEvent;
#endregion

#region Properties and enemy class specific events
		/// <summary>
		/// The obsolete lowercase properties only forward, so old and new names read and write the
		/// same storage.
		/// </summary>
		[Obsolete("Please use GameMode with a capital G instead! This old property should be removed after version 1.10 .")]
		public string gameMode
		{
			get { return GameMode; }
			set { GameMode = value; }
		}

		public string GameMode { get; set; }

		[Obsolete("Please use SmurfsData.BossCounterAttacks instead! This old property should be removed after version 1.10 .")]
		public CounterAttackSetting[] bossCounterAttacks
		{
			// These wrappers read through SmurfsData on each access, so assigning a new SmurfsData
			// changes what they return.
			get { return SmurfsData.BossCounterAttacks; }
			set { SmurfsData.BossCounterAttacks = value; }
		}

		[Obsolete("Please use SmurfsData.SuperColor instead! This old property should be removed after version 1.10 .")]
		public string superColor
		{
			get { return SmurfsData.SuperColor; }
			set { SmurfsData.SuperColor = value; }
		}

		[Obsolete("Use SmurfsData.SuperType instead! This old property should be removed after version 1.10 .")]
		public string superType
		{
			get { return SmurfsData.SuperType; }
			set { SmurfsData.SuperType = value; }
		}

		[Obsolete("Use SmurfsData.FreezeBallsRequired instead! This old property should be removed after version 1.10 .")]
		public short freezeBallsRequired
		{
			get { return SmurfsData.FreezeBallsRequired; }
			set { SmurfsData.FreezeBallsRequired = value; }
		}

		/// <summary>
		/// Forwards to bubbleCount, which forwards to levelSettings; all three names share one
		/// value and one change event.
		/// </summary>
		public short BubbleCount
		{
			get { return bubbleCount; }
			set { bubbleCount = value; }
		}

		[Obsolete("Use SmurfsData.Location instead! This old property should be removed after version 1.10 .")]
		public string location
		{
			get { return SmurfsData.Location; }
			set { SmurfsData.Location = value; }
		}

		[Obsolete("Use SmurfsData.SuperBubblesRequired instead! This old property should be removed after version 1.10 .")]
		public short superBubblesRequired
		{
			get { return SmurfsData.SuperBubblesRequired; }
			set { SmurfsData.SuperBubblesRequired = value; }
		}
#endregion

#region data members
        public LevelSettings levelSettings;
		/// <summary>
		/// Builds fresh settings and fifteen randomizers, r1 through r15, with identical arguments,
		/// then subscribes to the settings' count event.
		/// </summary>
		public SmurfsLevelData()
		{
			levelSettings = new LevelSettings();
			colorRandomizers = new BubbleShooter.ColorRandomizer[]
			{
				new BubbleShooter.ColorRandomizer(RandomType.r1, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r2, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r3, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r4, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r5, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r6, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r7, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r8, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r9, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r10, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r11, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r12, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r13, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r14, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0),
				new BubbleShooter.ColorRandomizer(RandomType.r15, BubbleShooter.RandomMethod.each, 1f, 1, 1, 1, 0, 0)
			};
			levelSettings.BubbleCountChangedEvent += OnBubbleCountChanged;
		}
#endregion

#region interface members
        /// <summary>
        /// Returned as a constant for every instance.
        /// </summary>
        public string version
        {
            get { return "5"; }
        }

        public int rowCount { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public List<BubbleShooter.BubbleTypeBubbleDataPair> bubbles { get; set; }

        /// <summary>
        /// The color probability randomizers.
        /// </summary>
        public BubbleShooter.ColorRandomizer[] colorRandomizers { get; set; }

        public short bubbleCount
        {
            get { return levelSettings.bubbleCount; }
            set { levelSettings.bubbleCount = value; }
        }

        /// <summary>
        /// Excluded from Newtonsoft JSON because the value lives in the public levelSettings field,
        /// which the serializer writes on its own.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ObservedList<BubbleShooter.BubbleColorMask> startingBubbles
        {
            get { return levelSettings.startingBubbles; }
            set { levelSettings.startingBubbles = value; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BubbleShooter.ColorWeightPair[] colorWeights
        {
            // Each get returns a new array, so editing it does not change the stored list. The
            // setter copies a non-empty array into a new list and turns null or empty input into
            // an empty list.
            get { return levelSettings.colorWeights.ToArray(); }
            set { if (value != null && 0 < value.Length)
                {levelSettings.colorWeights = new List<BubbleShooter.ColorWeightPair>(value);}
                else
                {levelSettings.colorWeights = new List<QuameVio.BubbleShooter.ColorWeightPair>();}
}
        }

        /// <summary>
        /// The actual score required to get 1 star.
        /// </summary>
        public int starScore1 { get; set; }

        /// <summary>
        /// The actual score required to get 2 star.
        /// </summary>
        public int starScore2 { get; set; }

        /// <summary>
        /// The actual score required to get 3 star.
        /// </summary>
        public int starScore3 { get; set; }

        /// <summary>
        /// The win rate, in percent, the level is tuned for.
        /// </summary>
        public int targetWinRate { get; set; }

		/// <summary>
		/// Starts as a new LannodexLevelData, so the forwarding wrappers have an object to use
		/// until SmurfsData is reassigned.
		/// </summary>
		private BubbleShooter.LannodexLevelData m_smurfsDataBackingField = new BubbleShooter.LannodexLevelData();
		public BubbleShooter.LannodexLevelData SmurfsData
		{
			get { return m_smurfsDataBackingField; }
			set { m_smurfsDataBackingField = value; }
		}

        /// <summary>
        /// Compares the GameMode string with the enum names BossOnly and BossWithNpc; null data is
        /// not a boss level.
        /// </summary>
        public static bool GetIsBossLevel(BubbleShooter.ILevelData lData)
        {
            if (lData == null) { return false; }
            return lData.GameMode == global::GameMode.BossOnly.ToString()
                || lData.GameMode == global::GameMode.BossWithNpc.ToString();
        }

        /// <summary>
        /// Maps the SuperType string to a smurf id, for example "Bomb" to "HeftySmurf". Null data
        /// returns null without logging; an unknown type logs an error and returns null.
        /// </summary>
        public static string GetSuperSmurfId(BubbleShooter.ILevelData lData)
        {
            if (lData == null) { return null; }

            switch (lData.SmurfsData.SuperType)
            {
                case "North":
                    return "Smurfette";
                case "Bounce":
                    return "ClumsySmurf";
                case "Bomb":
                    return "HeftySmurf";
                case "V Split":
                    return "BrainySmurf";
            }
            LogIt.Error("SmurfsLevelData", "Unable to find superSmurfId for superType " + lData.SmurfsData.SuperType);
            return null;
        }

        public static ItemProgress[] GetLevelCollectObjectives(BubbleShooter.ILevelData lData)
        {
            if (lData == null)
            {
                return null;
            }

            // Boss-only and pop-bubbles modes have no collect objectives and return null, just as
            // null data does.
            if (lData.GameMode == global::GameMode.BossOnly.ToString()
                || lData.GameMode == global::GameMode.PopBubbles.ToString())
            {
                return null;
            }

            //Get all item bubbles
            Dictionary<string, int> itemIdToObjectiveCount = new Dictionary<string, int>();
            // Counts item bubbles by item id. The first NpcBubble sets "RainbowChest" to 1 and
            // stops the scan, so later bubbles are not counted. Example: item A, item A, item B,
            // npc, item C gives A:2, B:1, RainbowChest:1, and C is not counted.
            for (int iBubbleIndex = 0; iBubbleIndex < lData.bubbles.Count; iBubbleIndex++)
            {
                string itemId = null;
                if (lData.bubbles[iBubbleIndex].bubbleType == BubbleType.ItemBubble)
                {
                    itemId = ItemBubble.GetItemId(lData.bubbles[iBubbleIndex].bubbleData);
                }
                else if (lData.bubbles[iBubbleIndex].bubbleType == BubbleType.NpcBubble)
                {
                    itemId = "RainbowChest";
                    itemIdToObjectiveCount[itemId] = 1;
                    break;
                }

                // Bubbles of other types, and item bubbles whose id comes back null or empty, add
                // nothing.
                if (string.IsNullOrEmpty(itemId)) { continue; }

                if (!itemIdToObjectiveCount.ContainsKey(itemId))
                {
                    itemIdToObjectiveCount.Add(itemId, 1);
                }
                else
                {
                    itemIdToObjectiveCount[itemId] += 1;
                }
            }

            // One objective per distinct id, in the dictionary's enumeration order, each starting
            // with before and after quantities of 0 and the counted total.
            ItemProgress[] newObjectives = new ItemProgress[itemIdToObjectiveCount.Count];
            int currentIndex = 0;
            foreach (var kvp in itemIdToObjectiveCount)
            {
                newObjectives[currentIndex].stringId = kvp.Key;
                newObjectives[currentIndex].beforeQuantity = 0;
                newObjectives[currentIndex].afterQuantity = 0;
                newObjectives[currentIndex].totalQuantity = kvp.Value;
                currentIndex += 1;
            }

            return newObjectives;
        }
#endregion

#region event handlers
		/// <summary>
		/// Re-raises the nested settings' count change on this object's own event.
		/// </summary>
		private void OnBubbleCountChanged(int obj)
		{
			if (BubbleCountChangedEvent != null)
			{
				BubbleCountChangedEvent(obj);
			}
		}

		/// <summary>
		/// The finalizer removes the subscription that the constructor added.
		/// </summary>
		~SmurfsLevelData()
		{
			levelSettings.BubbleCountChangedEvent -= OnBubbleCountChanged;
		}
#endregion
    }

}
