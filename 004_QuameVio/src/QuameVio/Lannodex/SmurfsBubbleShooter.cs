/*
 * Extends PlaymakerBubbleShooter with this game's level rules: per-level tallies of popped and
 * dropped bubbles, collection goals, boosters placed into the bubble queue, the super meter
 * through SuperManager, and reporting to quests, challenges and seasonal events. Board events
 * arrive through the overridden OnBubblePopped, OnBubbleDropped and OnBubbleAddedOnBoard hooks.
 * These update per-turn and per-level counters that IsGameWon, the bonus fireworks and
 * TriggerNewBubblesPoppedQuest read. Load stores levelData, the collection goal and the
 * rainbow-chest flag for later use. IntroSequence then spends and plays pre-level boosters and
 * then streak boosters, waiting on each group's end event. StartTurnSequence resets the per-turn
 * state, and the win and lose sequences stop the super loop sound and flush the per-level tallies
 * into quest events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
    public class SmurfsBubbleShooter : PlaymakerBubbleShooter {

        /// <summary>
        /// Raised each time the fireworks effect is spawned. It starts as an empty delegate, so
        /// ActivateBonusFireworks can invoke it without a null check.
        /// </summary>
        public System.Action BonusFireworksStartedEvent = delegate { };

        /// <summary>
        /// Owns the super meter. It is filled by the pre-level SuperFill booster, incremented when
        /// popped-bubble particles reach the meter, and started through ActivateSuper.
        /// </summary>
        [SerializeField] private SuperManager m_superManager;
        public SuperManager super { get { return m_superManager; } }
        
        [SerializeField] GameObject m_fireworksVFX;
        /// <summary>
        /// The fireworks instance spawned this turn. While it is set, ActivateBonusFireworks spawns
        /// no other; StartTurnSequence clears it so the next turn can spawn one again.
        /// </summary>
        GameObject m_currentFireworksVFX;
        
        [SerializeField] private AudioClip m_fireworksShortSFX;

        [SerializeField] private AudioClip m_starShowerSfx;
        [SerializeField] private AudioClip m_starBubbleIntroSfx;
        [SerializeField] private GameObject m_starBubbleIntroVFXPrefab;
        
        /// <summary>
        /// StarShowerActivationSequence waits this many seconds after shuffling before it converts
        /// bubbles. The interval is the wait between stars, and the scale duration is how long each
        /// star grows from zero to full size.
        /// </summary>
        [SerializeField] private float m_starBubblePopDelay = 1.0f;
        [SerializeField] private float m_starBubblePopInterval = 0.25f;
        [SerializeField] private float m_starBubbleScaleDuration = 0.3f;

        [SerializeField] private GameObject m_moreBubblesAnimationPrefab;
        /// <summary>
        /// Seconds the more-bubbles animation plays before the extra bubbles are added to the queue
        /// count.
        /// </summary>
        [SerializeField] private float m_moreBubblesAnimationDuration = 2f;
        
        [SerializeField] private GameObject m_streakVerticalZapBoosterAnimPrefab;
        /// <summary>
        /// Each streak duration is how long its prefab instance stays under the launcher before it
        /// is destroyed and the booster is applied.
        /// </summary>
        [SerializeField] private float m_streakVerticalZapAnimationDuration = 1f;
        [SerializeField] private GameObject m_streakHorizontalZapBoosterAnimPrefab;
        [SerializeField] private float m_streakHorizontalZapAnimationDuration = 1f;
        [SerializeField] private GameObject m_streakSuperFillBoosterAnimPrefab;
        [SerializeField] private float m_streakSuperFillBoosterAnimationDuration = 1f;
        [SerializeField] private AudioClip m_rainbowBubbleActivationSfx;
        [SerializeField] private AudioClip m_horizontalZapActivationSfx;
        [SerializeField] private AudioClip m_verticalZapActivationSfx;
        [SerializeField] private AudioClip m_colorClearActivationSfx;
        [SerializeField] private AudioClip m_increasedSuperFillRateActivationSfx;
        [SerializeField] private AudioClip m_moreBubblesActivationSfx;
        [SerializeField] private AudioClip m_verticalZapStreakActivationSfx;
        [SerializeField] private AudioClip m_horizontalZapStreakActivationSfx;
        
        /// <summary>
        /// Passed with levelIndex to the first-time-user check that makes ActivateStreakBoosters
        /// skip streak rewards on that level.
        /// </summary>
        [SerializeField] private BoosterDatabase m_boosterDatabase;
        
        /// <summary>
        /// Shake intensity used when a colored bubble reports that it would trigger a big drop.
        /// </summary>
        [SerializeField] private float m_bigBubbleDropScreenshakeIntensity;

        [SerializeField] private AudioClip m_superActivateLoopSfx;
        /// <summary>
        /// Id returned by AudioManager when the looping super sound starts. StopSuperLoopSfx uses
        /// it to end that loop on a throw, a win or a loss.
        /// </summary>
        private int m_superActivateLoopSfxId;
        
        /// <summary>
        /// Set by Load and read by ActivateStreakBoosters for the first-time-user check.
        /// </summary>
        public int levelIndex;
        
        private ChallengeManager _mChallengeManager;
        /// <summary>
        /// Challenge state fetched by SetupDataForModes. Outside mini-map levels it receives pops,
        /// drops, super activations and the win.
        /// </summary>
        public ActiveChallengeData challengeData;
        /// <summary>
        /// Replaced only when a seasonal event is in progress, so it can keep a value from an
        /// earlier SetupDataForModes call.
        /// </summary>
        public ActiveSeasonalEvent activeSeasonalEventData;

        /// <summary>
        /// Ids of bubbles that FlagAsStreakBooster has marked as streak-reward boosters, tested by
        /// IsStreakBooster.
        /// </summary>
        private HashSet<int> m_freeBubbles;

        public bool isCollectionLevel {
            get;
            private set;
        }

        /// <summary>
        /// Bubbles popped or dropped since the current throw started. Reaching 10 triggers the
        /// bonus fireworks.
        /// </summary>
        private int m_bubblesDroppedOrPoppedThisTurn;
        /// <summary>
        /// Pops and drops this turn, not counting the bubble the launcher last shot. Reset at each
        /// turn start.
        /// </summary>
        public int nonThrownBubblesPoppedThisTurn {
            get;
            private set;
        }

        /// <summary>
        /// Reused six-entry buffer that VectorHex.GetNeighborsNonAlloc fills in GetBubblesToJiggle.
        /// </summary>
        VectorHex[] neighborIndices = new VectorHex[6];
        
        public event System.Action CollectionCountUpdated;
        public event System.Action PrelevelBoosterActivationSequenceEndEvent;
        public event System.Action IncreasedSuperFillActivationEvent;
        public event System.Action StreakBoosterActivationSequenceEndEvent;
        public event System.Action AddedBubblesEvent;

        /// <summary>
        /// ItemBubbles popped or dropped this level. Published as a quest event and zeroed by
        /// TriggerNewBubblesPoppedQuest.
        /// </summary>
        private int m_newCollectionBubblesPoppedThisLevel;
        /// <summary>
        /// Returns the single-color pop and drop tally. TriggerNewBubblesPoppedQuest resets that
        /// tally to zero on a win or a loss.
        /// </summary>
        public int bubblesPoppedThisLevel {
            get { return m_newBubblesPoppedThisLevel; }
        }

        public int collectionBubblesThisLevel {
            get { return m_newCollectionBubblesPoppedThisLevel; }
        }

        /// <summary>
        /// Per-level tallies of single-color bubbles popped or dropped, excluding
        /// NearbyBubbleClear. Each color tally counts only bubbles whose mask is that color, and
        /// all of them are published and zeroed in TriggerNewBubblesPoppedQuest.
        /// </summary>
        private int m_newBubblesPoppedThisLevel;
        private int m_newRedBubblesPoppedThisLevel;
        private int m_newBlueBubblesPoppedThisLevel;
        private int m_newGreenBubblesPoppedThisLevel;

        /// <summary>
        /// Boosters chosen before the level. ActivatePrelevelBoosters treats null and empty alike
        /// and ends at once.
        /// </summary>
        public HashSet<BoosterType> prelevelBoosters {
            get;
            set;
        }
        
        /// <summary>
        /// Buffer that Board.GetAllCellsNonAlloc fills in IsGameWon. It is passed by ref, so the
        /// call can replace the array.
        /// </summary>
        private IBubble[] m_allBubblesForIsGameWonCheck;
        private bool m_isSuperActive;

        /// <summary>
        /// Collection progress: NpcBubbles with isCenter that are popped or dropped, plus
        /// ItemBubbles whose drop has ended.
        /// </summary>
        private int m_totalCollectionCollected;
        public int totalCollectionCollected {
            get { return m_totalCollectionCollected; }
        }

        /// <summary>
        /// Collected count needed to win a collection level. Only LoadCollectionStuff sets it, and
        /// only for such levels.
        /// </summary>
        private int m_collectionGoalCount;
        public int collectionGoalCount {
            get { return m_collectionGoalCount; }
        }

        /// <summary>
        /// Per-booster usage counts, read through usedBoosters.
        /// </summary>
        private Dictionary<BoosterType, int> m_usedBoosters;

        protected override void Initialize() {
            base.Initialize();
            // Replaced on every Initialize, so streak flags from an earlier level do not carry
            // over.
            m_freeBubbles = new HashSet<int>();
            BubbleQueueLowWarning queueWarning = BubbleLauncher.GetComponent<BubbleQueueLowWarning>();
            if(queueWarning != null) {
                queueWarning.BindTo(this);
            }
            // The existing dictionary is cleared rather than replaced, so a reference obtained
            // from usedBoosters stays the live object after re-initialization.
            if (m_usedBoosters == null) {
                m_usedBoosters = new Dictionary<BoosterType, int>();
            } else {
                m_usedBoosters.Clear();
            }
            WinEventStart += WinEventSmurfs; //This has to be in its own set,
                                             //because we want it to come before
                                             //wins in other game subclasses
            m_superManager.Init(BubbleQueue, BubbleLauncher);
        }

        /// <summary>
        /// Hooks the board's SuperActivated to the super animation before the base binding runs.
        /// UnBind removes that hook before the base unbinding in the same way.
        /// </summary>
        protected override void Bind() {
            BindToMivilinBoard();
            base.Bind();
        }

        private void BindToMivilinBoard() {
            SmurfBoard board = Board as SmurfBoard;
            // With any board type other than SmurfBoard the super animation is never hooked up;
            // this is logged rather than thrown so the level can still run.
            if(board == null) {
                Debug.LogError("SmurfsBubbleShooter should have a SmurfBoard assigned.");
                return;
            }
            board.SuperActivated += super.PlaySuperAnim;
        }

        protected override void UnBind() {
            UnbindFromMivilinBoard();
            base.UnBind();
        }

        private void UnbindFromMivilinBoard() {
            SmurfBoard board = Board as SmurfBoard;
            if(board != null) {
                board.SuperActivated -= super.PlaySuperAnim;
            }
        }

        /// <summary>
        /// Stores the index and level data, loads the super and collection settings and detects
        /// rainbow chests, all before base.Load runs with the same data.
        /// </summary>
        public override void Load(ILevelData levelData, int levelIndex, bool testing) {
            this.levelIndex = levelIndex;
            var smurfsLevelData = levelData;
            this.levelData = smurfsLevelData;
            SmurfBoard mivilinBoard = Board as SmurfBoard;
            super.LoadSuperStuff(smurfsLevelData, mivilinBoard, levelIndex);
            LoadCollectionStuff(smurfsLevelData);
            hasRainbowChest = HasRainbowChests(levelData);
            base.Load(levelData, levelIndex, testing);
        }
        public ILevelData levelData { get; protected set; }
        
        /// <summary>
        /// For a non-collection level the goal keeps its old value; IsGameWon reads it only when
        /// isCollectionLevel is true.
        /// </summary>
        protected void LoadCollectionStuff(ILevelData levelDataToLoad) {
            isCollectionLevel = IsCollectionLevel(levelDataToLoad);
            if(isCollectionLevel) {
                m_collectionGoalCount = GetCollectionGoalCount(levelDataToLoad);
            }
        }
        
        /// <summary>
        /// Nothing here clears activeSeasonalEventData when no seasonal event is running.
        /// </summary>
        public void SetupDataForModes() {
            challengeData = ChallengeManager.GetCurrentChallengeState();
            if(SeasonalEventManager.seasonalEventInProgress) {
                activeSeasonalEventData = SeasonalEventManager.GetCurrentSeasonalEventState();
            }
        }
        
        /// <summary>
        /// Counts NpcBubble entries, but the first Npccenterbubble ends the scan with a goal of 1.
        /// Example: NpcBubble, NpcBubble, Npccenterbubble gives 1; three NpcBubbles and no center
        /// give 3. A level with neither gives 0, which IsGameWon treats as met from the start.
        /// </summary>
        private int GetCollectionGoalCount(ILevelData lData) {
            int goalCount = 0;
            for(int i = 0; i < lData.bubbles.Count; i++) {
                if(lData.bubbles[i].bubbleType == BubbleType.NpcBubble) {
                    goalCount += 1;
                } else if(lData.bubbles[i].bubbleType == BubbleType.Npccenterbubble) {
                    return 1;
                }
            }

            return goalCount;
        }
        
        /// <summary>
        /// True at the first CelebrationChest entry; false for a list without one, including an
        /// empty list.
        /// </summary>
        protected bool HasRainbowChests(ILevelData levelDataToInspect) {
            for(int i = 0; i < levelDataToInspect.bubbles.Count; i++) {
                if(levelDataToInspect.bubbles[i].bubbleType
                    == BubbleType.CelebrationChest) {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Called for the pre-level SuperFill booster.
        /// </summary>
        internal void FillSuperMeter() {
            super.Fill();
        }
        
        /// <summary>
        /// After a swap the aim line follows the new active bubble's type. Nothing changes when the
        /// queue has no active bubble.
        /// </summary>
        protected override void OnBubbleSwapped() {
            base.OnBubbleSwapped();
            IBubble activeBubble = BubbleQueue.activeBubble;
            if(activeBubble != null) {
                BubbleLauncher.SetBubbleIndexForAimline(activeBubble.bubbleType);
            }
        }

        protected override void OnBubbleAddedOnBoard(IBubble bubble) {
            base.OnBubbleAddedOnBoard(bubble);
            var coloredBubble = bubble as ColoredBubble;
            if((coloredBubble != null)) {
                // ColoredBubbles report when they would cause a big drop.
                // OnBubbleWouldTriggerLargeDrop shakes the screen once per bubble.
                coloredBubble.WouldTriggerBigDropEvent += OnBubbleWouldTriggerLargeDrop;
            }
            
            var triplebutton = bubble as TripleDentGumBubble;
            if((triplebutton != null)) {
                triplebutton.ResolveDependency(BubbleQueue);
            }
            
            // Removing before adding keeps a single subscription if the same bubble is added to
            // the board more than once.
            bubble.ParticlesReachedMeterEvent -= OnBubbleParticlesReachedMeter;
            bubble.ParticlesReachedMeterEvent += OnBubbleParticlesReachedMeter;
        }

        /// <summary>
        /// Unsubscribes first, so each subscription made in OnBubbleAddedOnBoard gives at most one
        /// super increment, counted as a pop.
        /// </summary>
        protected virtual void OnBubbleParticlesReachedMeter(IBubble bubble) {
            bubble.ParticlesReachedMeterEvent -= OnBubbleParticlesReachedMeter;
            super.IncrementSuperIfNeeded(bubble, SuperManager.PopOrDrop.Pop);
        }
        
        protected override void OnBubbleLauncherStartedThrow(IBubble thrownBubble) {

            // Throwing a color-clear booster puts bubbles back on the layers saved when it was
            // activated.
            if(thrownBubble is ColorClearBoosterBubble) {
                RestoreAllBubblesToOriginalLayer();
            }

            // Each throw takes one bubble from the level stats. It also restarts the per-throw pop
            // counter that drives the fireworks.
            UserLevelStats.bubblesRemaining--;
            UserLevelStats.bubblesUsed++;
            m_bubblesDroppedOrPoppedThisTurn = 0;
            
            // Each thrown booster type publishes its own quest event with a count of one.
            if (thrownBubble.bubbleType == BubbleType.RainbowBubble) 
                QuestEventBus.Publish((int)EQuestCategory.UsedRainbowBubble, 1);
            
            if (thrownBubble.bubbleType == BubbleType.ColorClearBooster) 
                QuestEventBus.Publish((int)EQuestCategory.UsedColorClearBubble, 1);
            
            if (thrownBubble.bubbleType == BubbleType.HorizontalZapBubble) 
                QuestEventBus.Publish((int)EQuestCategory.UsedHorizontalZapBubble, 1);
            
            if (thrownBubble.bubbleType == BubbleType.VerticalZapBubble) 
                QuestEventBus.Publish((int)EQuestCategory.UsedVerticalZapBubble, 1);

            // Any super loop sound stops as soon as a bubble leaves the launcher.
            StopSuperLoopSfx();
            
            base.OnBubbleLauncherStartedThrow(thrownBubble);
        }

       
        /// <summary>
        /// Records the pop in collection, challenge, seasonal, quest and user-stat tallies before
        /// the base handler runs.
        /// </summary>
        protected override void OnBubblePopped(IBubble bubble) {
            CheckForCollectionProgress(bubble);
            
            // Mini-map levels report nothing to challenges or seasonal events.
            if(!BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false)) {
                if(challengeData != null && ChallengeManager.challengeIsInProgress) {
                    challengeData.BubblePopped(bubble);
                }

                if(activeSeasonalEventData != null) {
                    activeSeasonalEventData.BubblePopped(bubble);
                }
            }
            if(bubble != BubbleLauncher.lastBubbleShot) {
                nonThrownBubblesPoppedThisTurn++;
            }
            // A popped PlusBubble adds three bubbles to the queue through UpdateIfPlusBubble.
            if(bubble is PlusBubble) {
                UpdateIfPlusBubble((PlusBubble)bubble);
            }
            m_bubblesDroppedOrPoppedThisTurn++;
            
            // ItemBubbles count toward the quest tally and user stats here. Their collection
            // progress is counted separately, when their drop ends.
            if(bubble is ItemBubble) {
                m_newCollectionBubblesPoppedThisLevel++;
                UserLevelStats.collectedItems++;
            }

            // Example: a single-color red bubble adds one to the total and one to the red tally. A
            // multicolor bubble or a NearbyBubbleClear adds to neither.
            if(bubble.bubbleColorMask.IsSingleColor() && bubble.bubbleType != BubbleType.NearbyBubbleClear) {
                m_newBubblesPoppedThisLevel++;
                UserLevelStats.bubblesRemoved++;
            }
            
            if (bubble.bubbleColorMask.IsSingleColor() && bubble.bubbleType != BubbleType.NearbyBubbleClear &&
                bubble.bubbleColorMask.IsColor(BubbleColorMask.red)) {
                m_newRedBubblesPoppedThisLevel++;
            }
            
            if (bubble.bubbleColorMask.IsSingleColor() && bubble.bubbleType != BubbleType.NearbyBubbleClear &&
                bubble.bubbleColorMask.IsColor(BubbleColorMask.blue)) {
                m_newBlueBubblesPoppedThisLevel++;
            }
            
            if (bubble.bubbleColorMask.IsSingleColor() && bubble.bubbleType != BubbleType.NearbyBubbleClear &&
                bubble.bubbleColorMask.IsColor(BubbleColorMask.green)) {
                m_newGreenBubblesPoppedThisLevel++;
            }

            // Checked after the counter rises, so the tenth pop or drop of a throw is the one that
            // spawns the fireworks.
            ActivateBonusFireworks();
            base.OnBubblePopped(bubble);
        }

        /// <summary>
        /// Mirrors OnBubblePopped for dropped bubbles, except that PlusBubbles add no bubbles here.
        /// Challenge and seasonal data also receive drops through their BubblePopped method.
        /// </summary>
        protected override void OnBubbleDropped(IBubble bubble) {
            CheckForCollectionProgress(bubble);

            if(!BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false)) {
                if(challengeData != null && ChallengeManager.challengeIsInProgress) {
                    challengeData.BubblePopped(bubble);
                }
                
                if(activeSeasonalEventData != null) {
                    activeSeasonalEventData.BubblePopped(bubble);
                }
            }
            
            if(bubble is ItemBubble) {
                m_newCollectionBubblesPoppedThisLevel++;
                UserLevelStats.collectedItems++;
            }
            
            if(bubble.bubbleColorMask.IsSingleColor() && bubble.bubbleType != BubbleType.NearbyBubbleClear) {
                m_newBubblesPoppedThisLevel++;
                UserLevelStats.bubblesRemoved++;
            }
            
            if (bubble.bubbleColorMask.IsSingleColor() && bubble.bubbleType != BubbleType.NearbyBubbleClear &&
                bubble.bubbleColorMask.IsColor(BubbleColorMask.red)) {
                m_newRedBubblesPoppedThisLevel++;
            }
            
            if (bubble.bubbleColorMask.IsSingleColor() && bubble.bubbleType != BubbleType.NearbyBubbleClear &&
                bubble.bubbleColorMask.IsColor(BubbleColorMask.blue)) {
                m_newBlueBubblesPoppedThisLevel++;
            }
            
            if (bubble.bubbleColorMask.IsSingleColor() && bubble.bubbleType != BubbleType.NearbyBubbleClear &&
                bubble.bubbleColorMask.IsColor(BubbleColorMask.green)) {
                m_newGreenBubblesPoppedThisLevel++;
            }
            
            if(bubble != BubbleLauncher.lastBubbleShot) {
                nonThrownBubblesPoppedThisTurn++;
            }
            m_bubblesDroppedOrPoppedThisTurn++;
            ActivateBonusFireworks();
            base.OnBubbleDropped(bubble);
        }
        
        /// <summary>
        /// Collects live bubbles in the six cells around the origin and in the cells around each of
        /// those, leaving out the origin cell itself, so a landing shakes two rings of neighbors.
        /// Bubbles that are popped, dropped, scheduled to pop, or ButterflyBubbles are skipped. The
        /// HashSet keeps a bubble seen from several neighbors only once.
        /// </summary>
        protected override IBubble[] GetBubblesToJiggle(int originCol, int originRow) {
            HashSet<IBubble> bubblesToJiggle = new HashSet<IBubble>();
            
            VectorHex hexIndex = VectorHex.FromColumnRowCoordinates(originCol, originRow);
            // Restores the six-entry buffer that GetNeighborsNonAlloc fills, logging an error if
            // the length was changed.
            if(neighborIndices == null || neighborIndices.Length != 6) {
                LogIt.Error(this, "neighborIndices should have Length 6");
                neighborIndices = new VectorHex[6];
            }
            VectorHex.GetNeighborsNonAlloc(hexIndex, neighborIndices);
            
            HashSet<VectorHex> occupiedNeighbors = new HashSet<VectorHex>();
            foreach(VectorHex nhex in neighborIndices) {
                // Neighbors off the grid are skipped, so edge and corner cells shake fewer
                // bubbles.
                if(!Board.IsValidGridPosition(nhex)) {
                    continue;
                }
                
                List<IBubble> bubblesOnCell = Board.GetCells(nhex);
                if(bubblesOnCell != null && bubblesOnCell.Count > 0) {
                    foreach(IBubble cell in bubblesOnCell) {
                        if (!cell.isScheduledToPop && !cell.isPopped && !cell.isDropped && 
                            !(cell is ButterflyBubble)){
                            bubblesToJiggle.Add(cell);
                            // Only neighbors holding at least one live bubble seed the second
                            // ring. A new VectorHex built from nhex is stored, because the second
                            // pass refills neighborIndices.
                            occupiedNeighbors.Add(new VectorHex(nhex));
                        }
                    }
                }
            }

            foreach(VectorHex neighbor in occupiedNeighbors) {
                VectorHex.GetNeighborsNonAlloc(neighbor, neighborIndices);
                foreach(VectorHex outerHex in neighborIndices) {
                    if(!Board.IsValidGridPosition(outerHex)) {
                        continue;
                    }
                    // The origin is a neighbor of every first-ring cell, so it is excluded here by
                    // column and row.
                    if(outerHex.col == originCol && outerHex.row == originRow) {
                        continue;
                    }
                    
                    List<IBubble> bubblesOnCell = Board.GetCells(outerHex);
                    if(bubblesOnCell != null && bubblesOnCell.Count > 0) {
                        foreach(IBubble cell in bubblesOnCell) {
                            if (!cell.isScheduledToPop && !cell.isPopped && !cell.isDropped && 
                                !(cell is ButterflyBubble)){
                                bubblesToJiggle.Add(cell);
                            }
                        }
                    }
                }
            }

            // The order of the returned array comes from the HashSet and is not defined.
            IBubble[] jiggleArray = new IBubble[bubblesToJiggle.Count];
            bubblesToJiggle.CopyTo(jiggleArray, 0);
            return jiggleArray;
        }
        
        /// <summary>
        /// Lets each board cell that implements IHandleBubbleActionAfterPoppingAll act once. All
        /// the work happens before the first yield, so the coroutine ends in the frame it starts.
        /// </summary>
        public System.Collections.IEnumerator CheckBubbleActionsAfterPoppingAll() {
            foreach(var cell in Board.cells) {
                var actionAfter = cell as IHandleBubbleActionAfterPoppingAll;
                if(actionAfter != null) {
                    actionAfter.OnBubbleActionAfterPoppingAll();
                }
            }
            
            yield break;
        }

        /// <summary>
        /// Shakes the screen with the configured intensity, then unsubscribes that bubble so it
        /// shakes the screen at most once.
        /// </summary>
        protected void OnBubbleWouldTriggerLargeDrop(IBubble bubble) {
            
            ScreenShake.Screenshake(m_bigBubbleDropScreenshakeIntensity, 0f);
            var bud = bubble as ColoredBubbleBase;
            if(bud != null) {
                bud.WouldTriggerBigDropEvent -= OnBubbleWouldTriggerLargeDrop;
            }
        }

        /// <summary>
        /// Spawns the pooled fireworks when ten or more bubbles went this throw, or when forced by
        /// a collected center NPC. It spawns at most once per turn, because the instance is kept
        /// until StartTurnSequence clears it. Example: the ninth pop does nothing, the tenth spawns
        /// the fireworks, and the eleventh finds m_currentFireworksVFX set and skips.
        /// </summary>
        void ActivateBonusFireworks(bool forced = false) {
            if(m_bubblesDroppedOrPoppedThisTurn >= 10 || forced) {
                if(m_fireworksVFX != null && m_currentFireworksVFX == null) {
                    m_currentFireworksVFX = PoolManager.GetInstance(m_fireworksVFX);
                    m_currentFireworksVFX.transform.localScale = Vector3.one;
                    m_currentFireworksVFX.transform.localPosition = Vector3.zero;
                    BonusFireworksStartedEvent();
                    if(m_fireworksShortSFX)
                        AudioManager.instance.PlaySoundEffect(m_fireworksShortSFX);
                }
            }
        }

        /// <summary>
        /// Adds three bubbles to the queue, then tweens the plus bubble's effect to the counter
        /// label (or to the queue's firework spawn point if there is no label) and pools it after
        /// 0.5 seconds.
        /// </summary>
        private void UpdateIfPlusBubble(PlusBubble bubble) {
            GameObject plusBubbleVFX = bubble.GetVFX();
            plusBubbleVFX.transform.position = bubble.transform.position;

            // The empty check is taken before the add: a count of 0 becomes 3, and
            // GenerateNextBubble is called.
            bool needsExtension = BubbleQueue.bubbleCount == 0;
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount + 3;
            UserLevelStats.bubblesRemaining += 3;
            if(needsExtension) {
                BubbleQueue.GenerateNextBubble();
            }

            // Example: a count of 2 becomes 5, and with a queue size above 2 GenerateNextBubble is
            // called. A count of 0 becomes 3 and gets only the first call.
            if(BubbleQueue.size > 2 && BubbleQueue.bubbleCount == 5) {
                BubbleQueue.GenerateNextBubble();
            }

            BubbleCounterLabel counter = BubbleQueue
                .GetComponentInChildren<BubbleCounterLabel>();
            Transform targetTrans = BubbleQueue.bubbleFireworkSpawnPoint;
            if(counter != null) {
                targetTrans = counter.transform;
            }
            plusBubbleVFX.transform.DOMove(targetTrans.position, 0.5f).OnComplete(() => {
                PoolManager.PoolObject(plusBubbleVFX);
            });
        }
        
        /// <summary>
        /// Every popped or dropped ItemBubble gets a drop-end handler that counts it later. A
        /// center NpcBubble counts at once, raises CollectionCountUpdated and forces the fireworks.
        /// </summary>
        private void CheckForCollectionProgress(IBubble bubble) {
            bool bubbleCountsAsCollectable = false;
            if(bubble is ItemBubble) {
                // OnFuzzleDropEndEvent removes itself, so each drop end counts once.
                bubble.DropEndEvent += OnFuzzleDropEndEvent;
            }
            
            var collectable = bubble as NpcBubble;
            if(collectable != null && collectable.isCenter) {
                bubbleCountsAsCollectable = true;
            }

            if(bubbleCountsAsCollectable) {
                m_totalCollectionCollected++;
                if(CollectionCountUpdated != null)
                    CollectionCountUpdated();
                ActivateBonusFireworks(forced: true);
            }
        }
        
        private void OnFuzzleDropEndEvent(IBubble bubble) {
            bubble.DropEndEvent -= OnFuzzleDropEndEvent;
            m_totalCollectionCollected++;
            if(CollectionCountUpdated != null)
                CollectionCountUpdated();
        }
        
        /// <summary>
        /// Each booster activation adds one to the queue count, inserts the booster bubble,
        /// repositions the queue, counts the use in stats and points the aim line at the booster
        /// type. The matching Deactivate method reverses each of these steps.
        /// </summary>
        public void ActivateRainbowBubble() {

            if(m_rainbowBubbleActivationSfx) {
                AudioManager.instance.PlaySoundEffect(m_rainbowBubbleActivationSfx);
            }
            
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount + 1;
            BubbleQueue.InsertBubbleInQueue(BubbleType.RainbowBubble);
            BubbleQueue.Reposition();
            UserLevelStats.boostersUsed_rainbowBubble++;
            BubbleLauncher.SetBubbleIndexForAimline(BubbleType.RainbowBubble);
        }

        /// <summary>
        /// Removes whatever bubble is active, so it expects the rainbow bubble to still be active.
        /// The aim line then follows the bubble that becomes active, which must exist.
        /// </summary>
        public void DeactivateRainbowBubble() {
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount - 1;
            BubbleQueue.RemoveBubble(BubbleQueue.activeBubble);
            BubbleQueue.Reposition();
            UserLevelStats.boostersUsed_rainbowBubble--;
            BubbleLauncher.SetBubbleIndexForAimline(BubbleQueue.activeBubble.bubbleType);
        }

        public void ActivateHorizontalZap() {

            if(m_horizontalZapActivationSfx != null) {
                AudioManager.instance.PlaySoundEffect(m_horizontalZapActivationSfx);
            }
            
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount + 1;
            BubbleQueue.InsertBubbleInQueue(BubbleType.HorizontalZapBubble);
            BubbleQueue.Reposition();
            UserLevelStats.boostersUsed_horizontalZap++;
            BubbleLauncher.SetBubbleIndexForAimline(BubbleType.HorizontalZapBubble);
        }
        
        public void DeactivateHorizontalZap() {
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount - 1;
            BubbleQueue.RemoveBubble(BubbleQueue.activeBubble);
            BubbleQueue.Reposition();
            UserLevelStats.boostersUsed_horizontalZap--;
            BubbleLauncher.SetBubbleIndexForAimline(BubbleQueue.activeBubble.bubbleType);
        }

        public void ActivateVerticalZap() {

            if(m_verticalZapActivationSfx != null) {
                AudioManager.instance.PlaySoundEffect(m_verticalZapActivationSfx);
            }
            
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount + 1;
            BubbleQueue.InsertBubbleInQueue(BubbleType.VerticalZapBubble);
            BubbleQueue.Reposition();
            UserLevelStats.boostersUsed_verticalZap++;
            BubbleLauncher.SetBubbleIndexForAimline(BubbleType.VerticalZapBubble);
        }
        
        public void DeactivateVerticalZap() {
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount - 1;
            BubbleQueue.RemoveBubble(BubbleQueue.activeBubble);
            BubbleQueue.Reposition();
            UserLevelStats.boostersUsed_verticalZap--;
            BubbleLauncher.SetBubbleIndexForAimline(BubbleQueue.activeBubble.bubbleType);
        }
        
        /// <summary>
        /// Works like the other activations, but also moves board bubbles to layer 20. They stay
        /// there until deactivation or the throw restores them.
        /// </summary>
        public void ActivateColorClearBoosterBubble() {

            if(m_colorClearActivationSfx != null) {
                AudioManager.instance.PlaySoundEffect(m_colorClearActivationSfx);
            }
            
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount + 1;
            BubbleQueue.InsertBubbleInQueue(BubbleType.ColorClearBooster);
            BubbleQueue.Reposition();
            UserLevelStats.boostersUsed_colorClear++;
            SetAllBubblesOnSinkHoleLayer();
            BubbleLauncher.SetBubbleIndexForAimline(BubbleType.ColorClearBooster);
        }

        /// <summary>
        /// Restores the layers first, then undoes the activation like the other Deactivate methods.
        /// </summary>
        public void DeactivateColorClearBoosterBubble() {
            
            RestoreAllBubblesToOriginalLayer();
            
            BubbleQueue.bubbleCount = BubbleQueue.bubbleCount - 1;
            BubbleQueue.RemoveBubble(BubbleQueue.activeBubble);
            BubbleQueue.Reposition();
            UserLevelStats.boostersUsed_colorClear--;
            BubbleLauncher.SetBubbleIndexForAimline(BubbleQueue.activeBubble.bubbleType);
        }
        
        
        /// <summary>
        /// Sets the multiplier rather than scaling it, so two activations still leave it at 1.15.
        /// </summary>
        private void ActivateIncreasedSuperFill() {
            super.fillMultiplier = 1.15f;
            if(IncreasedSuperFillActivationEvent != null)
                IncreasedSuperFillActivationEvent();
        }

        /// <summary>
        /// Original layer of each bubble that SetAllBubblesOnSinkHoleLayer moved, keyed by bubble.
        /// </summary>
        private Dictionary<IBubble, int> m_cachedBubblesLayer;

        /// <summary>
        /// Uses the shared PreAllocatedBubbleCache, of which only the first bubbleCount entries are
        /// current. FoamBubble and SmurfsDuplicatorBubble keep their layer.
        /// </summary>
        void SetAllBubblesOnSinkHoleLayer() {
            if(m_cachedBubblesLayer == null) {
                m_cachedBubblesLayer = new Dictionary<IBubble, int>();
            }
            
            int bubbleCount = Board.GetAllCellsNonAlloc(ref QuameVio.BubbleShooter.BubbleShooter.PreAllocatedBubbleCache);
            for(int i = 0; i < bubbleCount; i++) {
                IBubble bubble = QuameVio.BubbleShooter.BubbleShooter.PreAllocatedBubbleCache[i];
                if(bubble != null && !(bubble is FoamBubble) && !(bubble is SmurfsDuplicatorBubble)) {
                    m_cachedBubblesLayer[bubble] = bubble.gameObject.layer;
                    bubble.gameObject.layer = 20;
                }
            }
        }

        /// <summary>
        /// Only bubbles still on the board and present in the cache are restored. Bubbles added
        /// after the save keep their layer, and nothing happens if no save was ever made.
        /// </summary>
        void RestoreAllBubblesToOriginalLayer() {
            if(m_cachedBubblesLayer == null) {
                return;
            }
                            
            int bubbleCount = Board.GetAllCellsNonAlloc(ref QuameVio.BubbleShooter.BubbleShooter.PreAllocatedBubbleCache);
            for(int i = 0; i < bubbleCount; i++) {
                IBubble bubble = QuameVio.BubbleShooter.BubbleShooter.PreAllocatedBubbleCache[i];
                if(bubble != null && m_cachedBubblesLayer.ContainsKey(bubble)) {
                    bubble.gameObject.layer = m_cachedBubblesLayer[bubble];
                }
            }
        }
        
        /// <summary>
        /// Does nothing while a booster or a super is already the launcher's active bubble.
        /// Otherwise it starts the super and its looping sound, reports it outside mini-map levels,
        /// calls DispatchActionEvent and counts the use.
        /// </summary>
        public void ActivateSuper() {
            if(BoosterOrSuperIsActiveInLauncher) {
                return;
            }
            super.ActivateSuper();
            AudioManager.instance.PlaySoundEffect(m_superActivateLoopSfx, 1f, true, out m_superActivateLoopSfxId);
            
            if(!BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false)) {
                if(challengeData != null && ChallengeManager.challengeIsInProgress) {
                    challengeData.SuperActivated(super.superType);
                }
                
                if(activeSeasonalEventData != null) {
                    activeSeasonalEventData.SuperActivated(super.superType);
                }
            }

            DispatchActionEvent();
            UserLevelStats.superUsedAmount++;
        }

        /// <summary>
        /// Checks the stored id first, so calling this after the loop has ended does nothing.
        /// </summary>
        public void StopSuperLoopSfx() {
            if(AudioManager.instance.IsSoundEffectPlaying(m_superActivateLoopSfxId)) {
                AudioManager.instance.StopSoundEffect(m_superActivateLoopSfxId);
            }
        }

        /// <summary>
        /// Marks the game over first, even on mini-map levels, which then skip challenge and
        /// seasonal reporting. Challenge progress is saved even when no challenge is in progress.
        /// Seasonal data is updated only when the static event data exists.
        /// </summary>
        protected void WinEventSmurfs() {
            GameIsOver = true;
            
            if(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false)) {
                return;
            }
            
            if(challengeData != null) {
                if(ChallengeManager.challengeIsInProgress) {
                    challengeData.WinLevel(super.superType);
                }
                ChallengeManager.SaveChallengeProgress(challengeData);
            }

            if(activeSeasonalEventData != null && ActiveSeasonalEvent.seasonalEventData != null) {
                activeSeasonalEventData.WinLevel(super.superType);
                SeasonalEventManager.SetNewSeasonalEventData(activeSeasonalEventData, true);
            }
        }
        
         /// <summary>
         /// On collection levels the level is won by reaching the goal or by the base condition.
         /// Otherwise, once the base check fails, the board is scanned and the level is won only
         /// when none of the listed blocking kinds remain. Example: a board left holding only a
         /// CelebrationChest counts as won.
         /// </summary>
         public override bool IsGameWon() {
            if(isCollectionLevel) {
                bool hasCollectedAll = m_totalCollectionCollected >= m_collectionGoalCount;
                return hasCollectedAll || base.IsGameWon();
            }
            else {
                if(base.IsGameWon()) {
                    return true;
                }
                int bubbleCount = Board.GetAllCellsNonAlloc(ref m_allBubblesForIsGameWonCheck);
                for(int i = 0; i < bubbleCount; i++) {
                    //Return false if a normal bubble is left
                    if(m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.NormalColored ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.EightColorBubble ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.HorizontalSwapBubble ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.DoubleHitBubble ||
                        m_allBubblesForIsGameWonCheck[i] is GhostBubble ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.FluffballBubble ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.FluffBubble ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.DuplicatorBubble
                    ) {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Spends the pre-level boosters from the inventory, then plays them and the streak
        /// boosters, each waited for to its end event.
        /// </summary>
        protected override IEnumerator IntroSequence() {
            yield return StartCoroutine(RunState(new UsePrelevelBoosterInventoryAction()));

            // One flag and one handler serve both waits. Subscribing before each Activate call
            // matters, because both can raise their end event synchronously when there are no
            // boosters or no streak event.
            bool ended = false;
            Action end = () => ended = true;
            PrelevelBoosterActivationSequenceEndEvent += end;
            ActivatePrelevelBoosters();
            yield return new WaitUntil(() => ended);
            PrelevelBoosterActivationSequenceEndEvent -= end;

            // Reset so the second wait does not pass at once on the flag left by the first.
            ended = false;
            StreakBoosterActivationSequenceEndEvent += end;
            ActivateStreakBoosters();
            yield return new WaitUntil(() => ended);
            StreakBoosterActivationSequenceEndEvent -= end;
        }

        /// <summary>
        /// Clears the per-turn counters and the fireworks instance, so each turn may spawn
        /// fireworks again, then aims for the active bubble.
        /// </summary>
        protected override IEnumerator StartTurnSequence() {
            nonThrownBubblesPoppedThisTurn = 0;
            m_bubblesDroppedOrPoppedThisTurn = 0;
            m_currentFireworksVFX = null;
            
            IBubble activeBubble = BubbleQueue.activeBubble;
            if(activeBubble != null) {
                BubbleLauncher.SetBubbleIndexForAimline(activeBubble.bubbleType);
            }
            yield break;
        }
        
        protected override IEnumerator EndTurnSequence() {
            // Between turns the aim line returns to the normal colored type; StartTurnSequence
            // sets it to the real active bubble again.
            BubbleLauncher.SetBubbleIndexForAimline(BubbleType.NormalColored);
            // The shot's pops are over when the turn ends: the bubbles that act after them go first.
            yield return StartCoroutine(CheckBubbleActionsAfterPoppingAll());
            yield return StartCoroutine(base.EndTurnSequence());
        }
        
        /// <summary>
        /// Stops the super loop, flushes the level tallies to quests and publishes level
        /// completion, plus boss completion for BossOnly or BossWithNpc modes. It starts the win
        /// animation with HideMivilin as its callback, then runs the base win sequence without
        /// waiting for the animation.
        /// </summary>
        protected override IEnumerator WinSequence() {
            StopSuperLoopSfx();
            TriggerNewBubblesPoppedQuest();
            QuestEventBus.Publish((int)EQuestCategory.CompletedLevels, 1);
            if(levelData.GameMode == GameMode.BossOnly.ToString() ||
               levelData.GameMode == GameMode.BossWithNpc.ToString()) {
                QuestEventBus.Publish((int)EQuestCategory.CompletedBossLevel, 1);
            }
            
            SmurfBoard mivilinBoard = Board as SmurfBoard;
            if(mivilinBoard != null && mivilinBoard.smurfAnim != null) {
                mivilinBoard.smurfAnim.PlaySuperSmurfAnim("Win", HideMivilin);
            }

            yield return StartCoroutine(base.WinSequence());
        }
        
        protected override IEnumerator LoseSequence() {
            StopSuperLoopSfx();
            TriggerNewBubblesPoppedQuest();
            
            // Walks the queue from the last slot to the first. Bubbles in the hierarchy are popped
            // and removed when their pop ends; inactive ones are removed at once.
            for(int i = BubbleQueue.bubbles.Length - 1; i >= 0; i--) {
                IBubble bubble = BubbleQueue.bubbles[i];
                if(bubble.gameObject.activeInHierarchy) {
                    bubble.PopEndEvent += OnBubbleQueueBubblePopEnded;

                    bubble.Pop();
                }
                else {
                    BubbleQueue.RemoveBubble(bubble);
                }
            }

            SmurfBoard mivilinBoard = Board as SmurfBoard;
            // Starts true when there is no board animation, so the wait below then depends only on
            // the queue emptying.
            bool isAnimationFinished = mivilinBoard == null || mivilinBoard.smurfAnim == null;
            if(mivilinBoard != null && mivilinBoard.smurfAnim != null) {
                mivilinBoard.smurfAnim.PlaySuperSmurfAnim("Lose", delegate { isAnimationFinished = true; });
            }

            // Waits for the lose animation, if the board has one, and for the queue to empty.
            while(!isAnimationFinished || BubbleQueue.activeBubble != null) {
                yield return null;
            }
            
            yield return StartCoroutine(base.LoseSequence());
        }

        /// <summary>
        /// Removes the bubble and its own subscription, so LoseSequence's queue empties as the pops
        /// finish.
        /// </summary>
        void OnBubbleQueueBubblePopEnded(IBubble poppedBubble) {
            BubbleQueue.RemoveBubble(poppedBubble);
            poppedBubble.PopEndEvent -= OnBubbleQueueBubblePopEnded;
        }
        
        private void HideMivilin() {
            SmurfBoard mivilinBoard = Board as SmurfBoard;
            if(mivilinBoard != null) {
                mivilinBoard.smurfAnim.transform.DOMoveX(-50f, 2f);
            }
        }

        /// <summary>
        /// Collection levels are the RescueSmurf and BossWithNpc modes, compared by their string
        /// names.
        /// </summary>
        bool IsCollectionLevel(ILevelData mivilinLevelData) {
            var isCollectionLevel = (mivilinLevelData.GameMode == GameMode.RescueSmurf.ToString()) ||
                (mivilinLevelData.GameMode == GameMode.BossWithNpc.ToString());
            return isCollectionLevel;
        }
        
        
        /// <summary>
        /// Ends at once on mini-map levels, on the level where the first-time-user flow covers
        /// supers or boosters, or when no streak event is active. Otherwise the coroutine plays the
        /// rewards and then raises the end event.
        /// </summary>
        public void ActivateStreakBoosters() {
            if(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false) ||
               FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, levelIndex)) {
                DispatchStreakBoosterSequenceEnd();
                return;
            }
            var streakEventData = StreakEventsManager.GetActiveEvent();
            if(streakEventData != null) {
                StartCoroutine(ActivateStreakBoosterSequence(streakEventData.Value));
            }
            else {
                DispatchStreakBoosterSequenceEnd();
            }
        }
        void DispatchStreakBoosterSequenceEnd() {
            if(StreakBoosterActivationSequenceEndEvent != null)
                StreakBoosterActivationSequenceEndEvent();
        }

        /// <summary>
        /// Plays rewards from the highest streak count reached down to the first. Example: progress
        /// 2 plays the second reward, then the first. Progress 5 passes over 5 and 4, which map to
        /// no booster, then plays the third, second and first. Booster types other than the four
        /// handled are passed over.
        /// </summary>
        IEnumerator ActivateStreakBoosterSequence(StreakEventData _streakEventData) {
            int currentStreakProgress = SmurfsSaveService.Instance.playerData.currentStreakProgress;
            if(currentStreakProgress > 0) {
                for(int streakCount = currentStreakProgress; streakCount >= 0; streakCount--) {
                    BoosterType boosterToActivate = BoosterType.None;
                    switch(streakCount) {
                        case 1:
                            boosterToActivate = _streakEventData.FirstStreakReward.booster;
                            break;
                        case 2:
                            boosterToActivate = _streakEventData.SecondStreakReward.booster;
                            break;
                        case 3:
                            boosterToActivate = _streakEventData.ThirdStreakReward.booster;
                            break;
                    }

                    switch(boosterToActivate) {
                        case BoosterType.HorizontalZap:
                            yield return HorizontalStreakBoosterActivationSequence();
                            break;
                        case BoosterType.VerticalZap:
                            yield return VerticalZapStreakBoosterActivationSequence();
                            break;
                        case BoosterType.MoreBubbles:
                            // isPrelevel true leaves shooting as it is and raises no
                            // AddedBubblesEvent.
                            UserLevelStats.boostersUsed_streakPlusThreeBubbles++;

                            yield return MoreBubblesActivationSequence(3, isPrelevel:true);
                            break;
                        case BoosterType.IncreasedSuperFillRate:
                            UserLevelStats.boostersUsed_streakSuperRate++;

                            yield return IncreasedSuperFillRateStreakActivationSequence();
                            break;

                    }
                }
            }

            DispatchStreakBoosterSequenceEnd();
        }

        /// <summary>
        /// Plays the streak animation under the launcher, then inserts a horizontal zap. It flags
        /// the queue's active bubble right after the insert as a streak booster, so IsStreakBooster
        /// recognises it.
        /// </summary>
        IEnumerator HorizontalStreakBoosterActivationSequence() {
            GameObject streakVerticalZap =
                Instantiate(m_streakHorizontalZapBoosterAnimPrefab);
            streakVerticalZap.transform.SetParent(BubbleLauncher.transform);
            streakVerticalZap.transform.localPosition = Vector3.zero;
            
            if(m_horizontalZapStreakActivationSfx) {
                AudioManager.instance.PlaySoundEffect(m_horizontalZapStreakActivationSfx);
            }
            
            yield return new WaitForSeconds(m_streakHorizontalZapAnimationDuration);

            Destroy(streakVerticalZap.gameObject);
            ActivateHorizontalZap();
            FlagAsStreakBooster(BubbleQueue.activeBubble);
        }
        
        /// <summary>
        /// Same steps as the horizontal sequence, using the vertical zap prefab, sound and
        /// duration.
        /// </summary>
        IEnumerator VerticalZapStreakBoosterActivationSequence() {
            GameObject streakVerticalZap =
                Instantiate(m_streakVerticalZapBoosterAnimPrefab);
            streakVerticalZap.transform.SetParent(BubbleLauncher.transform);
            streakVerticalZap.transform.localPosition = Vector3.zero;
            
            if(m_verticalZapStreakActivationSfx) {
                AudioManager.instance.PlaySoundEffect(m_verticalZapStreakActivationSfx);
            }
            
            yield return new WaitForSeconds(m_streakVerticalZapAnimationDuration);

            Destroy(streakVerticalZap.gameObject);
            ActivateVerticalZap();
            FlagAsStreakBooster(BubbleQueue.activeBubble);
        }
        
        /// <summary>
        /// Plays the animation, then raises the super fill multiplier. No bubble is inserted, so
        /// nothing is flagged as a streak booster.
        /// </summary>
        IEnumerator IncreasedSuperFillRateStreakActivationSequence() {
            GameObject streakSuperFill =
                Instantiate(m_streakSuperFillBoosterAnimPrefab);
            streakSuperFill.transform.SetParent(BubbleLauncher.transform);
            streakSuperFill.transform.localPosition = Vector3.zero;
            
            if(m_increasedSuperFillRateActivationSfx) {
                AudioManager.instance.PlaySoundEffect(m_increasedSuperFillRateActivationSfx);
            }
            
            yield return new WaitForSeconds(m_streakSuperFillBoosterAnimationDuration);

            Destroy(streakSuperFill.gameObject);
            ActivateIncreasedSuperFill();
        }
        

        /// <summary>
        /// With no boosters the end event is raised straight away, inside this call.
        /// </summary>
        public void ActivatePrelevelBoosters() {
            if(prelevelBoosters == null || prelevelBoosters.Count == 0) {
                if(PrelevelBoosterActivationSequenceEndEvent != null)
                    PrelevelBoosterActivationSequenceEndEvent();
            }
            else {
                StartCoroutine(ActivatePrelevelBoosterSequence());
            }
        }
        
        /// <summary>
        /// Applies MoreBubbles, then StarShower, then SuperFill, each with its quest event. Only
        /// membership in the set matters, not its order, and the end event is raised after the last
        /// booster.
        /// </summary>
        private IEnumerator ActivatePrelevelBoosterSequence() {
            if(prelevelBoosters.Contains(BoosterType.MoreBubbles)) {
                QuestEventBus.Publish((int)EQuestCategory.UsedSpareBubbleBooster, 1);
                yield return MoreBubblesActivationSequence(3);
            }

            if(prelevelBoosters.Contains(BoosterType.StarShower)) {
                QuestEventBus.Publish((int)EQuestCategory.UsedStarShowerBooster, 1);
                yield return StarShowerActivationSequence();
            }
            
            if(prelevelBoosters.Contains(BoosterType.SuperFill)) {
                QuestEventBus.Publish((int)EQuestCategory.UsedSuperChargedBooster, 1);
                FillSuperMeter();
            }
            
            if(PrelevelBoosterActivationSequenceEndEvent != null)
                PrelevelBoosterActivationSequenceEndEvent();
        }
        
        /// <summary>
        /// Shooting stays disabled until the sequence has added the bubbles and turns it back on.
        /// </summary>
        public void ActivateAddMoreBubbles(int quantity) {
            BubbleLauncher.shootingEnabled = false;
            StartCoroutine(MoreBubblesActivationSequence(quantity, isPrelevel:false));
        }
        
        IEnumerator MoreBubblesActivationSequence(int quantity, bool isPrelevel = true) {
            GameObject moreBubblesAnimation =
                Instantiate(m_moreBubblesAnimationPrefab);
            moreBubblesAnimation.transform.SetParent(BubbleLauncher.transform);
            moreBubblesAnimation.transform.localPosition = Vector3.zero;
            
            if(m_moreBubblesActivationSfx) {
                AudioManager.instance.PlaySoundEffect(m_moreBubblesActivationSfx);
            }

            yield return new WaitForSeconds(m_moreBubblesAnimationDuration);

            Destroy(moreBubblesAnimation.gameObject);
            // Example: a count of 1 with quantity 3 becomes 4, and GenerateNextBubble and
            // Reposition run. A count of 2 becomes 5 with no extra call.
            bool needsExtension = BubbleQueue.bubbleCount == 1;
            BubbleQueue.bubbleCount += quantity;
            if(needsExtension) {
                BubbleQueue.GenerateNextBubble();
                BubbleQueue.Reposition();
            }
            // Only the in-level path re-enables shooting and raises AddedBubblesEvent; the
            // pre-level and streak paths leave both alone.
            if(!isPrelevel) {
                BubbleLauncher.shootingEnabled = true;
                if(AddedBubblesEvent != null)
                    AddedBubblesEvent();
            }
        }

        /// <summary>
        /// Triggers starShowerAnimator and the sound, then gathers candidates from
        /// Board.lastOccupiedRow back through the nine rows before it. It shuffles them, waits,
        /// then replaces up to five with star bubbles, one per interval.
        /// </summary>
        private IEnumerator StarShowerActivationSequence() {
            starShowerAnimator.SetTrigger("Play");
            if(m_starShowerSfx) {
                AudioManager.instance.PlaySoundEffect(m_starShowerSfx);
            }

            List<IBubble> coloredBubbles = new List<IBubble>();
            for(int r = Board.lastOccupiedRow;
                r > Board.lastOccupiedRow - 10;
                r--) {
                for(int c = 0; c < Board.colCount; c++) {
                    int numBubbles = Board.GetCellsNonAlloc(ref QuameVio.BubbleShooter.BubbleShooter.PreAllocatedBubbleCache, c, r);
                    // A cell qualifies only if it holds exactly one bubble and that bubble is
                    // NormalColored.
                    if(numBubbles == 1
                            && QuameVio.BubbleShooter.BubbleShooter.PreAllocatedBubbleCache[0].bubbleType == BubbleType.NormalColored) {
                        coloredBubbles.Add(QuameVio.BubbleShooter.BubbleShooter.PreAllocatedBubbleCache[0]);
                    }
                }
            }
            
            //Shuffle
            System.Random rng = new System.Random();
            // Each step swaps a random index below n into the last unshuffled slot. Example with 3
            // candidates: n=3 picks k in 0..2 and swaps it into slot 2, then n=2 picks k in 0..1
            // and swaps it into slot 1.
            int n = coloredBubbles.Count;
            while(n > 1) {
                int k = (rng.Next(0, n) % n);
                n--;
                IBubble value = coloredBubbles[k];
                coloredBubbles[k] = coloredBubbles[n];
                coloredBubbles[n] = value;
            }

            yield return new WaitForSeconds(m_starBubblePopDelay);
            
            // Example: 3 candidates convert all 3; 8 candidates convert the first 5 after
            // shuffling.
            int numberOfBubblesToTransform = Mathf.Min(5, coloredBubbles.Count);
            GameObject starBubblePrefab = BubbleDatabase.GetBubblePrefab(BubbleType.Star);
            WaitForSeconds interval = new WaitForSeconds(m_starBubblePopInterval);
            for(int i = 0; i < numberOfBubblesToTransform; i++) {
                int col = coloredBubbles[i].col;
                int row = coloredBubbles[i].row;
                // The old bubble leaves the cell and goes back to the pool before the star takes
                // the same column and row.
                Board.RemoveCell(col, row, 0);
                PoolManager.PoolObject(coloredBubbles[i].gameObject);
                
                GameObject starBubbleObject =
                    PoolManager.GetInstance(starBubblePrefab);
                IBubble starBubble = starBubbleObject.GetComponent<IBubble>();
                starBubble.board = Board;
                starBubble.bubbleType = BubbleType.Star;
                Board.SetCell(col, row, starBubble, 0);
                
                GameObject starShowerPopIn =
                    PoolManager.GetInstance(m_starBubbleIntroVFXPrefab);
                starShowerPopIn.transform.position =
                    starBubble.gameObject.transform.position;

                // The star starts at zero scale and grows to full size while the intro effect
                // plays at its position.
                starBubble.gameObject.transform.localScale = Vector3.zero;
                starBubble.gameObject.transform.DOScale(Vector3.one, m_starBubbleScaleDuration);
                
                if(m_starBubbleIntroSfx) {
                    AudioManager.instance.PlaySoundEffect(m_starBubbleIntroSfx);
                }
                yield return interval;

            }
        }

        /// <summary>
        /// Expects a non-null bubble and the id set created in Initialize.
        /// </summary>
        public bool IsStreakBooster(IBubble bubble) {
            return m_freeBubbles.Contains(bubble.id);
        }

        public void FlagAsStreakBooster(IBubble bubble) {
            if(!m_freeBubbles.Contains(bubble.id))
                m_freeBubbles.Add(bubble.id);
        }

        /// <summary>
        /// Compares the queue's active bubble with the booster's bubble type. Returns false when
        /// there is no active bubble and for any other booster type.
        /// </summary>
        public bool IsBoosterActive(BoosterType boosterType) {
            if(boosterType == BoosterType.RainbowBubble) {
                return BubbleQueue.activeBubble != null && BubbleQueue.activeBubble.bubbleType == BubbleType.RainbowBubble;
            }
            if(boosterType == BoosterType.VerticalZap) {
                return BubbleQueue.activeBubble != null && BubbleQueue.activeBubble.bubbleType == BubbleType.VerticalZapBubble;
            }
            if(boosterType == BoosterType.HorizontalZap) {
                return BubbleQueue.activeBubble != null && BubbleQueue.activeBubble.bubbleType == BubbleType.HorizontalZapBubble;
            }
            if(boosterType == BoosterType.ColorClear) {
                return BubbleQueue.activeBubble != null && BubbleQueue.activeBubble.bubbleType == BubbleType.ColorClearBooster;
            }
            return false;
        }

        public bool IsAnyBoosterActive() {
            return IsBoosterActive(BoosterType.RainbowBubble) ||
                IsBoosterActive(BoosterType.VerticalZap) ||
                IsBoosterActive(BoosterType.HorizontalZap) ||
                IsBoosterActive(BoosterType.ColorClear);
        }
 
        /// <summary>
        /// These launcher checks read the active bubble directly, so they need a non-null active
        /// bubble.
        /// </summary>
        public bool IsRainbowBoosterActive {
            get { return BubbleLauncher.bubbleQueue.activeBubble.bubbleType == BubbleType.RainbowBubble; }
        }
        
        public bool IsVerticalZapBoosterActive {
            get { return BubbleLauncher.bubbleQueue.activeBubble.bubbleType == BubbleType.VerticalZapBubble; }
        }
        
        public bool IsHorizontalZapBoosterActive {
            get { return BubbleLauncher.bubbleQueue.activeBubble.bubbleType == BubbleType.HorizontalZapBubble; }
        }
        
        public bool IsPaintBucketBoosterActive {
            get { return BubbleLauncher.bubbleQueue.activeBubble.bubbleType == BubbleType.ColorClearBooster; }
        }

        /// <summary>
        /// ActivateSuper uses this to refuse to start a super while a super or a booster is already
        /// in the launcher.
        /// </summary>
        public bool BoosterOrSuperIsActiveInLauncher {
            get {
                return IsSuperActive ||
                    IsRainbowBoosterActive ||
                    IsHorizontalZapBoosterActive ||
                    IsVerticalZapBoosterActive ||
                    IsPaintBucketBoosterActive;
            }
        }
        
        /// <summary>
        /// Any of the four super bubble types counts as an active super.
        /// </summary>
        public bool IsSuperActive {
            get {
                return BubbleLauncher.bubbleQueue.activeBubble.bubbleType == BubbleType.SuperBubble ||
                    BubbleLauncher.bubbleQueue.activeBubble.bubbleType == BubbleType.BounceSuper ||
                    BubbleLauncher.bubbleQueue.activeBubble.bubbleType == BubbleType.NorthSuper ||
                    BubbleLauncher.bubbleQueue.activeBubble.bubbleType == BubbleType.VSplit;
            }
        }

        public bool hasRainbowChest {
            get;
            protected set;
        }

        public Dictionary<BoosterType, int> usedBoosters {
            get { return m_usedBoosters; }
        }

        /// <summary>
        /// A missing entry starts from 0, so the first increment stores 1. Types for which
        /// RewardedBoosterHelper.ShouldBlockIncrement returns true are not counted.
        /// </summary>
        public void IncrementUsedBooster(BoosterType type) {
            if(RewardedBoosterHelper.ShouldBlockIncrement(type)) {
                return;
            }

            int count;
            if(!m_usedBoosters.TryGetValue(type, out count)) {
                count = 0;
            }
            m_usedBoosters[type] = count + 1;
        }

        /// <summary>
        /// Uses the same block check as IncrementUsedBooster. A type with no entry goes to -1.
        /// </summary>
        public void DecrementUsedBooster(BoosterType type) {
            if(RewardedBoosterHelper.ShouldBlockIncrement(type)) {
                return;
            }

            int count;
            if(!m_usedBoosters.TryGetValue(type, out count)) {
                count = 0;
            }
            m_usedBoosters[type] = count - 1;
        }

        /// <summary>
        /// Publishes each nonzero tally as its quest event, then zeroes all five. A second call
        /// therefore publishes nothing until new pops are counted; WinSequence and LoseSequence
        /// both call it.
        /// </summary>
        public void TriggerNewBubblesPoppedQuest() {
            if(m_newCollectionBubblesPoppedThisLevel > 0) {
                QuestEventBus.Publish((int)EQuestCategory.FuzzlesObtained,
                    m_newCollectionBubblesPoppedThisLevel);
            }
            
            if(m_newBubblesPoppedThisLevel > 0) {
                QuestEventBus.Publish((int)EQuestCategory.BubblesRemoved,
                    m_newBubblesPoppedThisLevel);
            }
            
            if (m_newRedBubblesPoppedThisLevel > 0) {
                QuestEventBus.Publish((int)EQuestCategory.RedBubblePopped, 
                    m_newRedBubblesPoppedThisLevel);
            }
            
            if (m_newBlueBubblesPoppedThisLevel > 0) {
                QuestEventBus.Publish((int)EQuestCategory.BlueBubblePopped, 
                    m_newBlueBubblesPoppedThisLevel);
            }
            
            if (m_newGreenBubblesPoppedThisLevel > 0) {
                QuestEventBus.Publish((int)EQuestCategory.GreenBubblePopped, 
                    m_newGreenBubblesPoppedThisLevel);
            }

            m_newCollectionBubblesPoppedThisLevel = 0;
            m_newBubblesPoppedThisLevel = 0;
            m_newRedBubblesPoppedThisLevel = 0;
            m_newBlueBubblesPoppedThisLevel = 0;
            m_newGreenBubblesPoppedThisLevel = 0;
        }
        
        /// <summary>
        /// StarShowerActivationSequence triggers "Play" on it, so it must be assigned before a
        /// StarShower booster runs.
        /// </summary>
        public Animator starShowerAnimator { get; set; }
    }
}
