/*
 * Runs the game's first-time tutorial popups. A JSON array of tutorial definitions is loaded once
 * from Resources. Each time level data arrives, the entries for that level are filtered by saved
 * completion and by cohort, then sorted into slots keyed by their open condition. Events from the
 * shooter, its bubble queue and the level info popup then open a tutorial, or close the current
 * one when it lists the matching close condition. While a tutorial is up, inputs are locked to
 * those it allows. A closed tutorial is saved as complete either at once or on the next win, and
 * any follow-up or queued obstacle tutorial is then opened.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using QuameVio.BubbleShooter;
using Sony;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Singleton component built by CreateInstance on its own GameObject that survives scene loads.
	/// The static services must be set by that call before any event handler runs.
	/// </summary>
	public class FtueManager : MonoBehaviour
	{
        /// <summary>
        /// Set only by CreateInstance, so Instance returns null before that call.
        /// </summary>
        private static FtueManager m_instance;
        /// <summary>
        /// Static, so every handler reaches the popup and save services without holding an instance
        /// reference.
        /// </summary>
        private static IPopupService s_popupService;
        private static SmurfsSaveService s_saveService;
        private const string FTUE_DATA_FILE = "FtueData";
        /// <summary>
        /// Holds every definition for the whole app lifetime, so each Ftue's shown and shownCount
        /// values carry across levels within a session. Stays null when the resource is missing and
        /// becomes an empty array when parsing throws.
        /// </summary>
        private Ftue[] m_ftues;
        private Ftue m_startFtue;
        /// <summary>
        /// Keyed by the parent tutorial's name; CloseCurFtue looks up the closing tutorial here to
        /// chain the next one.
        /// </summary>
        private Dictionary<string, Ftue> m_followupFtues;
        /// <summary>
        /// Queue in JSON order, consumed from the front one entry per OnTurnStart call.
        /// </summary>
        private List<Ftue> m_obstaclesFtues;
        private Ftue m_freezeFtue;
        private Ftue m_superFullFtue;
        private Ftue m_superActivatedFtue;
        private Ftue m_lowBubblesFtue;
        private int m_lowBubbleAmount;
        private Ftue m_moreBubblesInGameFtue;
        private int m_moreBubblesInGameBubbleThreshold;
        private int m_moreBubblesInGameLevelStart;
        private Ftue m_secondChanceFtue;
        /// <summary>
        /// Maps a turn count from the shooter to the tutorial that opens at the start of that turn.
        /// </summary>
        private Dictionary<int, Ftue> m_turnFtues;
        /// <summary>
        /// Tutorials closed this level whose completion is saved only if the level is won; the list
        /// is replaced on every level load.
        /// </summary>
        private List<Ftue> m_completedFtues;
        /// <summary>
        /// Non-null exactly while a tutorial popup is open, which is what IsFtueShown and the tap
        /// check in LateUpdate test.
        /// </summary>
        private AnimatorPopup m_curShownPopup;
        private Ftue m_curShownFtue;
        /// <summary>
        /// Gate checked by ShowFtue. It turns true only at the end of SetLevelData and false on win
        /// start and on reset.
        /// </summary>
        private bool m_canShowFtues = false;
        /// <summary>
        /// True while this manager holds the super meter blocked, so that it clears only the block
        /// it set itself.
        /// </summary>
        private bool m_hasBlockedSuper = false;
        private SmurfLevelInfoPopup m_levelInfoPopup;
        /// <summary>
        /// Compared against each tutorial's cohort list. Replaced by the FTUE_DATA_GROUP constant
        /// when that value is available.
        /// </summary>
        private string currentCohort = "CONTROL";
        private int m_currentLevelNumber;
        private BubbleShooter.BubbleShooter m_bubbleShooter;
        private SmurfsActualGame m_smurfsActualGame;

        public static FtueManager Instance
        {
            get
            {
                return m_instance;
            }
        }

        public static void CreateInstance( SmurfsSaveService saveService, IPopupService popupService )
        {
            s_popupService = popupService;
            s_saveService = saveService;
            GameObject obj = new GameObject("FtueManager");
            m_instance = obj.AddComponent<FtueManager>();
            DontDestroyOnLoad(obj);
        }
        /// <summary>
        /// These four flags are set only when a tutorial grants the matching booster straight into
        /// the inventory, and are cleared on each level load.
        /// </summary>
        public bool isRainbowBoosterFtue { get; private set; }
        public bool isHorizontalZapBoosterFtue { get; private set; }
        public bool isVerticalZapBoosterFtue { get; private set; }
        public bool isColorClearBoosterFtue { get; private set; }
        public bool hasShotBooster { get; private set; }
        public bool isBoosterFtue { get { return isRainbowBoosterFtue || isHorizontalZapBoosterFtue || isVerticalZapBoosterFtue || isColorClearBoosterFtue;} }

        /// <summary>
        /// Mouse-down state from the previous frame, read by LateUpdate before it is overwritten.
        /// </summary>
        private bool wasDown;
        public bool IsFtueShown => m_curShownPopup != null;
        /// <summary>
        /// True when the level is one at which any booster unlocks, or one of a fixed set of
        /// levels. Level 15, for example, returns true whatever the booster database holds.
        /// </summary>
        public bool IsSuperOrBoosterFtueAtLevelNumber(BoosterDatabase _boosterDatabase, int _levelNumber)
        {
            int[] requiredLevel = _boosterDatabase.GetRequiredLevelArrayForAllBoosters();
            if (requiredLevel.Contains(_levelNumber)) return true;
            if (_levelNumber == 1) return true;
            if (_levelNumber == 2) return true;
            if (_levelNumber == 15) return true;
            if (_levelNumber == 25) return true;
            if (_levelNumber == 45) return true;
            return false;
        }
        /// <summary>
        /// True only while some tutorial is current and the one-based level number is 7.
        /// </summary>
        public bool IsSuperBuyFTUE()
        {
            return (m_curShownFtue != null && m_currentLevelNumber == 7);
        }

        private const float TIMEOUT_DURATION = 5f;
        private Coroutine runningTimeoutRoutine;

		/// <summary>
		/// Both loads run once on creation. Constants may not be ready yet, so OnEnable also
		/// listens for them and reloads the cohort when they arrive.
		/// </summary>
		private void Awake()
		{
            LoadFtueJson();
            LoadCohortFromGameConstants();
		}
		

		/// <summary>
		/// Every subscription here is removed in OnDisable.
		/// </summary>
		private void OnEnable()
		{
            GameConstants.ConstantsLoadedEvent += HandleGameConstantsLoadedEvent;
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += SceneManagerOnSceneUnloaded;
        }

        /// <summary>
        /// Every unloaded scene except the one named "EmptyScene" drops the per-level bindings, so
        /// stale shooters and games stop raising handlers here.
        /// </summary>
        private void SceneManagerOnSceneUnloaded(UnityEngine.SceneManagement.Scene arg0)
        {
            if(arg0.name == "EmptyScene")
                return;
            ResetFtueManager();
        }

        /// <summary>
        /// The reset runs before unsubscribing, so the current tutorial is closed while the
        /// references it needs are still set.
        /// </summary>
        private void OnDisable()
        {
            ResetFtueManager();
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
			GameConstants.ConstantsLoadedEvent -= HandleGameConstantsLoadedEvent;
        }

        /// <summary>
        /// The show gate is cleared first, so a follow-up that CloseCurFtue tries to open is
        /// refused by ShowFtue. The close also runs before m_bubbleShooter is cleared, because
        /// CloseCurFtue uses the shooter to set or clear the super block.
        /// </summary>
        private void ResetFtueManager()
        {
            m_canShowFtues = false;
            if (m_curShownFtue != null)
            {
                CloseCurFtue();
            }
            UnbindFrom(m_bubbleShooter);

            if (m_smurfsActualGame != null)
            {
                m_smurfsActualGame.LevelInfoPopupOpened -= OnLevelInfoOpened;
                m_smurfsActualGame.LevelInfoPopupClosed -= OnLevelInfoClosed;
            }

            m_smurfsActualGame = null;
            m_levelInfoPopup = null;
            m_bubbleShooter = null;
        }

        private void HandleGameConstantsLoadedEvent()
        {
            LoadCohortFromGameConstants();
        }

        void LoadCohortFromGameConstants()
        {
            // Runs only once constants are loaded. A null result keeps the current cohort, which
            // starts as CONTROL.
            if (GameConstants.ConstantsLoaded)
            {
                string cohort;
                GameConstants.TryGetString("FTUE_DATA_GROUP", out cohort);
                if (cohort != null)
                    currentCohort = cohort;
            }
        }

		/// <summary>
		/// Stores the shooter and subscribes to its events. BindTo logs and returns if the shooter
		/// is null.
		/// </summary>
		public void SetBubbleShooter(BubbleShooter.BubbleShooter newBubbleShooter)
		{
            m_bubbleShooter = newBubbleShooter;
            BindTo(m_bubbleShooter);
		}

        /// <summary>
        /// Each handler is removed before it is added, so calling this again with the same game
        /// leaves one subscription per event.
        /// </summary>
        public void SetActualGame(SmurfsActualGame game)
        {
            m_smurfsActualGame = game;
            game.LevelInfoPopupOpened -= OnLevelInfoOpened;
            game.LevelInfoPopupOpened += OnLevelInfoOpened;
            game.LevelInfoPopupClosed -= OnLevelInfoClosed;
            game.LevelInfoPopupClosed += OnLevelInfoClosed;
        }


        /// <summary>
        /// The level configuration holds a zero-based "levelIndex", so index 0, also the fallback,
        /// becomes level 1. Slots are cleared before loading, and the show gate opens only after
        /// both steps, so no event can fire a half-loaded tutorial.
        /// </summary>
        public void SetLevelData(ILevelData lData)
        {
            m_currentLevelNumber = BubbleShooter.BaseGameInitializer.GetLevelConfiguration<int>("levelIndex", 0) + 1;
            
            LogIt.Log("FtueManager sees we are on level " + m_currentLevelNumber);
            //load ftue data for the current level
            ResetFtueLevelData();
            LoadFtueLevelData(lData);
            
            m_canShowFtues = true;
        }

        private void OnDestroy()
        {
            UnbindFrom(m_bubbleShooter);
        }

        /// <summary>
        /// Removing each handler before adding it keeps a repeated call from subscribing twice.
        /// Super and boss events exist only on the matching shooter subclasses, so those are found
        /// by casting.
        /// </summary>
        private void BindTo(BubbleShooter.BubbleShooter bs)
		{
            if(bs == null)
            {
                LogIt.Error("FtueManager", "Cannot bind to a null m_bubbleShooter");
                return;
            }

            bs.TurnStartEvent -= OnTurnStart;
            bs.TurnStartEvent += OnTurnStart;

            bs.TurnEndEvent -= OnTurnEnd;
            bs.TurnEndEvent += OnTurnEnd;

            bs.FirstActionEvent -= OnFirstActionEvent;
            bs.FirstActionEvent += OnFirstActionEvent;

            bs.ActionEvent -= OnAnyActionEvent;
            bs.ActionEvent += OnAnyActionEvent;

            bs.WinEventStart -= OnWinStart;
            bs.WinEventStart += OnWinStart;

            bs.GameOverEvent -= OnGameOver;
            bs.GameOverEvent += OnGameOver;

            bs.BubbleLauncher.BubbleThrownEvent += OnBubbleShot;

            SmurfsBubbleShooter smurfsBubbleShooter = bs as SmurfsBubbleShooter;
            if(smurfsBubbleShooter != null)
            {
                smurfsBubbleShooter.super.SuperCompletelyFilled -= OnSuperCompletelyFilled;
                smurfsBubbleShooter.super.SuperCompletelyFilled += OnSuperCompletelyFilled;

                smurfsBubbleShooter.super.SuperActivatedEvent -= OnSuperActivated;
                smurfsBubbleShooter.super.SuperActivatedEvent += OnSuperActivated;
            }

			BossBubbleShooter bossBubbleShooter = bs as BossBubbleShooter;
			if(bossBubbleShooter != null)
			{
				bossBubbleShooter.BossLifeChanged -= OnBossFreeze;
				bossBubbleShooter.BossLifeChanged += OnBossFreeze;

				bossBubbleShooter.BossCounterActivated -= OnBossCounter;
				bossBubbleShooter.BossCounterActivated += OnBossCounter;
			}

            // When the queue does not exist yet, BubbleQueueSetEvent calls the queue overload of
            // BindTo later, once it is assigned.
            bs.BubbleQueueSetEvent -= BindTo;
            if(bs.BubbleQueue != null)
            {
                BindTo(bs.BubbleQueue);
            }
            else
            {
                bs.BubbleQueueSetEvent += BindTo;
            }
        }

        /// <summary>
        /// Mirrors BindTo. The queue overload it calls at the end returns on a null queue.
        /// </summary>
        private void UnbindFrom(BubbleShooter.BubbleShooter bs)
        {
            if(bs == null)
            {
                return;
            }

            bs.TurnStartEvent -= OnTurnStart;
            bs.TurnEndEvent -= OnTurnEnd;
            bs.FirstActionEvent -= OnFirstActionEvent;
            bs.ActionEvent -= OnAnyActionEvent;
            bs.WinEventStart -= OnWinStart;
            bs.GameOverEvent -= OnGameOver;
            bs.BubbleLauncher.BubbleThrownEvent -= OnBubbleShot;

            SmurfsBubbleShooter smurfsBubbleShooter = bs as SmurfsBubbleShooter;
            if(smurfsBubbleShooter != null)
            {
                smurfsBubbleShooter.super.SuperCompletelyFilled -= OnSuperCompletelyFilled;
                smurfsBubbleShooter.super.SuperActivatedEvent -= OnSuperActivated;
            }

            BossBubbleShooter bossBubbleShooter = bs as BossBubbleShooter;
            if(bossBubbleShooter != null)
            {
                bossBubbleShooter.BossLifeChanged -= OnBossFreeze;
                bossBubbleShooter.BossCounterActivated -= OnBossCounter;
            }

            UnbindFrom(bs.BubbleQueue);
        }

        /// <summary>
        /// Routes bubble count changes to the low-bubble and in-game more-bubbles checks.
        /// </summary>
        private void BindTo(BubbleQueue queue)
        {
            if(queue == null) { return; }
            queue.BubbleCountChangeEvent += OnBubbleCountChanged;
        }

        private void UnbindFrom(BubbleQueue queue)
        {
            if(queue == null) { return; }
            queue.BubbleCountChangeEvent -= OnBubbleCountChanged;
        }

        /// <summary>
        /// The stored popup lets AddBoosterMethod grant boosters through the popup's booster HUD.
        /// The toggle events feed the booster toggle close conditions.
        /// </summary>
        private void BindTo(SmurfLevelInfoPopup p)
        {
            m_levelInfoPopup = p;
            p.boosters.StarShowerToggleRequested += OnToggleStarShowerEvent;
            p.boosters.SuperFillToggleRequested += OnToggleSuperFillEvent;
            p.boosters.MoreBubblesRequested += OnToggleMoreBubblesEvent;
        }

        /// <summary>
        /// Clearing m_levelInfoPopup switches AddBoosterMethod to writing straight into the
        /// inventory.
        /// </summary>
        private void UnbindFrom(SmurfLevelInfoPopup p)
        {
            m_levelInfoPopup = null;
            p.boosters.StarShowerToggleRequested -= OnToggleStarShowerEvent;
            p.boosters.SuperFillToggleRequested -= OnToggleSuperFillEvent;
            p.boosters.MoreBubblesRequested -= OnToggleMoreBubblesEvent;
        }

        /// <summary>
        /// Parses the text asset into an Ftue array with Newtonsoft.Json. A parse exception is
        /// logged and leaves an empty array.
        /// </summary>
        private void LoadFtueJson()
        {
            try
            {
                TextAsset ftueTextAsset = Resources.Load(FTUE_DATA_FILE) as TextAsset;
                if (ftueTextAsset != null)
                {
                    m_ftues = JsonConvert.DeserializeObject<Ftue[]>(ftueTextAsset.text);
                }
            }
            catch(Exception e)
            {
                LogIt.Error("FtueManager", e.Message);
                m_ftues = new Ftue[0];
            }
        }

        /// <summary>
        /// Single closing gate for every event handler. A tutorial listing TAP and TURN_END closes
        /// on whichever comes first, and the later event finds no current tutorial and does
        /// nothing.
        /// </summary>
        private void CloseEvent(Ftue.CloseCondition closeCondition)
        {
            if(m_curShownFtue != null && m_curShownFtue.closeConditions.Contains(closeCondition))
            {
                CloseCurFtue();
            }
        }

        /// <summary>
        /// Each handler from here through OnTapEvent turns one game event into its close condition.
        /// </summary>
        private void OnFirstActionEvent()
        {
            CloseEvent(Ftue.CloseCondition.FIRST_ACTION);
        }

        private void OnAnyActionEvent()
        {
            CloseEvent(Ftue.CloseCondition.ACTION);
        }

        private void OnToggleMoreBubblesEvent()
        {
            CloseEvent(Ftue.CloseCondition.MOREBUBBLESTOGGLE);
        }

        private void OnToggleStarShowerEvent()
        {
            CloseEvent(Ftue.CloseCondition.STARSHOWERTOGGLE);
        }

        private void OnToggleSuperFillEvent()
        {
            CloseEvent(Ftue.CloseCondition.SUPERFILLTOGGLE);
        }

        private void OnTurnEnd()
        {
            CloseEvent(Ftue.CloseCondition.TURN_END);
        }

        private void OnTapEvent()
        {
            CloseEvent(Ftue.CloseCondition.TAP);
        }

        private void OnLevelInfoClosed(SmurfLevelInfoPopup levelInfoPopup)
        {
            UnbindFrom(levelInfoPopup);
        }

        /// <summary>
        /// A START tutorial opens while the level info popup is still up, because WaitThenOpen
        /// skips the wait for an empty popup stack for that condition.
        /// </summary>
        private void OnLevelInfoOpened(SmurfLevelInfoPopup levelInfoPopup)
        {
            BindTo(levelInfoPopup);
            if(m_startFtue != null)
            {
                ShowFtue(m_startFtue);
            }
        }

        /// <summary>
        /// After the first fill shows the tutorial and clears the slot, later fills only count as
        /// the SUPER_FULL close condition.
        /// </summary>
        private void OnSuperCompletelyFilled()
        {
			if(m_superFullFtue != null)
			{
				ShowFtue(m_superFullFtue);
				// This is so that super full saying "you filled super" only shows once 
				m_superFullFtue = null;
			}
			else 
			{
				CloseEvent(Ftue.CloseCondition.SUPER_FULL);
			}
        }

        /// <summary>
        /// The close check runs first, so a tutorial waiting for the super tap is dismissed before
        /// the activated tutorial is requested.
        /// </summary>
        private void OnSuperActivated()
        {
            CloseEvent(Ftue.CloseCondition.TAP_SUPER);
            if(m_superActivatedFtue != null)
            {
                ShowFtue(m_superActivatedFtue);
                // This is so that super activated only shows once
                m_superActivatedFtue = null;
            }
        }

        /// <summary>
        /// Removes at most one obstacle tutorial per call. The turn lookup uses the shooter's
        /// current TurnCount, so a tutorial keyed to 3 is requested at the start of turn 3. Both
        /// requests can happen in the same call, each through its own ShowFtue.
        /// </summary>
        private void OnTurnStart()
        {
            if(m_obstaclesFtues.Count > 0)
            {
                Ftue obstaclesFtue = m_obstaclesFtues[0];
                m_obstaclesFtues.RemoveAt(0);
                ShowFtue(obstaclesFtue);
			}
            if( m_turnFtues.TryGetValue(m_bubbleShooter.TurnCount, out Ftue turnFtue) )
            {
                ShowFtue(turnFtue);
            }
        }

		/// <summary>
		/// The float argument is unused; any change to boss life starts the delayed freeze check.
		/// </summary>
		private void OnBossFreeze(float ignore)
		{
            if(m_freezeFtue != null && !m_freezeFtue.shown)
            {
                // Hack so that the "thaw me" ftue doesn't pop up while the boss is freezing or unfreezing
                StartCoroutine(WaitForFreezeAnim());
            }
		}

        /// <summary>
        /// Shows the freeze tutorial at once, without the delay used by OnBossFreeze.
        /// </summary>
        private void OnBossCounter()
        {
            // Increases the Chance of showing Defeat me ftue
            if(m_freezeFtue != null && !m_freezeFtue.shown)
            {
                ShowFtue(m_freezeFtue);
            }
        }

        private void OnWinStart()
        {
            // prevents FTUEs from showing while the victory object explodes in
            m_canShowFtues = false;
        }

        /// <summary>
        /// Deferred completions are written only on a win. On a loss they stay unsaved, and the
        /// next SetLevelData replaces the list, so those tutorials load again.
        /// </summary>
        private void OnGameOver(bool win)
        {
            if(win)
            {
                SaveFtuesCompleted();
            }
        }

        /// <summary>
        /// Shooting any super-type bubble releases the super block set by CloseCurFtue. Shooting
        /// any of the four booster bubbles records that a booster was used.
        /// </summary>
        private void OnBubbleShot(IBubble thrownBubble)
        {
            if(thrownBubble.bubbleType == BubbleType.SuperBubble || thrownBubble.bubbleType == BubbleType.BounceSuper ||
                thrownBubble.bubbleType == BubbleType.NorthSuper || thrownBubble.bubbleType == BubbleType.VSplit)
            {
                if(m_hasBlockedSuper)
                {
                    m_hasBlockedSuper = false;
                    var smurfsBubbleShooter = m_bubbleShooter as SmurfsBubbleShooter;
                    smurfsBubbleShooter.super.SetSuperBlock(false);
                }
            }

            if (thrownBubble.bubbleType == BubbleType.RainbowBubble || thrownBubble.bubbleType == BubbleType.VerticalZapBubble ||
                thrownBubble.bubbleType == BubbleType.HorizontalZapBubble || thrownBubble.bubbleType == BubbleType.ColorClearBooster)
            {
                hasShotBooster = true;
            }
        }


        private void OnBubbleCountChanged(int count, bool hasBeenLow)
        {
            // The saved value is a zero-based index, and one more is added for the level being
            // played. An index of 4 gives 6.
            var highestLevelCompleted = s_saveService.playerData.highestLevelCompletedIndex + 2; // +1 for an additional +1 for the 'current' level

            // Shown only while its shownCount is 0 and once the player is at or past the unlock
            // level. The return keeps the low-bubble tutorial from opening on the same count
            // change.
            if (m_moreBubblesInGameFtue != null && highestLevelCompleted >= m_moreBubblesInGameLevelStart &&
                count == m_moreBubblesInGameBubbleThreshold && m_moreBubblesInGameFtue.shownCount == 0)
            {
                ShowFtue(m_moreBubblesInGameFtue);
                return;
            }

            // shownCount is checked before ShowFtue raises it, so the values 0 to 3 pass and the
            // tutorial can open up to four times per session. It opens only when the count equals
            // the loaded amount exactly and the queue has not already been low.
            if(!hasBeenLow && m_lowBubblesFtue != null && m_lowBubblesFtue.shownCount <= 3 && count == m_lowBubbleAmount)
            {
                ShowFtue(m_lowBubblesFtue);
            }
        }

        /// <summary>
        /// The shown flag is checked again after the wait, because OnBossCounter may have opened
        /// the tutorial in the meantime.
        /// </summary>
        private IEnumerator WaitForFreezeAnim()
        {
            yield return new WaitForSeconds(2.7f);
            if(m_freezeFtue != null && !m_freezeFtue.shown)
            {
                ShowFtue(m_freezeFtue);
            }
        }

        /// <summary>
        /// A tap counts only when the button is released after being down in the previous frame,
        /// and only while no popup is transitioning and the current tutorial is fully on. Popups
        /// with an OK button are skipped, because they close through RegisterOkPressed. wasDown is
        /// updated after the check so the check always compares against the previous frame.
        /// </summary>
        void LateUpdate()
        {
            // if a tutorial is being shown, and the player has clicked, close it if the close condition is tapping
            if(MouseInput.GetMouseUp() && wasDown && !s_popupService.isTransitioning &&
                m_curShownPopup != null && !m_curShownPopup.isTransitioningIn && !m_curShownPopup.isTransitioningOut &&
                 m_curShownPopup.isOn && !m_curShownPopup.HasOkButton())
            {
                OnTapEvent();
            }

            wasDown = MouseInput.GetMouseDown();
        }

        /// <summary>
        /// Refused in level testing, before SetLevelData, after win start, and in infinity or
        /// minimap levels. The shown flags, the count and the analytics tutorial event are all
        /// recorded before the deferred open. Input is locked to NONE right away, so nothing
        /// reaches the game while WaitThenOpen waits.
        /// </summary>
        private void ShowFtue(Ftue ftue)
        {
            if( isLevelEditor || !m_canShowFtues)
            {
                return;
            }

            if(m_smurfsActualGame != null)
            {
                if (m_smurfsActualGame.isInfinityLevel || m_smurfsActualGame.isMinimapLevel)
                    return;
            }

            ftue.shown = true;
            ftue.shownCount++;

            //fire the analytics sent up
            Sony.Analytics.Tutorial_Event(ftue.name);

            // setup allowable inputs, and wait for the level to load until we open the ftue
            InputLocker.allowedInputs = InputLocker.Inputs.NONE;
            StartCoroutine(WaitThenOpen(ftue));
        }

        /// <summary>
        /// Becomes the current tutorial as soon as it opens. A popup of the one-panel type
        /// initializes itself from the Ftue; any other popup uses an FtueInitializer component if
        /// it has one. A START popup is only switched on, which leaves the level info popup open.
        /// Every other popup opens through the service, which closes the others.
        /// </summary>
        private void ShowFtueContinued(Ftue ftue)
        {
            AnimatorPopup popup = s_popupService.GetPopup<AnimatorPopup>(ftue.prefabName);

            m_curShownFtue = ftue;
            m_curShownPopup = popup;
            if(ftue.closeConditions.Contains(Ftue.CloseCondition.TIMEOUT))
            {
                // The handle is kept so CloseCurFtue can stop the timer if the tutorial closes
                // some other way first.
                runningTimeoutRoutine = StartCoroutine(TimeoutRoutine());
            }

            var OnePanel =  popup as FtueOnePanelPopup;
            if (OnePanel != null)
            {
                OnePanel.InitPopup(ftue);
            }
            else
            {
                var initializer = popup.GetComponent<FtueInitializer>();
                if(initializer != null)
                {
                    initializer.Initialize(ftue);
                }
            }

            // open the ftue
            if(ftue.openCondition == Ftue.OpenCondition.START)
            {
                //show the popup without pausing/resuming/updating/damper
                OpenStartFtue(popup);
            }
            else
            {
                // Clearing the launcher's firstTouch flag lets the tutorial layout appear.
                s_popupService.OpenAndCloseOthers(popup);

                //if the layout is not appearing it is because first touch has turned off.
                if (m_bubbleShooter.BubbleLauncher.firstTouch)
                    m_bubbleShooter.BubbleLauncher.firstTouch = false; 
            }

            // add booster
            if(!string.IsNullOrEmpty(ftue.addBooster))
            {
                AddBoosterMethod(ftue.addBooster);
            }

            // register the tap event to transition to the next state
            popup.RegisterOkPressed(OnTapEvent);
        }

        private IEnumerator WaitThenOpen(Ftue ftue)
        {
            // Waits until no popup is open or transitioning, then one more frame, so the tutorial
            // never opens on top of another popup or in the frame the level info popup finishes
            // closing. A START tutorial opens over the level info popup (OpenStartFtue).
            if(ftue.openCondition != Ftue.OpenCondition.START)
                yield return new WaitWhile( () => { return s_popupService.isTransitioning || s_popupService.activePopup != null; });
            // This is to clear the level info popup, it was finishing its disappearance on the current frame, and messing up the ftue
            yield return new WaitForEndOfFrame();
            ShowFtueContinued(ftue);

            // The allowed inputs are ORed together as flags, so a list holding only SUPER gives
            // NONE | SUPER, which is SUPER. They are applied after the popup opens, so the NONE
            // lock set by ShowFtue holds throughout the wait.
            InputLocker.Inputs allowedInputs = InputLocker.Inputs.NONE;
            foreach(InputLocker.Inputs inputType in ftue.allowedInputs)
            {
                allowedInputs |= inputType;
            }
            InputLocker.allowedInputs = allowedInputs;
        }

        /// <summary>
        /// Bypasses the popup service, so the level info popup under it is not closed.
        /// </summary>
        private void OpenStartFtue(AnimatorPopup popup)
        {
            // might be redundant, just a safeguard
            popup.gameObjectActive = true;
            popup.isOn = true;
        }

        /// <summary>
        /// The input lock is lifted first. If the closed tutorial allowed SUPER input, the super
        /// meter stays blocked until a super bubble is shot; otherwise any earlier block is lifted.
        /// Completion is saved at once or deferred to the next win. The current tutorial is cleared
        /// before its popup closes and before any follow-up is requested, so a CloseEvent raised
        /// along the way cannot close it twice. The super block lookup needs the shooter to be the
        /// subclass that has a super meter.
        /// </summary>
        private void CloseCurFtue()
        {
            InputLocker.Reset();
            Ftue curFtue = m_curShownFtue;

            // update/reset bubbleshooter properties for the next ftue
            if(curFtue != null)
            {
                if(HasInput(curFtue, InputLocker.Inputs.SUPER) && !m_hasBlockedSuper)
                {
                    m_hasBlockedSuper = true;
                    var smurfsBubbleShooter = m_bubbleShooter as SmurfsBubbleShooter;
                    smurfsBubbleShooter.super.SetSuperBlock(true);
                }
                else if(m_hasBlockedSuper)
                {
                    m_hasBlockedSuper = false;
                    var smurfsBubbleShooter = m_bubbleShooter as SmurfsBubbleShooter;
                    smurfsBubbleShooter.super.SetSuperBlock(false);
                }

                if(curFtue.saveCompleteImmediately == true)
                {
                    SetComplete(curFtue);
                }
                else
                {
                    m_completedFtues.Add(curFtue);
                }
            }

            // reset
            m_curShownFtue = null;
            // Stopping the timer keeps a leftover timeout from closing the next tutorial.
            if(runningTimeoutRoutine != null)
            {
                StopCoroutine(runningTimeoutRoutine);
                runningTimeoutRoutine = null;
            }
            if(m_curShownPopup != null)
            {
                // The popup closes the same way it was opened: a START tutorial is switched off
                // directly, and all others close through the service.
                if(curFtue != null && curFtue.openCondition == Ftue.OpenCondition.START)
                {
                    CloseStartFtue(m_curShownPopup);
                }
                else
                {
                    s_popupService.ClosePopup(m_curShownPopup);
                }
                m_curShownPopup = null;
            }

            // open the next ftue, if there is one
            Ftue nextFtue = null;
            if(curFtue != null && m_followupFtues != null &&
               m_followupFtues.TryGetValue(curFtue.name, out nextFtue))
            {
                ShowFtue(nextFtue);
            }

            // A closed obstacle tutorial triggers the turn-start logic again, so the next queued
            // obstacle tutorial follows without waiting for a new turn.
            if(curFtue != null && curFtue.obstacleId != 0)
            {
                OnTurnStart();
            }
        }

        // There was a race condition in which sometimes the FTUE would pop up after its transition out had finished
        // So this function is in case the FTUE is opened again
        private void CloseStartFtue(AnimatorPopup popup)
        {
            // The GameObject is deactivated only once the outro animation has finished.
            popup.OutroEndEvent += DisableStartFtue;
            popup.isOn = false;
        }

        private void DisableStartFtue(QuameVio.Popups.IPopup popup)
        {
            // The handler removes itself, so a later outro of a reused popup does not run it
            // again.
            popup.OutroEndEvent -= DisableStartFtue;
            popup.gameObjectActive = false;
        }

		/// <summary>
		/// The handle is cleared before the close, so CloseCurFtue does not try to stop the
		/// coroutine that is calling it.
		/// </summary>
		private IEnumerator TimeoutRoutine()
        {
            yield return new WaitForSeconds(TIMEOUT_DURATION);
            runningTimeoutRoutine = null;
            CloseEvent(Ftue.CloseCondition.TIMEOUT);
        }

        /// <summary>
        /// Tops the booster up to 2 and never lowers it. Starting at 0 adds 2, at 1 adds 1, at 2
        /// adds 0, and at 3 changes nothing. Enum.Parse throws when the string names no BoosterType
        /// member.
        /// </summary>
        private void AddBoosterMethod(string boosterType)
        {
            int oldBoosterAmt = 0;
            const int newBoosterAmt = 2;

            //necessary for cast, since frontend is not clean
            BoosterType type = (BoosterType)Enum.Parse(typeof(BoosterType), boosterType);

            // First, try to give the booster to the level info popup boosters, in-case the player already saw the popup
            if(m_levelInfoPopup != null)
            {
                LevelInfoBoosterHud popupBoosters = m_levelInfoPopup.boosters;

                // Give locked player boosters
                switch(type)
                {
                    case BoosterType.MoreBubbles :
                        if(popupBoosters.moreBubblesInvCount <= newBoosterAmt)
                        {
                            oldBoosterAmt = popupBoosters.moreBubblesInvCount;
                            popupBoosters.moreBubblesInvCount = newBoosterAmt;
                            popupBoosters.playerData.boosterInventory.Add(BoosterType.MoreBubbles, newBoosterAmt - oldBoosterAmt);
                            popupBoosters.EnforceActiveMoreBubbles();
                        }
                        break;
                    case BoosterType.SuperFill :
                        if(popupBoosters.superFillInvCount <= newBoosterAmt)
                        {
                            oldBoosterAmt = popupBoosters.superFillInvCount;
                            popupBoosters.superFillInvCount = newBoosterAmt;
                            popupBoosters.playerData.boosterInventory.Add(BoosterType.SuperFill, newBoosterAmt - oldBoosterAmt);
                            popupBoosters.EnforceActiveSuperFill();
                        }
                        break;
                    case BoosterType.StarShower :
                        if(popupBoosters.starShowerInvCount <= newBoosterAmt)
                        {
                            oldBoosterAmt = popupBoosters.starShowerInvCount;
                            popupBoosters.starShowerInvCount = newBoosterAmt;
                            popupBoosters.playerData.boosterInventory.Add(BoosterType.StarShower, newBoosterAmt - oldBoosterAmt);
                            popupBoosters.EnforceActiveStarShower();
                        }
                        break;
                    default:
                        LogIt.Error("FtueManager", "Unrecocnized boosterType: " + boosterType);
                        return;
                }
            }
            else // if the player didnt see the level info popup yet, give them boosters directly to their inventory
            {
                // Compares against the enum name, which matches the earlier parse.
                if(boosterType == BoosterType.SuperFill.ToString())
                {
                    var inventory = m_smurfsActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    oldBoosterAmt = inventory.GetQuantity(BoosterType.SuperFill);
                    if(oldBoosterAmt <= newBoosterAmt)
                    {
                        inventory.Add(BoosterType.SuperFill, newBoosterAmt - oldBoosterAmt);
                    }
                }
                if(type == BoosterType.RainbowBubble)
                {
                    var inventory = m_smurfsActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    oldBoosterAmt = inventory.GetQuantity(BoosterType.RainbowBubble);
                    if(oldBoosterAmt <= newBoosterAmt)
                    {
                        inventory.Add(BoosterType.RainbowBubble, newBoosterAmt - oldBoosterAmt);
                    }
                    isRainbowBoosterFtue = true;
                }
                if(type == BoosterType.HorizontalZap)
                {
                    var inventory = m_smurfsActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    oldBoosterAmt = inventory.GetQuantity(BoosterType.HorizontalZap);
                    if(oldBoosterAmt <= newBoosterAmt)
                    {
                        inventory.Add(BoosterType.HorizontalZap, newBoosterAmt - oldBoosterAmt);
                    }
                    isHorizontalZapBoosterFtue = true;
                }
                if(type == BoosterType.VerticalZap)
                {
                    var inventory = m_smurfsActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    oldBoosterAmt = inventory.GetQuantity(BoosterType.VerticalZap);
                    if(oldBoosterAmt <= newBoosterAmt)
                    {
                        inventory.Add(BoosterType.VerticalZap, newBoosterAmt - oldBoosterAmt);
                    }
                    isVerticalZapBoosterFtue = true;
                }
                if(type == BoosterType.ColorClear)
                {
                    var inventory = m_smurfsActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    oldBoosterAmt = inventory.GetQuantity(BoosterType.ColorClear);
                    if(oldBoosterAmt <= newBoosterAmt)
                    {
                        inventory.Add(BoosterType.ColorClear, newBoosterAmt - oldBoosterAmt);
                    }
                    isColorClearBoosterFtue = true;
                }
            }
        }

        #region FTUE Level Data Methods

        /// <summary>
        /// Called by SetLevelData before every load, so no slot, queue or flag carries over from
        /// the previous level.
        /// </summary>
        private void ResetFtueLevelData()
        {
            m_startFtue = null;

            m_freezeFtue = null;

            m_superFullFtue = null;
            m_superActivatedFtue = null;

            m_lowBubblesFtue = null;
            m_moreBubblesInGameFtue = null;

            m_lowBubbleAmount = 0;
            m_moreBubblesInGameBubbleThreshold = 0;
            m_moreBubblesInGameLevelStart = 0;

            m_turnFtues = new Dictionary<int, Ftue>();
            m_followupFtues = new Dictionary<string, Ftue>();
            m_completedFtues = new List<Ftue>();
            m_obstaclesFtues = new List<Ftue>();

            isRainbowBoosterFtue = false;
            isVerticalZapBoosterFtue = false;
            isHorizontalZapBoosterFtue = false;
            isColorClearBoosterFtue = false;
            hasShotBooster = false;
            m_hasBlockedSuper = false;
        }
        /// <summary>
        /// Matches the exact level number only. It ignores the every-level value -1, completion and
        /// cohort.
        /// </summary>
        public bool IsCurrentLevelFtue()
        {
            for (int i = 0; i < m_ftues.Length; i++)
            {
                if(m_ftues[i].levelNumber == m_currentLevelNumber)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// A levelNumber of -1 makes an entry apply to every level. Entries that are saved as
        /// complete, or whose cohort list has neither the current cohort nor "ALL", are skipped. An
        /// obstacle tutorial is queued only if the level contains a bubble of its type, and it
        /// never takes an open-condition slot. Each slot keeps the first match in JSON order.
        /// </summary>
        private void LoadFtueLevelData(ILevelData levelData)
        {
            IEnumerable<Ftue> ftuesForLevel = m_ftues.Where( (Ftue ftue) => { return ftue.levelNumber == m_currentLevelNumber || ftue.levelNumber == -1; });

            foreach(Ftue ftue in ftuesForLevel)
            {
                if(GetComplete(ftue))
                {
                    continue;
                }

                if(!ftue.ftueCohort.Contains(currentCohort) && !ftue.ftueCohort.Contains("ALL"))
                {
                    continue;
                }

                if(ftue.obstacleId != 0)
                {
                    for(int i = 0; i < levelData.bubbles.Count; i++)
                    {
                        if(levelData.bubbles[i].bubbleType == ftue.obstacleId)
                        {
                            m_obstaclesFtues.Add(ftue);
                            break;
                        }
                    }
                    continue;
                }

                // The switch below repeats this START assignment, and both keep the first START
                // entry.
                if(ftue.openCondition == Ftue.OpenCondition.START && m_startFtue == null)
                {
                    m_startFtue = ftue;
                }

                switch(ftue.openCondition)
                {
                    case Ftue.OpenCondition.START :
                        if(m_startFtue == null) { m_startFtue = ftue; }
                        break;
                    case Ftue.OpenCondition.TURN :
                        TryLoadTurnFtue(ftue);
                        break;
                    case Ftue.OpenCondition.FOLLOWUP :
                        TryLoadFollowupFtue(ftue);
                        break;
                    case Ftue.OpenCondition.FREEZE :
                        if(m_freezeFtue == null) { m_freezeFtue = ftue; }
                        break;
                    case Ftue.OpenCondition.SUPER_FULL :
                        if(m_superFullFtue == null) { m_superFullFtue = ftue; }
                        break;
                    case Ftue.OpenCondition.LOW_BUBBLES :
                        LoadLowBubblesFtue(ftue);
                        break;
                    case Ftue.OpenCondition.MORE_BUBBLES_INGAME_SHOWN :
                        LoadMoreBubblesInGameFtue(ftue);
                        break;
                    case Ftue.OpenCondition.SECOND_CHANCE :
                        LoadSecondChanceFtue(ftue);
                        break;
                    case Ftue.OpenCondition.SUPER_ACTIVATED :
                        if(m_superActivatedFtue == null) { m_superActivatedFtue = ftue; }
                        break;
                }
            }
        }
        private void TryLoadTurnFtue(Ftue ftue)
        {
            int turnToLoadAt;
            // The parameter is the turn number, so "3" registers turn 3. Text that is not a
            // number, zero, negative values and a second tutorial for the same turn are all
            // ignored.
            if( int.TryParse(ftue.openConditionParam, out turnToLoadAt) && turnToLoadAt > 0 && !m_turnFtues.ContainsKey(turnToLoadAt))
            {
                m_turnFtues[turnToLoadAt] = ftue;
            }
        }
        private void TryLoadFollowupFtue(Ftue ftue)
        {
            LogIt.Mukul("TryLoadFollowupFtue");
            var parentFtueName = ftue.openConditionParam;
            // The parameter names the parent tutorial. Only the first follow-up for each parent is
            // kept, and an empty name is ignored.
            if(!string.IsNullOrEmpty(parentFtueName) && !m_followupFtues.ContainsKey(parentFtueName))
            {
                m_followupFtues[parentFtueName] = ftue;
            }
        }
        /// <summary>
        /// If the parameter does not parse, the amount stays at the reset value of 0 while the
        /// tutorial is still stored, so the check in OnBubbleCountChanged matches a count of 0.
        /// </summary>
        private void LoadLowBubblesFtue(Ftue ftue)
        {
            if(m_lowBubblesFtue == null)
            {
                int lowBubbleAmt;
                if(int.TryParse(ftue.openConditionParam, out lowBubbleAmt))
                {
                    m_lowBubbleAmount = lowBubbleAmt;
                }
                else
                {
                    LogIt.Error(this, "Unable to parse ftue.openConfitionParam.");
                }

                m_lowBubblesFtue = ftue;
            }
        }
        private void LoadMoreBubblesInGameFtue(Ftue ftue)
        {
            if(m_moreBubblesInGameFtue == null)
            {
                // The thresholds are read from game constants once per level, when the first
                // matching tutorial loads.
                m_moreBubblesInGameBubbleThreshold = GameConstants.GetInt("MORE_BUBBLES_IN_GAME_BUBBLES_LEFT_TO_ACTIVATE");
                m_moreBubblesInGameLevelStart = GameConstants.GetInt("MORE_BUBBLES_IN_GAME_LEVL_UNLOCK");
                m_moreBubblesInGameFtue = ftue;
            }
        }
        private void LoadSecondChanceFtue(Ftue ftue)
        {
            if(m_secondChanceFtue == null)
            {
                m_secondChanceFtue = ftue;
            }
        }
        #endregion

        #region Ftue Saving

        /// <summary>
        /// Runs on a win and saves every deferred tutorial from this level.
        /// </summary>
        private void SaveFtuesCompleted()
        {
            foreach(Ftue ftue in m_completedFtues)
            {
                SetComplete(ftue);
            }
        }

        private void SetComplete(Ftue ftue)
        {
            // Appends the name to the player data list held by the save service.
            s_saveService.playerData.completedFtues.Add(ftue.name);
        }

        /// <summary>
        /// Checks the saved list first. It then falls back to a PlayerPrefs integer keyed by a
        /// fixed prefix, a hyphen and the tutorial name, where 1 means complete. A hit there is
        /// copied into the saved list, so later checks find it on the first test.
        /// </summary>
        private bool GetComplete(Ftue ftue)
        {

            if (s_saveService.playerData.completedFtues.Contains(ftue.name))
            {
                return true;
            }

            var key = string.Format("{0}-{1}", "SMURF_FTUE_COMPLETIONS", ftue.name);
            var completed = (PlayerPrefs.GetInt(key, 0) == 1);
            if (completed)
            {
                SetComplete(ftue);
                return true;
            }

            return false;
        }

        #endregion
        /// <summary>
        /// Linear scan of the tutorial's allowed inputs for one exact value.
        /// </summary>
        private bool HasInput(Ftue ftue, InputLocker.Inputs inputType)
        {
            for(int i = 0; i < ftue.allowedInputs.Length; i++)
            {
                if(ftue.allowedInputs[i] == inputType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the "isTesting" level configuration, defaulting to false. While it is true,
        /// ShowFtue opens nothing.
        /// </summary>
        private bool isLevelEditor
        {
            get
            {
                return BaseGameInitializer.GetLevelConfiguration<bool>("isTesting", false);
            }
        } 
    }
}
