/*
 * Runs one bubble-shooter level, from the pre-level popup through play to the win or loss popups
 * and the scene change that follows. Init either opens a level info popup or starts at once.
 * HandleLevelInfoPlayEvent then creates or reloads the shooter, binds its win event, applies
 * pre-level boosters and starts the game. On a win, HandleWinEventStart commits progress, berries
 * and score. Win then schedules OpenNextVictoryPopup, which walks a chain of one-shot popups; each
 * popup's close handler calls back into it until the tally or leaderboard appears. On a loss, the
 * second chance, lose and no-hearts popups handle hearts and coins, and pausing the app takes a
 * heart that resuming gives back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.ExampleProject;
using QuameVio.Lannodex.Collection;
using QuameVio.MinimapEvent;

namespace QuameVio.Lannodex
{
public class SmurfsActualGame : Game 
{
    /// <summary>
    /// Looked up by level index for a decoration unlocked at that level; a non-null result picks
    /// the longer win delay and can start the decoration sequence.
    /// </summary>
    [SerializeField] private SmurfDatabase m_smurfDatabase;

    /// <summary>
    /// Set only by the five-argument Init; used for heart removal on quit, loss and app pause, and
    /// for refills from the no-hearts popup.
    /// </summary>
    protected IHeartService heartService;

    /// <summary>
    /// Reads the singleton on every access; player data changes here are only persisted when Save
    /// is called.
    /// </summary>
    protected SmurfsSaveService SaveService
    {
        get { return SmurfsSaveService.Instance; }
    }

    /// <summary>
    /// Zero-based; shown and reported numbers add 1. A value of -1 marks a transient level, which
    /// skips the level info popup and the heart taken on app pause.
    /// </summary>
    public int levelIndex { get; protected set; }

    /// <summary>
    /// Infinity (hefty) levels skip normal progress saving, read their number from the loaded info
    /// string, and draw the next level from the infinity database.
    /// </summary>
    public bool isInfinityLevel 
	{
		get { return m_isInfinityLevel; }
		set { m_isInfinityLevel = value; }
	}
	/// <summary>
	/// Minimap levels record wins and losses with the minimap event manager and return to the
	/// minimap scene instead of the collection.
	/// </summary>
	public bool isMinimapLevel 
	{
		get { return m_isMinimapLevell; }
		set { m_isMinimapLevell = value; }
	}

    /// <summary>
    /// Scene loaded by GoToSmurfsMiniMapScene; the collection scene name below is serialized so it
    /// can be set per scene.
    /// </summary>
    private const string m_minimapSceneName = "SmurfsMiniMap";
    [SerializeField] private string m_collectionSceneName = "Collection";
    /// <summary>
    /// Created in Awake, bound to the level info and lose popups while they are open, and finished
    /// in FinishEverything before a scene reload.
    /// </summary>
    private BoosterHelper m_boosterHelper;

    /// <summary>
    /// Set when the player confirms quitting; picks the QUIT outcome over LOST and the quit request
    /// key in the minimap lose popup.
    /// </summary>
    protected bool didJustQuit = false;
	/// <summary>
	/// True while a heart has been taken on app pause, so the matching resume gives exactly one
	/// heart back and repeated pause callbacks take only one.
	/// </summary>
	protected bool didDeductLife = false;

    [SerializeField] private BossBubbleShooter m_bossBubbleShooterPrefab;

    [SerializeField] private IconDatabase m_iconDatabase;
	[SerializeField] private BoosterDatabase m_boosterDatabase;
	[SerializeField] private CollectionLocationDatabase m_locationDatabase;

    //Sounds
    [SerializeField] private AudioClip m_victorySFX;
	/// <summary>
	/// Seconds waited in DisplayEndGamePopupDelayed before the victory chain starts; the field
	/// below is used instead when a decoration unlocks at this level.
	/// </summary>
	[SerializeField] [Tooltip("Delay after every bubble has been launched from the launcher before the win popup appears")] float m_winPopupDelayWithoutDecorationUnlock;
	[SerializeField] float m_winPopupDelayWithDecorationUnlock;
	/// <summary>
	/// Spawned under the popup attach point by PlayUnlockedDecorationSequence; the instance field
	/// keeps it so the end handler can unsubscribe.
	/// </summary>
	[SerializeField] DecorationUnlockedPopup m_unlockedDecorationSequencePrefab;
	DecorationUnlockedPopup m_unlockedDecorationSequenceInstance;

	/// <summary>
	/// Guards DisplayEndGamePopupDelayed so the victory chain is scheduled at most once per level.
	/// </summary>
	bool didTriggerEndGamePopup = false;
	/// <summary>
	/// Once the loss flow is committed, this stops OpenSecondChancePopup from reopening and stops
	/// ApplicationPause from taking hearts.
	/// </summary>
	bool didTriggerGameLossPopup = false;

	private ChallengeManager _mChallengeManager;

	/// <summary>
	/// Typed view of bubbleShooter, assigned each time play starts; berry, score and booster code
	/// reads it, so it needs a level to have started.
	/// </summary>
	private SmurfsBubbleShooter smurfShooter;

	private bool m_isInfinityLevel = false;

	private bool m_isMinimapLevell = false;

	private const string FB_WIN_SHARE_TEXT_KEY = "FB_Win_Share";

	/// <summary>
	/// Replaced in PrepNextLevel; its targetWinRate picks the level info popup variant, the berry
	/// bonus tier and the score multiplier.
	/// </summary>
	private ILevelData m_levelData;

	RewardedVideoAttachment m_rewardedVideoAttachment;
	/// <summary>
	/// Lazy scene lookup that caches the first match; while none exists the search repeats on every
	/// access and returns null.
	/// </summary>
	RewardedVideoAttachment rewardedVideoAttachment {
		get {
			if (m_rewardedVideoAttachment == null) {
				m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
			}
			return m_rewardedVideoAttachment;
		}
	}

	// if the player hasn't yet satisfied the seasonal quest requirement towards the end of the current level,
	// this variable will be false. This variable would determine if SeasonalEventVictory popup is to be
	//shown for this level
	bool m_didStartGameWithSeasonalQuestCompleted = false;

	/// <summary>
	/// A new controller replaces this one each time a coin store flow starts.
	/// </summary>
	CoinStoreFlowController m_coinStoreFlowController;

	/// <summary>
	/// Both events start with an empty delegate so they can be raised without a null check.
	/// </summary>
	public event Action<SmurfLevelInfoPopup> LevelInfoPopupOpened = delegate{};
	public event Action<SmurfLevelInfoPopup> LevelInfoPopupClosed = delegate{};
	
	//track high score
	bool m_gotHighScore = false;

	/// <summary>
	/// BoosterType.None with quantity 0 means no ad reward is pending; OpenAdBoosterReward only
	/// starts a video from that state.
	/// </summary>
	BoosterType m_adRewardBoosterType;

	int m_adRewardBoosterQuantity;

    /// <summary>
    /// Filled from the "startBoosters" level configuration in ConsumePrelevelBoosters; stays null
    /// when none were chosen.
    /// </summary>
    public HashSet<BoosterType> prelevelBoosters {get; private set;}
    public Animator starShowerAnimator {get; set;}

    /// <summary>
    /// Runs before Init, so booster helper and level stats tracking exist before any popup or
    /// shooter is set up.
    /// </summary>
    private void Awake() {
        m_boosterHelper = new BoosterHelper();
        UserLevelStats.BeginTracking();
        m_adRewardBoosterType = BoosterType.None;
        m_adRewardBoosterQuantity = 0;
		// Snapshot taken before play so the seasonal victory popup can tell whether this level
		// completed the quest.
		m_didStartGameWithSeasonalQuestCompleted = SeasonalEventManager.HasCompletedSeasonalEvent;
    }

	//boostersRewarded implies only random boosters granted, post level boosters should be informed only after the make purchase popup closes
	public void HandleRandomBoosterAwarded(BoosterType type)
	{
		// Forwards random booster awards only; the helper decides how to handle them.
		m_boosterHelper.HandleRandomBoosterAwarded(type);
	}

    /// <summary>
    /// Subscribes the win-start handler before the base binding; Unbind removes it in the same way.
    /// </summary>
    protected override void Bind()
    {
        if (bubbleShooter) {
            bubbleShooter.WinEventStart += HandleWinEventStart;
        }
        
        base.Bind();
    }

    override protected void Unbind()
    {
        if (bubbleShooter) {
            bubbleShooter.WinEventStart -= HandleWinEventStart;
        }

        base.Unbind();
    }

    /// <summary>
    /// Each recognized booster is counted once as used in save data and on the shooter; unknown
    /// types are logged and skipped.
    /// </summary>
    private void ConsumePrelevelBoosters() {
        
        prelevelBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>("startBoosters");

        // No configuration means no boosters were chosen, and the shooter's own set is left
        // untouched.
        if (prelevelBoosters is null) {
            return;
        }
        
        // The shooter gets the same set instance, so boosters added to it later are seen through
        // both references.
        smurfShooter.prelevelBoosters = prelevelBoosters;
        smurfShooter.starShowerAnimator = starShowerAnimator;

        foreach (var booster in prelevelBoosters) {

            // SuperFill counts toward totals but, unlike the other two, sets no level stats flag.
            if (booster == BoosterType.SuperFill) {
                SaveService.playerData.totalBoostersUsed++;
                IncrementUsedBooster(BoosterType.SuperFill);
                continue;
            }

            if (booster == BoosterType.MoreBubbles) {
                UserLevelStats.boostersUsed_extraBubbles = true;
                SaveService.playerData.totalBoostersUsed++;
                IncrementUsedBooster(BoosterType.MoreBubbles);
                continue;
            }

            if (booster == BoosterType.StarShower) {
                UserLevelStats.boostersUsed_starShower = true;
                SaveService.playerData.totalBoostersUsed++;
                IncrementUsedBooster(BoosterType.StarShower);
                continue;
            }
            
            LogIt.Error(this, "SmurfsActualGame doesn't know how to deal with pre-level booster " + booster);
        }
    }

    /// <summary>
    /// levelIndex is set before the base call because the one-argument Init override reads it.
    /// </summary>
    public virtual void Init(int levelIndex, ILevelData lData, IHeartService heartService, IPopupService popupService, LannodexGameplayHud hud) {
        this.levelIndex = levelIndex;
        this.heartService = heartService;
        base.Init(lData, popupService, hud);
    }

    /// <summary>
    /// Chooses between the pre-level popup and an immediate start, then records seasonal, hefty and
    /// minimap details for level stats.
    /// </summary>
    public override void Init(ILevelData lData) {
        m_levelData = lData;
        LogIt.Log("SmurfsActualGame.Init()");
        LogIt.Warn("Need to move the AudioListener somewhere else.");

        // Each inventory change stamps whole seconds since the Unix epoch (truncated to int) and
        // pushes the inventory to analytics.
        SaveService.playerData.boosterInventory.onInventoryUpdated = () => {
            SaveService.playerData.boosterInventoryUpdatedOn = (int) ( DateTime.UtcNow - (new DateTime(1970,1,1)) ).TotalSeconds;
            Sony.Analytics.UpdateBoosterInventory();
        };

        // A replay or a transient level starts at once; passing -1 tells HandleLevelInfoPlayEvent
        // there is no popup to close.
        bool isReplay = BaseGameInitializer.GetLevelConfiguration<bool>("replayLevel");
        if( levelIndex != -1 && !isReplay ) { //ok do this when we're not displaying a transient level
            OpenLevelInfoPopup();
        } else {
            HandleLevelInfoPlayEvent( -1 ); //we've specified a level index of -1 to show a transient level
        }

        // Progress before the level is later compared with progress after it in the seasonal
        // victory popup.
        if (SeasonalEventManager.seasonalEventInProgress && SeasonalEventManager.GetCurrentSeasonalEventState() != null) {
			m_pSeasonalEventProgressBeforeLevel = SeasonalEventManager.GetCurrentSeasonalEventState().progress;
		}
        UserLevelStats.isHeftyLevel =
            m_isInfinityLevel;
        // The info string is comma-separated with difficulty first and level number second, so
        // "a,12" gives difficulty "a" and number 12.
        if (m_isInfinityLevel) {
            string hardnessLevelString =
                InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',')[0];
            UserLevelStats.heftyLevelDifficulty = hardnessLevelString;
            string heftyLevelNumberString =
                InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',')[1];
            UserLevelStats.heftyLevelNumber =
                Convert.ToInt32(heftyLevelNumberString);
        }
        UserLevelStats.isMinimapLevel = m_isMinimapLevell;
        if (m_isMinimapLevell)
        {
            // Stored one-based, so levelIndex 2 is reported as minimap level 3.
            UserLevelStats.minimapLevelNumber = levelIndex + 1;
            MinimapEventData eData = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
            // A missing event is only logged, leaving minimapId as it was.
            if (eData == null)
            {
                LogIt.Error(this, "null eData when an active minimap event was expected.");
            } else {
                UserLevelStats.minimapId = eData.ID;
            }
        }
    }

    /// <summary>
    /// The second chance popup opens first; it returns at once if the loss flow has already been
    /// committed.
    /// </summary>
    protected override void Lose() {
        OpenSecondChancePopup(); 

        UserLevelStats.StopFPS();

        // Boss modes use a separate fail key; "amount" is previous attempts plus one, so 2 earlier
        // attempts send "3".
        if( m_levelData.GameMode == GameMode.BossWithNpc.ToString() || 
            m_levelData.GameMode == GameMode.BossOnly.ToString() ) {
			Sony.IAM.Request("iam.game.bossLevelFail", new Dictionary<string, string> { 
				{ "levelNumber", (levelIndex+1).ToString() },
				{ "amount", (SaveService.playerData.currentLevelAttempts + 1).ToString() }
			});
		} else {
            Sony.IAM.Request("iam.game.levelFail", new Dictionary<string, string> { 
                { "levelNumber", (levelIndex+1).ToString() },
                { "amount", (SaveService.playerData.currentLevelAttempts + 1).ToString() }
            });
        }
    }

    /// <summary>
    /// Commits everything a win earns (progress, streak, hefty count, berries, score, high score)
    /// and saves once at the end.
    /// </summary>
    private void HandleWinEventStart() {
        AudioManager.instance.StopBackgroundMusic(0.1f);//stop with fadeout of 100 milliseconds

        HandleEndLevelTracking( LevelOutcome.WON );

        Sony.Analytics.SetUserLevel( levelIndex + 1 );

        // Progress only rises: replaying index 3 after completing index 5 keeps 5, while
        // lastLevelCompleted becomes 4.
        if ( isMinimapLevel == false && isInfinityLevel == false ) {
            SaveService.playerData.highestLevelCompletedIndex = Mathf.Max( SaveService.playerData.highestLevelCompletedIndex, levelIndex );
        }
        //save the next level they should play
        if ( isMinimapLevel == false && isInfinityLevel == false ) {
            SaveService.playerData.lastLevelCompleted = levelIndex + 1;
        }

        // Minimap wins go to the event manager; other levels advance a streak unless the level is
        // a super or booster tutorial level.
        if (isMinimapLevel)
        {
            QuameVio.MinimapEvent.MinimapEventManager.Instance.RecordLevelWin(levelIndex + 1);
        }
        else if(FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, levelIndex) == false )
        {
            var currentActiveStreakEvent = StreakEventsManager.GetActiveEvent();
            // A streak counts only if an event exists, its time remaining is known and it is still
            // positive.
            bool isActiveStreakEventAvailable =
                currentActiveStreakEvent != null
                && currentActiveStreakEvent.Value.TimeRemaining != null
                && currentActiveStreakEvent.Value.TimeRemaining.Value.TotalSeconds > 0;
            if (isActiveStreakEventAvailable) {
                SaveService.playerData.currentStreakProgress++;
                // Progress is clamped at the event maximum: with a maximum of 3, progress 3
                // becomes 4 and is set back to 3.
                if (SaveService.playerData.currentStreakProgress >= currentActiveStreakEvent.Value.MaxStreakCount)
                {
                    SaveService.playerData.currentStreakProgress = currentActiveStreakEvent.Value.MaxStreakCount;
                }
                Sony.Analytics.Streak_Event(StreakEffector.MISSIONCOMPLETE, currentActiveStreakEvent.Value.Id, currentActiveStreakEvent.Value.BoostersInOrder, SaveService.playerData.currentStreakProgress);
            }
        }

        // Clearing the saved info ends the in-progress hefty level; the raised count picks the
        // next one in PrepNextLevel.
        if( isInfinityLevel ) { //hefty challenge
            SaveService.playerData.currentInfinityLevelInfo = String.Empty;
            SaveService.playerData.highestInfinityLevelCompleted ++;
        }

        int levelBerryBonus;
        int shotsRemainingBerryBonus;
        // The shots bonus uses the bubbles left in the queue at this point, so it must run before
        // anything changes the queue.
        ComputeBerryBonus(
            m_levelData.targetWinRate,
            out levelBerryBonus,
            out shotsRemainingBerryBonus);
        var totalBerryGain = levelBerryBonus + shotsRemainingBerryBonus;
        SmurfInventory.AddBerries(totalBerryGain, BerryEffector.LEVELWIN);

        int score = ComputeTotalScore(m_levelData.targetWinRate);
        SaveService.playerData.AddLevelScore(levelIndex, score);

        // m_gotHighScore is set both ways so the tally popup shows the result of this win alone.
        if (SaveService.playerData.highScore < score)
        {
            m_gotHighScore = true;
            SaveService.playerData.highScore = score;
        } else {
            m_gotHighScore = false;
        }

        SaveService.Save( true );
    }

    /// <summary>
    /// Hides the HUD and launcher, sends win requests and events, clears the attempts pref and
    /// schedules the victory popups.
    /// </summary>
    protected override void Win() {
        UserLevelStats.StopFPS();

        GameplayHudSlide.SlideOut();

        Animator a = bubbleShooter.BubbleLauncher.GetComponent<Animator>();
        
        if (a) {
            a.SetBool("SildeIn", false);
        }

        if (isInfinityLevel) {
            // Hefty levels report the number from the info string rather than levelIndex.
            var datParts = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',');
            int levelNum = Convert.ToInt32(datParts[1]);
            Sony.IAM.Request("iam.heftychallenge.levelWin", new Dictionary<string, string> {
                { "levelNumber", levelNum.ToString() }
            });
        } else {
            Sony.IAM.Request("iam.game.levelWin", new Dictionary<string, string> {
                { "levelNumber", (levelIndex+1).ToString() }
            });
        }

		//analytics
		int analyticsLevelNumber = 1 + levelIndex;
		// Only level numbers 5 to 15 and 37 log an app event: levelIndex 4 logs
		// "level_complete_5", levelIndex 15 (number 16) logs nothing.
		if ((4 < analyticsLevelNumber && analyticsLevelNumber < 16) || 37 == analyticsLevelNumber) {
			Facebook.Unity.FB.LogAppEvent("level_complete_" + analyticsLevelNumber);
		}

		//new funnel event
		if(levelIndex == 0 || levelIndex == -1)
			Sony.Analytics.Funnel_event(FunnelEvents.WIN_FIRST_LEVEL);


        PlayerPrefs.SetInt("currentLevelAttempts", 0);

        DisplayEndGamePopupDelayed();
    }

	/// <summary>
	/// Picks the longer delay when a decoration unlocks here, even if OpenNextVictoryPopup later
	/// skips that sequence because a location also unlocks.
	/// </summary>
	private void DisplayEndGamePopupDelayed() {
		if (didTriggerEndGamePopup) return;
        didTriggerEndGamePopup = true;

		var decorData = m_smurfDatabase.GetDecorationUnlockedAtLevel(levelIndex);
		var unlockDecorationAnimation = decorData != null;

		float delay = unlockDecorationAnimation ? m_winPopupDelayWithDecorationUnlock : m_winPopupDelayWithoutDecorationUnlock;
		StartCoroutine(DelayGameEndVictoryPopupRoutine(delay));
	}

	/// <summary>
	/// Waits in scaled game time, then starts the victory chain.
	/// </summary>
	IEnumerator DelayGameEndVictoryPopupRoutine(float delay) {
		yield return new WaitForSeconds(delay);
		OpenNextVictoryPopup();
	}

	/// <summary>
	/// Resetting local position and scale places the sequence exactly on the attach point, whatever
	/// the prefab transform holds.
	/// </summary>
	private void PlayUnlockedDecorationSequence(DecorationData decorationData) {
		m_unlockedDecorationSequenceInstance = Instantiate(m_unlockedDecorationSequencePrefab, popupService.attachPoint);
		m_unlockedDecorationSequenceInstance.transform.localPosition = Vector3.zero;
		m_unlockedDecorationSequenceInstance.transform.localScale = Vector3.one;

		m_unlockedDecorationSequenceInstance.Init(decorationData);
		m_unlockedDecorationSequenceInstance.EndEvent += OnUnlockedDecorationSequenceEnded;
		m_unlockedDecorationSequenceInstance.Play();
	}

	/// <summary>
	/// The shown flag is already set, so calling OpenNextVictoryPopup again moves on to the next
	/// step.
	/// </summary>
	void OnUnlockedDecorationSequenceEnded(IOneShotAnimation ignored) {
		m_unlockedDecorationSequenceInstance.EndEvent -= OnUnlockedDecorationSequenceEnded;
		OpenNextVictoryPopup();
	}

	/// <summary>
	/// The close handler runs the next step of the victory chain.
	/// </summary>
	private void OpenBossBeatenPopup() {
		var popup = popupService.GetPopup<BossBeatenPopup>("BossBeatenPopup");
		popup.SetData(m_levelData, levelIndex, isInfinityLevel, isMinimapLevel);
		popup.CloseEvent += HandleCloseBossBeatenPopup;
        popupService.OpenAndCloseOthers(popup);
    }
	
	private void HandleCloseBossBeatenPopup() {
		CloseBossBeatenPopup();
        OpenNextVictoryPopup();
	}

	/// <summary>
	/// Fetches the popup by name again so the same handler can be removed before closing.
	/// </summary>
	private void CloseBossBeatenPopup() {
		var popup = popupService.GetPopup<BossBeatenPopup>("BossBeatenPopup");
		popup.CloseEvent -= HandleCloseBossBeatenPopup;
		popupService.ClosePopup(popup);
	}

	/// <summary>
	/// Tears down the current level, writes the next level into the level configuration, then
	/// reloads the active scene.
	/// </summary>
	private void GoToNextLevel() {
        FinishEverything();
        PrepNextLevel();
        LogIt.Warn("Reloading Gameplay scene. TODO: Reuse the current scene.");
		string sceneName = SceneManager.GetActiveScene().name;
		LoadingScreen.LoadLevel(sceneName);
    }

    /// <summary>
    /// Releases HUD, shooter and booster helper before the scene reload.
    /// </summary>
    private void FinishEverything() {
        hud.Finish();
        bubbleShooter.Finish();
        m_boosterHelper.Finish();
    }

    /// <summary>
    /// For normal levels the database takes one-based numbers, so from levelIndex 4 this sets index
    /// 5 and loads level 6.
    /// </summary>
    private void PrepNextLevel() {
        hud.isOn = false;
        if(!m_isInfinityLevel) {
            levelIndex += 1;

            m_levelData = LevelDatabase.GetLevelData(levelIndex + 1);//zero-indexed levels
            BaseGameInitializer.SetLevelConfiguration( "levelIndex", levelIndex );
        } else { //infinity level
            // The played list is passed by ref so the database can update the saved record while
            // choosing the next hefty level.
            m_levelData = InfinityModeLevelDatabase.GetInfinityLevel(
                SaveService.playerData.highestInfinityLevelCompleted,
                ref SaveService.playerData.infinityLevelsPlayed,
                String.Empty);

            if( m_levelData == null ) {
                LogIt.Error("SmurfsActualGame", "Infinity Leveldata is null");
            }


            SaveService.playerData.currentInfinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo;
            SaveService.Save(false);

            // "levelIndex" is written twice here; the later write, the highest completed index, is
            // the one that remains.
            BaseGameInitializer.SetLevelConfiguration( "levelIndex", levelIndex );
            BaseGameInitializer.SetLevelConfiguration( "isInfinity", true );
            BaseGameInitializer.SetLevelConfiguration( "levelIndex", SaveService.playerData.highestLevelCompletedIndex );
        }
    }

	/// <summary>
	/// An empty error string counts as success.
	/// </summary>
	private void HandleFacebookShareEvent( Facebook.Unity.IShareResult result )
	{
		if( string.IsNullOrEmpty( result.Error ) )
		{
			LogIt.Warn( "Facebook share success." );
		} else {
			LogIt.Error( "SmurfsACtualGame", "Facebook share failed. Error reason:" + result.Error );
		}
	}

	/// <summary>
	/// Unsubscribes itself, so it reacts to one login only, and clears the cloud sync flag.
	/// </summary>
	private void HandleFacebookLoginSuccessEvent()
	{
		FbService.instance.LoginSuccessEvent -= HandleFacebookLoginSuccessEvent;
		SmurfsSaveService.cloudSyncSuccessful = false;
	}

	/// <summary>
	/// Closes every popup and waits until no transition or popup is active, plus a frame and 0.2 s,
	/// before raising the no-internet event with the tally screen as its follow-up.
	/// </summary>
	IEnumerator ReportNoInternet()
	{
		popupService.CloseAllPopups();
		yield return new WaitWhile( ()=>popupService.isTransitioning || popupService.activePopup != null);
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds( 0.2f );
		NetworkServiceErrorHandler.CallGenericNoInternetEvent( OpenMissionTallyScreen );
	}

	/// <summary>
	/// Seasonal progress captured in Init, before the level.
	/// </summary>
	int m_pSeasonalEventProgressBeforeLevel;
	/// <summary>
	/// The popup gets current state, progress before the level and completion at start, so it can
	/// show what this level added.
	/// </summary>
	private void OpenSeasonalEventProgressPopup(ActiveSeasonalEvent currentSeasonalEvent)
	{
		var popup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
		popup.CloseEvent += HandleCloseSeasonEventProgressPopup;
		popup.PopulateData(currentSeasonalEvent, m_pSeasonalEventProgressBeforeLevel, m_didStartGameWithSeasonalQuestCompleted);
		popupService.OpenAndCloseOthers(popup);
	}
	
	private void HandleCloseSeasonEventProgressPopup()
	{
		CloseSeasonalEventProgressPopup();
        OpenNextVictoryPopup();
	}

	private void CloseSeasonalEventProgressPopup()
	{
		var popup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
		popup.CloseEvent -= HandleCloseSeasonEventProgressPopup;
		popupService.ClosePopup(popup);
	}

/// <summary>
/// Saves first, then recomputes berries and score with the same formulas as the win and passes them
/// to the tally, with streak progress only while a streak is active.
/// </summary>
private void OpenMissionTallyScreen() {
        SaveService.Save( false );
		global::MissionTallyPopup popup = popupService.GetPopup<global::MissionTallyPopup>("MissionTallyPopup");

		int streakProgress = 0;
		var currentActiveStreakEvent = StreakEventsManager.GetActiveEvent();
		bool isActiveStreakEventAvailable =
			currentActiveStreakEvent != null
			&& currentActiveStreakEvent.Value.TimeRemaining != null
			&& currentActiveStreakEvent.Value.TimeRemaining.Value.TotalSeconds > 0;

		if (isActiveStreakEventAvailable) {
			streakProgress = SaveService.playerData.currentStreakProgress;
        }
		int levelBerryBonus;
		int shotsRemainingBerryBonus;

		ComputeBerryBonus(
			m_levelData.targetWinRate,
			out levelBerryBonus,
			out shotsRemainingBerryBonus);

		int score = ComputeTotalScore(m_levelData.targetWinRate);

		// Readiness is checked when the popup opens; OnWatchAdClicked checks it again before
		// playing.
		bool watchAdIsReady = Sony.Advertising.IsPlacementReady(Sony.AdLocation.POSTLEVELDOUBLESMURFBERRY);
        popup.Init(
            levelIndex + 1
			, smurfShooter.hasRainbowChest
			, streakProgress
			, levelBerryBonus
			, shotsRemainingBerryBonus
			, score
			, m_gotHighScore
			, isMinimapLevel
			, isInfinityLevel
            , m_levelData.targetWinRate
			, watchAdIsReady);

        // Closing and going to the collection share one handler.
        popup.CloseEvent += OnMissionTallyCloseClicked;
        popup.GoToCollectionEvent += OnMissionTallyCloseClicked;
        popup.PlayButtonClickedEvent += OnMissionTallyNextClicked;
        popup.WatchAdClickedEvent += OnWatchAdClicked;
        popupService.OpenAndCloseOthers(popup);
    }

	/// <summary>
	/// The earned berry amount is added to the pending ad reward and saved before the video plays.
	/// </summary>
	void OnWatchAdClicked()
	{
		if(Sony.Advertising.IsPlacementReady(Sony.AdLocation.POSTLEVELDOUBLESMURFBERRY))
		{
			int levelBerryBonus;
			int shotsRemainingBerryBonus;

			ComputeBerryBonus(
				m_levelData.targetWinRate,
				out levelBerryBonus,
				out shotsRemainingBerryBonus);
			SaveService.playerData.adSmurfberryReward += (levelBerryBonus + shotsRemainingBerryBonus);
			SaveService.Save(false);
			//Play Video
			Sony.Advertising.PlayRewardedVideo(Sony.AdLocation.POSTLEVELDOUBLESMURFBERRY, 
				"smurfberries",
				OnWatchAdFinished);
		}
	}

	// does not double berries
	// awards a quest credit instead
	void OnWatchAdFinished(bool isSuccess) {
		// A failed video sets the pending amount to zero, clearing it rather than subtracting this
		// level's share.
		if (!isSuccess) {
			SaveService.playerData.adSmurfberryReward = 0;
			SaveService.Save(false);
		} else {
			// A successful video publishes a quest event here; the berry amount itself stays in
			// the pending reward.
			QuestEventBus.Publish(QuestEvent.Id.FreeSmurfBerryWin, 1, null);
		}

		OnMissionTallyCloseClicked();
	}
	
	/// <summary>
	/// Past the last playable level the player goes to the collection: with a maximum of 100,
	/// levelIndex 100 goes there.
	/// </summary>
	private void OnMissionTallyNextClicked() {
        Sony.Advertising.PlayInterstitial(1);

		if (levelIndex >= MaxPlayableLevel.MaxLevelNumber) {
            CloseMissionTallyScreen();
			GoToCollectionScene();
		} else {
            CloseMissionTallyScreen();
            GoToNextLevel();
		}
	}
	
	/// <summary>
	/// Hefty levels reopen the victory chain; the tally flag is set by then, so the next step is
	/// the leaderboard.
	/// </summary>
	private void OnMissionTallyCloseClicked() {
        Sony.Advertising.PlayInterstitial(1);

        CloseMissionTallyScreen();
		if (isMinimapLevel)
			GoToSmurfsMiniMapScene();
		else if( isInfinityLevel ) {
			OpenNextVictoryPopup();
		} else {
			GoToCollectionScene();
		}
	}
	
	/// <summary>
	/// Removes all four handlers that OpenMissionTallyScreen added.
	/// </summary>
	private void CloseMissionTallyScreen() {
		var popup = popupService.GetPopup<global::MissionTallyPopup>("MissionTallyPopup");
		popup.CloseEvent -= OnMissionTallyCloseClicked;
		popup.GoToCollectionEvent -= OnMissionTallyCloseClicked;
		popup.PlayButtonClickedEvent -= OnMissionTallyNextClicked;
		popup.WatchAdClickedEvent -= OnWatchAdClicked;
		popupService.ClosePopup(popup);
	}

	/// <summary>
	/// Close, home and collect all lead home; only play continues to the next hefty level.
	/// </summary>
	private void OpenHeftysLeaderboardPopup() {
        var popup = popupService.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");

        popup.CloseEvent += HandleHomeButtonClickHeftysLeaderboard;
        popup.PlayButtonClickedEvent += HandlePlayButtonClickHeftysLeaderboard;
        popup.HomeButtonClickedEvent += HandleHomeButtonClickHeftysLeaderboard;
        popup.CollectButtonClickedEvent += HandleHomeButtonClickHeftysLeaderboard;
        popup.InitPopup(ChallengeManager.GetCurrentChallengeState(), SaveService.playerData.playerId,true);
	    // A missing daily gift day is passed as 0.
	    var dailyGiftDay = SaveService.playerData.GetDailyGiftDay();
	    if (dailyGiftDay != null)
	    {
		    popup.DailyGiveActive = dailyGiftDay.Value;
	    }
	    else
	    {
		    popup.DailyGiveActive = 0;
	    }

		popupService.OpenAndCloseOthers(popup);
    }

    private void HandlePlayButtonClickHeftysLeaderboard() {
        CloseHeftysLeaderboardPopup();
        GoToNextLevel();
    }

    private void HandleHomeButtonClickHeftysLeaderboard()
	{
        CloseHeftysLeaderboardPopup();
        GoToCollectionScene();
    }

    private void CloseHeftysLeaderboardPopup() {
        var popup = popupService.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");

        popup.CloseEvent -= HandleHomeButtonClickHeftysLeaderboard;
        popup.PlayButtonClickedEvent -= HandlePlayButtonClickHeftysLeaderboard;
        popup.HomeButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;
        popup.CollectButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;

        popupService.ClosePopup(popup);
    }

    /// <summary>
    /// This popup goes through the NewPopupService singleton and jumps the queue; the view model's
    /// callback and the close event both run CloseStreakEventPopup.
    /// </summary>
    private void OpenStreakEventPopup() {
        var popup = QuameVio.Popups.NewPopupService.Instance.GetPopup<StreakEventPopupView>("StreakEventPopup");
        string buttonText = Frameworks.Localization.Localization.GetText("Continue");//default
        var viewModel = new StreakEventPopupViewModel(false, false, this.m_iconDatabase, CloseStreakEventPopup);
        popup.ViewModel = viewModel;
        popup.CloseEvent += CloseStreakEventPopup;
        QuameVio.Popups.NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
    }

    /// <summary>
    /// Closing continues the victory chain.
    /// </summary>
    private void CloseStreakEventPopup() {
        var popup = QuameVio.Popups.NewPopupService.Instance.GetPopup<StreakEventPopupView>("StreakEventPopup");
        popup.CloseEvent -= CloseStreakEventPopup;
        QuameVio.Popups.NewPopupService.Instance.ClosePopup(popup);
        OpenNextVictoryPopup();
    }

    /// <summary>
    /// A win rate above 20 uses "LevelInfoPopup" and 20 or less "HardLevelInfoPopup";
    /// CloseLevelInfoPopup repeats this choice, so both must stay in step.
    /// </summary>
    private void OpenLevelInfoPopup() {
        String popupName = m_levelData.targetWinRate > 20 ? "LevelInfoPopup" : "HardLevelInfoPopup";

		SmurfLevelInfoPopup popup = popupService.GetPopup<SmurfLevelInfoPopup>(popupName);
		// A missing popup is logged and the level is not started from here.
		if( popup == null ) {
			LogIt.Error("SmurfsActualGame", "Received a null SmurfLevelInfoPopup.");
			return;
		}

		int streakProgress = 0;
		var currentActiveStreakEvent = StreakEventsManager.GetActiveEvent();
		bool isActiveStreakEventAvailable =
			currentActiveStreakEvent != null
			&& currentActiveStreakEvent.Value.TimeRemaining != null
			&& currentActiveStreakEvent.Value.TimeRemaining.Value.TotalSeconds > 0;

		if (isActiveStreakEventAvailable) {
			streakProgress = SaveService.playerData.currentStreakProgress;
        }
        
		popup.levelIndex = levelIndex;


		popup.UpdateLevelInfoPopupData( m_levelData, streakProgress, isInfinityLevel, isMinimapLevel, m_levelData.targetWinRate);

		// Removing before adding keeps a reused popup from getting the handlers twice.
		popup.CancelEvent -= HandleLevelInfoCancelEvent;
		popup.CancelEvent += HandleLevelInfoCancelEvent;
		popup.PlayEvent -= HandleLevelInfoPlayEvent;
		popup.PlayEvent += HandleLevelInfoPlayEvent;
		// The lambdas below hold this popup, so the helper reads and writes its ad booster flag
		// until the lose popup rebinds them.
		m_boosterHelper.BindTo(
			popup,
			popupName,
			popupService,
            m_boosterDatabase,
            m_iconDatabase);

		m_boosterHelper.doGetAdBoosterAwarded = () => { 
			return popup.hasGrantedAdBooster;
		};
		
		m_boosterHelper.doSetAdBoosterAwarded = (isAwarded) => { 
			popup.hasGrantedAdBooster = isAwarded;
		};

        popupService.OpenAndCloseOthers(popup);

		LevelInfoPopupOpened(popup);

		Sony.Analytics.Funnel_event(FunnelEvents.PRELEVELPOPUP_LOADED);

	}

    /// <summary>
    /// Leaving before play returns to the minimap or the collection, with no heart taken here.
    /// </summary>
    private void HandleLevelInfoCancelEvent() {
        CloseLevelInfoPopup();
        if (isMinimapLevel) {
            GoToSmurfsMiniMapScene();
        }
        else {
            GoToCollectionScene();
        }
    }

    /// <summary>
    /// Also raises LevelInfoPopupClosed after the popup is closed.
    /// </summary>
    private void CloseLevelInfoPopup() {
				string popupName = m_levelData.targetWinRate > 20 ? "LevelInfoPopup" : "HardLevelInfoPopup";
        SmurfLevelInfoPopup popup = popupService.GetPopup<SmurfLevelInfoPopup>(popupName);
        if (popup == null) {
            LogIt.Error("SmurfsActualGame", "Received a null SmurfLevelInfoPopup.");
            return;
        }
        popup.CancelEvent -= HandleLevelInfoCancelEvent;
        popup.PlayEvent -= HandleLevelInfoPlayEvent;

		m_boosterHelper.UnbindFrom(popup);

        popupService.ClosePopup(popup);

		LevelInfoPopupClosed(popup);
    }

    /// <summary>
    /// An argument of -1 means Init called directly and no popup is open to close.
    /// </summary>
    private void HandleLevelInfoPlayEvent(int obj) {
        if (obj != -1) {
            Sony.Analytics.Funnel_event(FunnelEvents.PRELEVELPOPUP_PLAYCLICKED);
			CloseLevelInfoPopup();
		}

		// The first start creates the shooter; later starts reinitialize it and load the current
		// level data.
		if (bubbleShooter == null) {
			bubbleShooter = InitializeBubbleShooter(m_levelData);
		} else {
			bubbleShooter.Init();
			bubbleShooter.Load(m_levelData, levelIndex, false);
		}

		if (gameplayHud == null) {
			gameplayHud = InitializeHUD();
		}

        // Binding and mode setup come before ConsumePrelevelBoosters, which needs smurfShooter,
        // and all of it runs before StartGame.
        smurfShooter = bubbleShooter as SmurfsBubbleShooter;
        Bind();
        smurfShooter.SetupDataForModes();
        ConsumePrelevelBoosters();
        StartGame();

		// The level-start event is sent only in the "SmurfsGameplay" scene; its hefty flag comes
		// from the info string, not isInfinityLevel.
		if(SceneManager.GetActiveScene().name == "SmurfsGameplay")
		{
            var data = new Dictionary<string, object>();
            data.Add("elementName", "levelStarted");
            data.Add("isHeftyLevel", String.IsNullOrEmpty(InfinityModeLevelDatabase.loadedInfinityLevelInfo) ? false : true);

            if (!String.IsNullOrEmpty(InfinityModeLevelDatabase.loadedInfinityLevelInfo))
            {
	            var datParts = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',');
	            string hardnessLevelString = datParts[0];
	            string heftyLevelNumberString = datParts[1];
	            int heftyLevelNumber = Convert.ToInt32(heftyLevelNumberString);
	            
	            data.Add("heftyLevelNumer", heftyLevelNumber);
	            data.Add("heftyLevelDifficulty", hardnessLevelString);
            }
            
            data.Add("isMinimapLevel", isMinimapLevel);
            if (isMinimapLevel)
            {
                data.Add("miniMapLevelNumber", (levelIndex + 1));
                MinimapEventData eData = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
                data.Add("minimapId", eData.ID);
            }
            
            Sony.Analytics.Custom_Event("basicEvent", data);
		}
    }

    /// <summary>
    /// A sale price above zero replaces the normal price: cost 900 with sale 600 charges 600, with
    /// sale 0 charges 900.
    /// </summary>
    protected virtual void OnSecondChancePopupBuyClicked() {
		int secondChanceCoinValue = secondChanceCoinCost;
		if(secondChanceSaleCoinCost > 0)
		{
			secondChanceCoinValue = secondChanceSaleCoinCost;
		}

		LogIt.Log("OnSecondChanecPopupBuyClicked");

        if( SaveService == null ) {
            LogIt.Error( this, "null SaveService" );
            return;
        }
        
        
		// With too few coins and no free reward, the coin store opens and this popup stays open.
		if ( SmurfInventory.coinCount < secondChanceCoinValue && !isRewardingFreeItem)
		{
			LogIt.Log("OnSecondChanecPopupBuyClicked is opening the coin store because we do not have enough coins.");
			Sony.IAM.Request("iam.shop.noCoinsPopup");

			OpenCoinStorePopup();
		}
		else
		{
			CloseSecondChancePopup();
			LogIt.Log("OnSecondChanecPopupBuyClicked is awarding a second chance and should not open the coin store.");
			// A free reward is used up here and charges nothing; it does not count as a bought
			// chance.
			if(isRewardingFreeItem)
			{
				isRewardingFreeItem = false;
			}
			else
			{
				SmurfInventory.RemoveCoins(secondChanceCoinValue, CoinEffector.BUYSECONDCHANCE);

				Sony.Analytics.VirtualPurchase_Event("SecondChance", secondChanceCoinValue, -1);

                // The count sets the tier: the first buy adds nothing, the second a rainbow, the
                // third a rainbow and a vertical zap, and later ones a rainbow and a horizontal
                // zap.
                secondChancesBought++;

                if (secondChancesBought == 1) {
                    // If the next tier's booster is still locked for the player's next level, the
                    // count goes back down, so a locked rainbow keeps the next buy at the first
                    // price and tier.
                    var isRainbowLockedForSuperFtue = (m_boosterDatabase.BoosterIsLocked(BoosterType.RainbowBubble, SaveService.playerData.highestLevelCompletedIndex + 1));
                    if (isRainbowLockedForSuperFtue) {
                        secondChancesBought -= 1;
                    }
                } else if (secondChancesBought == 2) {
                    //give one more rainbow
                    RewardSystemService.Instance.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1), RewardSequenceType.SECONDCHANCE, "");
                    var isVerticalLockedForSuperFtue21a =  (m_boosterDatabase.BoosterIsLocked(BoosterType.VerticalZap, SaveService.playerData.highestLevelCompletedIndex + 1));
                    if (isVerticalLockedForSuperFtue21a) {
                        secondChancesBought -= 1;
                    }
                } else if (secondChancesBought == 3) {
                    //give one rainbow and one vertical
                    RewardSystemService.Instance.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1), RewardSequenceType.SECONDCHANCE, "");
                    RewardSystemService.Instance.UpdateInventory(new BoosterTouple(BoosterType.VerticalZap, 1), RewardSequenceType.SECONDCHANCE, "");
                    var isHorizontalLockedForSuperFtue1 =  (m_boosterDatabase.BoosterIsLocked(BoosterType.HorizontalZap, SaveService.playerData.highestLevelCompletedIndex + 1));
                    if (isHorizontalLockedForSuperFtue1) {
                        secondChancesBought -= 1;
                    }
                } else if (secondChancesBought >= 4) {
                    //give one rainbow and one horizontal
                    RewardSystemService.Instance.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1), RewardSequenceType.SECONDCHANCE, "");
                    RewardSystemService.Instance.UpdateInventory(new BoosterTouple(BoosterType.HorizontalZap, 1), RewardSequenceType.SECONDCHANCE, "");
                }
			}
			// Saves before resuming the shooter so coins and boosters are persisted first.
			SaveService.Save();
            bubbleShooter.SecondChance();
            UserLevelStats.secondChancesPurchased++;
		}
	}

	/// <summary>
	/// The freebie is single-use; once the saved flag is set, OpenSecondChancePopup no longer
	/// offers it.
	/// </summary>
	protected void OnSecondChancePopupFreebeeClicked()
	{
		LogIt.Log("OnSecondChanecPopupFreebeeClicked");
		CloseSecondChancePopup();
		SaveService.playerData.usedFreebeeSecondChance = true;
		SaveService.Save();
		bubbleShooter.SecondChance();
        UserLevelStats.secondChancesPurchased++;
	}

	/// <summary>
	/// Reaches the same coin store flow as a second chance buy without enough coins.
	/// </summary>
	public void OpenCoinStoreFromDeeplink()
	{
		if( SaveService == null )
		{
			LogIt.Error( this, "null SaveService" );
			return;
		}
        
		OpenCoinStorePopup();
    }

	void OpenCoinStorePopup()
    {
		m_coinStoreFlowController = new CoinStoreFlowController();
		m_coinStoreFlowController.StartFlow(m_iconDatabase);
	}

	/// <summary>
	/// Same flow as OpenCoinStorePopup, plus a request carrying the current coin count.
	/// </summary>
	void OpenCoinStoreNoHeartsPopup()
	{
		m_coinStoreFlowController = new CoinStoreFlowController();
		m_coinStoreFlowController.StartFlow(m_iconDatabase);
		Sony.IAM.Request("iam.shop.opened_noHearts", new Dictionary<string, string>{ { "coins", SaveService.playerData.GetCoins().ToString() } });
	}

	/// <summary>
	/// A positive override sets the shown quantity; otherwise it comes from the IAP table, and a
	/// result of 0 or less is logged but still shown.
	/// </summary>
	public void OpenCoinPurchaseSuccessPopup(string iapKey, int amountOverride = 0)
	{
		PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
		popup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;
		popup.CloseEvent += HandleCoinPurchaseSuccessCloseEvent;
        int quantity = 0;
        if (amountOverride > 0)
            quantity = amountOverride;
        else
        { 
            quantity = GameConstants.GetCoinQuantityForIap(iapKey);
            if (quantity <= 0)
            {
                LogIt.Error(this, "coinPurchaseQuantity " + quantity + " for " + iapKey);
            }
        }

        popup.quantity = quantity;
		popup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);
		popupService.OpenAndCloseOthers(popup);
	}

	void CloseCoinPurchaseSuccessPopup()
	{
		var popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
		popup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;
		popupService.ClosePopup(popup);
	}

	/// <summary>
	/// MoreBubbles, StarShower and SuperFill act as both rewards and pre-level boosters; any other
	/// type goes straight into the inventory by rewardAmount.
	/// </summary>
	public void OpenBoosterGrantedPopup(BoosterType rewardType, int rewardAmount)
	{
		var popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
		popup.CloseEvent -= CloseBoosterGrantedPopup;
		popup.CloseEvent += CloseBoosterGrantedPopup;
		popup.quantity = rewardAmount;
		popup.productIcon = m_iconDatabase.GetIcon(rewardType);
		popupService.OpenAndGoToFrontOfQueue(popup);

		if(rewardType == BoosterType.MoreBubbles || rewardType == BoosterType.StarShower || rewardType == BoosterType.SuperFill)
		{
			// A null or empty set is replaced with a new one, which is no longer the instance held
			// in prelevelBoosters.
			if (smurfShooter.prelevelBoosters is null || smurfShooter.prelevelBoosters.Count == 0) {
				smurfShooter.prelevelBoosters = new HashSet<BoosterType>();
				smurfShooter.starShowerAnimator = starShowerAnimator;
			}

			//These function as both reward boosters and pre level boosters
			//If there are no pre level boosters active, then add the type to
			//preleveboosters so that it's visualized on the gameplay HUD and the booster
			//collection count does not get incremented 
			if( smurfShooter.prelevelBoosters.Contains(rewardType) ) {
				SaveService.playerData.boosterInventory.Add(rewardType, 1);
			} else {
				smurfShooter.prelevelBoosters.Add(rewardType);
				SaveService.playerData.totalBoostersUsed++;
				IncrementUsedBooster(rewardType);
				if( rewardType == BoosterType.StarShower )
					UserLevelStats.boostersUsed_starShower = true;
				else if(rewardType == BoosterType.MoreBubbles)
					UserLevelStats.boostersUsed_extraBubbles = true;
			}

		}
		else
		{
			SaveService.playerData.boosterInventory.Add(rewardType, rewardAmount);
		}

	}
	
	/// <summary>
	/// Also clears the deeplink popup flag that OpenAdBoosterReward leaves set while a video plays.
	/// </summary>
	private void CloseBoosterGrantedPopup()
	{
		Sony.Deeplinks.deeplinkPopupOpen = false;
		var popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
		popup.CloseEvent -= CloseBoosterGrantedPopup;
		popupService.ClosePopup(popup);
	}

	/// <summary>
	/// After a coin purchase the second chance popup reopens.
	/// </summary>
	void HandleCoinPurchaseSuccessCloseEvent()
	{
		CloseCoinPurchaseSuccessPopup();
		OpenSecondChancePopup();
	}

    /// <summary>
    /// A video starts only with no pending reward and the placement ready; then the deeplink flag
    /// stays set until the granted popup closes, otherwise it is cleared here.
    /// </summary>
    public void OpenAdBoosterReward(BoosterType rewardType)
    {
		if(m_adRewardBoosterType == BoosterType.None)
		{
			if ( Sony.Advertising.IsPlacementReady( Sony.AdLocation.PRERANDOMBOOSTER ) )
			{
				m_adRewardBoosterType = rewardType;
				m_adRewardBoosterQuantity = 1;
				Sony.Advertising.PlayRewardedVideo( Sony.AdLocation.PRERANDOMBOOSTER, "randomBooster", AdBoosterRewardFinished );
				return;
			}
		}
		Sony.Deeplinks.deeplinkPopupOpen = false;
    }

    /// <summary>
    /// The pending type and quantity are reset either way, so another ad reward can start.
    /// </summary>
    public void AdBoosterRewardFinished(bool isViewed)
    {
		if(isViewed)
		{
			OpenBoosterGrantedPopup(m_adRewardBoosterType, m_adRewardBoosterQuantity);
		}
		m_adRewardBoosterType = BoosterType.None;
		m_adRewardBoosterQuantity = 0;
    }

    private ConfirmCancelPopup m_quitConfirmationPopup;
	/// <summary>
	/// Minimap levels show levels left out of 5, so levelIndex 1 shows 3; others warn of losing a
	/// heart and, when it applies, streak progress.
	/// </summary>
	protected virtual void OpenQuitConfirmationPopup() {
		if (isMinimapLevel) {
			var popup = popupService.GetPopup<MinimapLoseProgressWarningPopup>("MinimapLoseProgressWarningPopup");
            popup.SetNumberOfLevelsToGo(5 - (levelIndex + 1));
            m_quitConfirmationPopup = popup;
        } else {
            m_quitConfirmationPopup = popupService.GetPopup<LoseHeartWarningPopup>("LoseHeartWarningPopup");

            // The streak warning needs progress above zero, an event and a level that is not a
            // super or booster tutorial.
            bool isActiveStreakEventAvailable =
                SaveService.playerData.currentStreakProgress > 0 &&
                StreakEventsManager.GetActiveEvent() != null
                && FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, levelIndex) == false;

            // The cast holds because this branch has just assigned a LoseHeartWarningPopup.
            LoseHeartWarningPopup loseHeartsPopup = ((LoseHeartWarningPopup) m_quitConfirmationPopup);
            loseHeartsPopup.UpdateData(heartService.isUnlimitedHeartsActive, isActiveStreakEventAvailable);
        }

		m_quitConfirmationPopup.ConfirmEvent += OnQuitConfirmationConfirmClicked;
		m_quitConfirmationPopup.CancelEvent += OnQuitConfirmationCancelClicked;
		popupService.OpenAndGoToFrontOfQueue(m_quitConfirmationPopup);
	}

	/// <summary>
	/// Confirming costs a heart unless hearts are unlimited, and sets the loss and quit flags
	/// before the lose popup opens.
	/// </summary>
	void OnQuitConfirmationConfirmClicked() {
		StopLoopingSFX();
		if( !heartService.isUnlimitedHeartsActive ) {
			heartService.RemoveHeart();
			SaveService.Save(false);
			Sony.Analytics.Lives_Event( LifeEffector.LEVELQUIT, -1, string.Empty );
		}
		didTriggerGameLossPopup = true;
		didJustQuit = true;
		CloseQuitConfirmationPopup();
		if (isMinimapLevel) {
			OpenMinimapLosePopup();
		} else {
			OpenLosePopup();
		}
	}

	/// <summary>
	/// Cancelling goes back to the pause popup it came from.
	/// </summary>
	void OnQuitConfirmationCancelClicked() {
		CloseQuitConfirmationPopup();
		OpenPausePopup();
	}

	void CloseQuitConfirmationPopup() {
		m_quitConfirmationPopup.ConfirmEvent -= OnQuitConfirmationConfirmClicked;
		m_quitConfirmationPopup.CancelEvent -= OnQuitConfirmationCancelClicked;
		popupService.ClosePopup(m_quitConfirmationPopup);
	}

    FacebookLoginFlowController m_facebookLoginFlowController;
    /// <summary>
    /// Does nothing once loss is committed, so Lose cannot reopen it after a decline or quit.
    /// </summary>
    protected virtual void OpenSecondChancePopup() {
        if (didTriggerGameLossPopup) {
            return;
        }


        // The ad option needs the placement ready, fewer than 1000 coins and no IAP history: 1200
        // coins, or any past purchase, removes it.
        bool isAdSecondChanceAvailable = Sony.Advertising.IsPlacementReady(Sony.AdLocation.SECONDCHANCE);
        isAdSecondChanceAvailable = SaveService.playerData.GetCoins() >= 1000 ? false : isAdSecondChanceAvailable;
        isAdSecondChanceAvailable = SaveService.playerData.iapPurchaseHistory.Count != 0 ? false : isAdSecondChanceAvailable;
        
        SmurfSecondChancePopup popup = popupService.GetPopup<SmurfSecondChancePopup>("SecondChancePopup");

        popup.WatchAdEvent -= OnSecondChancePopupWatchAdClicked;
        popup.ConfirmEvent -= OnSecondChancePopupBuyClicked;
        popup.FreebeeEvent -= OnSecondChancePopupFreebeeClicked;
        popup.CancelEvent -= OnSecondChancePopupCloseClicked;
        popup.WatchAdEvent += OnSecondChancePopupWatchAdClicked;
        popup.ConfirmEvent += OnSecondChancePopupBuyClicked;
        popup.FreebeeEvent += OnSecondChancePopupFreebeeClicked;
        popup.CancelEvent += OnSecondChancePopupCloseClicked;

        // All three buttons start hidden, and the checks below show the ones that apply.
        popup.HideConfirmButton();
		popup.HideFreebee();
		popup.HideWatchAd();

        popup.Init(secondChanceCoinCost,
            secondChanceSaleCoinCost,
            secondChancesBought,
            m_boosterDatabase,
            levelIndex,
            isAdSecondChanceAvailable);

        // The first view marks the tutorial as seen and leaves it up; later views dismiss it at
        // once; this flag is saved by a later Save.
        if (!SaveService.playerData.seenFTUESecondChance) {
            SaveService.playerData.seenFTUESecondChance = true;
        } else {
            popup.OnFTUEClicked();
        }

		// While the freebie is unused it is shown with tutorial text and takes the place of the ad
		// option.
		if(SaveService.playerData.usedFreebeeSecondChance)
		{
			popup.OnFTUEClicked();//triggered only for the first view
		} else
		{
			popup.ShowFreebee();
			isAdSecondChanceAvailable = false;//no ad option if free second chance available
			popup.FTUEName.text = Frameworks.Localization.Localization.GetText("CharacterPapa");
            popup.FTUEText.text = Frameworks.Localization.Localization.GetText("FTUE_second_chance_hard_level");

		}

        popupService.OpenAndCloseOthers(popup);

        // Ad offered: the watch-ad button shows and the video callback is bound; otherwise the buy
        // button shows.
        if (isAdSecondChanceAvailable) {
            popup.ShowWatchAd();
            rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatchedForSecondChance;
            rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatchedForSecondChance;
        } else {
            popup.ShowConfimButton();
        }
    }

	protected void OnSecondChancePopupWatchAdClicked()
	{
		rewardedVideoAttachment.WatchAd();
	}

	/// <summary>
	/// Declining costs a heart unless unlimited; a failed removal is logged and the loss flow still
	/// goes on.
	/// </summary>
	protected void OnSecondChancePopupCloseClicked() {
        CloseSecondChancePopup();

        if( !heartService.isUnlimitedHeartsActive ) {
			bool didRemove = heartService.RemoveHeart();
			Sony.Analytics.Lives_Event( LifeEffector.LEVELLOST, -1, string.Empty );

			if( !didRemove ) {
				LogIt.Error( this, "Why are we trying to remove a heart the player doesn't have?" );
			}
		}
        didTriggerGameLossPopup = true;
		SaveService.Save();
		if (isMinimapLevel) {
            OpenMinimapLosePopup();
            return;
        }
        
        OpenLosePopup();
    }

	/// <summary>
	/// Each open makes a new login controller; with an ad ready, the rewarded video is attached to
	/// the popup.
	/// </summary>
	protected virtual void OpenNoHeartsPopup() {
        NoHeartsPopup popup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
        
        m_facebookLoginFlowController = new FacebookLoginFlowController();
        popup.FacebookButtonClickedEvent += OnFacebookConnectConfirmClicked_NoHeartsPopup;
        popup.CancelEvent += HandleNoHeartsPopupCancelEvent;
        popup.ConfirmEvent += HandleNoHeartsPopupConfirmEvent;

        popup.prettyHeartTimerDelegate = GetPrettyHeartTimerString;
		popup.EarnedFacebookIncent = SaveService.playerData.earnedFacebookIncent;
		popupService.OpenAndGoToFrontOfQueue(popup);

		//Post Game Refill Hearts - Send An Ad
		bool isAdReady = Sony.Advertising.IsPlacementReady(Sony.AdLocation.OUTOFHEARTS);
		if(isAdReady) 
		{
			// A missing attachment is logged after the popup has already opened, and no ad is
			// attached.
			if (rewardedVideoAttachment == null) {
				LogIt.Error(this, "null rewardedVideoAttachment");
				return;
			}

			UserLevelStats.wasOfferedFreeHeart = true;
			rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatchedForHearts;
			rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatchedForHearts;
			rewardedVideoAttachment.Attach(popup.attachPoint, Sony.AdLocation.OUTOFHEARTS, "HEART", false);
		}
	}

	/// <summary>
	/// Set by a completed video so the next confirm or buy skips the coin check and charge; those
	/// paths clear it.
	/// </summary>
	bool isRewardingFreeItem = false;
	/// <summary>
	/// A finished video grants one heart through the confirm path.
	/// </summary>
	private void HandleRewardedVideoWatchedForHearts(bool didCompleteVideo) {
		if (didCompleteVideo) {
			isRewardingFreeItem = true;
			HandleNoHeartsPopupConfirmEvent();
        }
	}
	
	/// <summary>
	/// A finished video grants the second chance through the buy path at no cost.
	/// </summary>
	private void HandleRewardedVideoWatchedForSecondChance(bool didCompleteVideo) {
		if (didCompleteVideo) {
			isRewardingFreeItem = true;
			OnSecondChancePopupBuyClicked();
        }
	}

	private void HandleNoHeartsPopupCancelEvent() {
        CloseNoHeartsPopup();
        OpenLosePopup();
    }

    /// <summary>
    /// The popup ignores input while the login flow runs.
    /// </summary>
    void OnFacebookConnectConfirmClicked_NoHeartsPopup()
    {
        NoHeartsPopup popup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
        popup.interactable = false;
        FacebookLoginFlowStart_NoHeartsPopup();
    }

    void FacebookLoginFlowStart_NoHeartsPopup()
    {
        m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowFinished_NoHeartsPopup;
        m_facebookLoginFlowController.StartFlow();
    }

    /// <summary>
    /// On success the active scene reloads; on failure the popup becomes usable again.
    /// </summary>
    void OnFacebookLoginFlowFinished_NoHeartsPopup(FacebookLoginFlowController controller)
    {
        FacebookLoginFlowEnd_NoHeartsPopup();
        NoHeartsPopup popup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
        popup.interactable = true;

        if (controller.isFacebookLoginSuccessful)
        {
            CloseNoHeartsPopup();
            string levelIdentifier = SceneManager.GetActiveScene().name;
            LoadingScreen.LoadLevel(levelIdentifier);
        }
    }

    void FacebookLoginFlowEnd_NoHeartsPopup()
    {
        m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowFinished_NoHeartsPopup;
    }

    /// <summary>
    /// Detaches the video so no later completion grants a heart after the popup is gone.
    /// </summary>
    private void CloseNoHeartsPopup() {
        NoHeartsPopup popup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
        popup.FacebookButtonClickedEvent -= OnFacebookConnectConfirmClicked_NoHeartsPopup;
        popup.CancelEvent -= HandleNoHeartsPopupCancelEvent;
        popup.ConfirmEvent -= HandleNoHeartsPopupConfirmEvent;

		if(rewardedVideoAttachment != null) {
			rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatchedForHearts;
			rewardedVideoAttachment.Detach();
		}

        popup.prettyHeartTimerDelegate = null;
        popupService.ClosePopup(popup);
    }

    /// <summary>
    /// Refill costs HEART_COST coins unless a video was watched; a video adds one heart, a purchase
    /// fills them all, and both then replay the level.
    /// </summary>
    private void HandleNoHeartsPopupConfirmEvent() {
        if (SmurfInventory.coinCount < m_refillHeartCoinPrice && !isRewardingFreeItem) {
            OpenCoinStoreNoHeartsPopup();
            return;
        }
        
        CloseNoHeartsPopup();
        if (isRewardingFreeItem)
        {
        	heartService.AddHeart();
        	Sony.Analytics.Lives_Event( LifeEffector.VIDEO, -1, string.Empty );
        	isRewardingFreeItem = false;
        }
        else
        {
        	heartService.FillHearts();
        	Sony.Analytics.Lives_Event( LifeEffector.PURCHASED, -1, string.Empty );
        	SmurfInventory.RemoveCoins( m_refillHeartCoinPrice, CoinEffector.BUYHEARTS );
        }
        SaveService.Save(false);
        Replay();
        return;
    }

	/// <summary>
	/// Read from game constants on every access, so a changed constant applies at once.
	/// </summary>
	private int m_refillHeartCoinPrice => GameConstants.GetInt("HEART_COST");

	/// <summary>
	/// "MAX" is shown when no next-heart time exists.
	/// </summary>
	string GetPrettyHeartTimerString() {
		if (heartService.timeUntilNextHeart != null) {
			return heartService.timeUntilNextHeart.Value.ToPrettyString();		
		}
		return "MAX";
	}
    
	/// <summary>
	/// Called from the buy, freebie and decline paths, so the hefty quit request goes out on each
	/// of them.
	/// </summary>
	protected virtual void CloseSecondChancePopup() {
		if (popupService == null) {
			LogIt.Error(this, "CloseSecondChancePopup has a null popupService");
			return;
		}

        SmurfSecondChancePopup popup = popupService.GetPopup<SmurfSecondChancePopup>("SecondChancePopup");
        if( popup == null ) {
            LogIt.Error(this, "CloseSecondChancePopup received a null popup");
            return;
        }

        popup.WatchAdEvent -= OnSecondChancePopupWatchAdClicked;
        popup.ConfirmEvent -= OnSecondChancePopupBuyClicked;
		popup.FreebeeEvent -= OnSecondChancePopupFreebeeClicked;
        popup.CancelEvent -= OnSecondChancePopupCloseClicked;

		if (rewardedVideoAttachment == null) {
			LogIt.Error(this, "null rewardedVideoAttachment");
		} else {
			rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatchedForSecondChance;
		}
        popupService.ClosePopup(popup);
        
        if (isInfinityLevel) {
            Sony.IAM.Request("iam.heftyLevelFailQuit");
        }
    }
	
	/// <summary>
	/// Closing it only closes it; nothing else follows.
	/// </summary>
	public void OpenPurchaseFailedPopup()
	{
		ExtraClosePopup popup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
		popup.CloseEvent -= HandleFailPopupCloseEvent;
		popup.CloseEvent += HandleFailPopupCloseEvent;
		popupService.OpenAndCloseOthers(popup);
    }
	
	private void HandleFailPopupCloseEvent()
	{
		ClosePurchaseFailedPopup();
    }
	
	private void ClosePurchaseFailedPopup() {
		ExtraClosePopup popup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
		popup.CloseEvent -= HandleFailPopupCloseEvent;
		popupService.ClosePopup(popup);
    }
    
    /// <summary>
    /// The sale key comes from purchases so far: 0 or less uses SALE_1, 1 uses SALE_2, 2 uses
    /// SALE_3 and 3 or more SALE_4; a failed lookup returns whatever TryGetInt wrote to the out
    /// value.
    /// </summary>
    private int secondChanceSaleCoinCost {
		get {
			int costForNextPopup = 0;
			if( secondChancesBought <= 0 ) {
				if(GameConstants.TryGetInt("SECOND_CHANCE_COST_SALE_1", out costForNextPopup) ) {
					return costForNextPopup;
				}
			} else if( secondChancesBought == 1 ) {
				if(GameConstants.TryGetInt("SECOND_CHANCE_COST_SALE_2", out costForNextPopup) ) {
					return costForNextPopup;
				}
			} else if( secondChancesBought == 2 ) {
				if(GameConstants.TryGetInt("SECOND_CHANCE_COST_SALE_3", out costForNextPopup) ) {
					return costForNextPopup;
				}
			} else {
				if(GameConstants.TryGetInt("SECOND_CHANCE_COST_SALE_4", out costForNextPopup) ) {
					return costForNextPopup;
				}
			}
			return costForNextPopup;
		}
	}
	
    /// <summary>
    /// Same tiers as the sale price with the normal cost keys; the buy handler uses this price when
    /// the sale price is not above zero.
    /// </summary>
    private int secondChanceCoinCost {
		get {
			int costForNextPopup = 0;
			if( secondChancesBought <= 0 ) {
				if(GameConstants.TryGetInt("SECOND_CHANCE_COST_1", out costForNextPopup) ) {
					return costForNextPopup;
				}
			} else if( secondChancesBought == 1 ) {
				if(GameConstants.TryGetInt("SECOND_CHANCE_COST_2", out costForNextPopup) ) {
					return costForNextPopup;
				}
			} else if( secondChancesBought == 2 ) {
				if(GameConstants.TryGetInt("SECOND_CHANCE_COST_3", out costForNextPopup) ) {
					return costForNextPopup;
				}
			} else {
				if(GameConstants.TryGetInt("SECOND_CHANCE_COST_4", out costForNextPopup) ) {
					return costForNextPopup;
				}
			}
			return costForNextPopup;
		}
	}

    /// <summary>
    /// Reset to 0 each time InitializeBubbleShooter creates a shooter.
    /// </summary>
    private int secondChancesBought = 0;

    /// <summary>
    /// Resets the retry count, starts the scene load and starts timing it.
    /// </summary>
    private void GoToCollectionScene() {
		UserLevelStats.retryAmount = 0;
		LoadingScreen.LoadLevel(m_collectionSceneName);
		Sony.Analytics.BeginTrackLoadTime( LoadTimeTrackType.GAME_COLLECTION );
	}

	private void GoToSmurfsMiniMapScene() {
		LoadingScreen.LoadLevel(m_minimapSceneName);
		Sony.Analytics.BeginTrackLoadTime( LoadTimeTrackType.GAME_MINIMAP );
	}

    /// <summary>
    /// Shooting is turned off first so no shot fires while the scene loads.
    /// </summary>
    protected override void GoToWorldMap() {
        bubbleShooter.BubbleLauncher.shootingEnabled = false;

        if( isMinimapLevel == true ) {
            GoToSmurfsMiniMapScene();
        } else {
            GoToCollectionScene();
        }
    }

    /// <summary>
    /// Boss game modes use the boss prefab and others the default one; a null lData leaves the
    /// current shooter in place.
    /// </summary>
    protected override QuameVio.BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData) {
        
        var currentLevelData = lData;
        if (currentLevelData != null) {
            LogIt.Log("currentLevelData.gameMode: " + currentLevelData.GameMode);
            bool isBossLevel =
                currentLevelData.GameMode == GameMode.BossOnly.ToString() ||
                currentLevelData.GameMode == GameMode.BossWithNpc.ToString();
            if (isBossLevel) {
                bubbleShooter = Instantiate<BossBubbleShooter>(m_bossBubbleShooterPrefab);
            } else {
                bubbleShooter = Instantiate<QuameVio.BubbleShooter.BubbleShooter>(bubbleShooterPrefab);
            }
            // Announced before Init and Load, so listeners get it before the level loads.
            AnnounceBubbleShooterInstantiated(bubbleShooter);
            bubbleShooter.Init();
            bubbleShooter.Load(currentLevelData, levelIndex, false);
            if (FtueManager.Instance != null) {
                FtueManager.Instance.SetBubbleShooter(bubbleShooter);
            }
        }

		// Records the starting bubble count and resets bought chances for this shooter.
		UserLevelStats.bubblesRemaining = bubbleShooter.BubbleQueue.bubbleCount;
		secondChancesBought = 0;
        return bubbleShooter;
    }

    /// <summary>
    /// Minimap replays go back through the minimap; other levels set the replay flag so the
    /// reloaded Init skips the level info popup.
    /// </summary>
    protected override void Replay() {
        if( isMinimapLevel == true ) {
            GoToSmurfsMiniMapScene();
        } else {
			BaseGameInitializer.SetLevelConfiguration( "replayLevel", true );
			LogIt.Log("Want to make this not reload the scene.");
            Sony.Analytics.BeginTrackLoadTime( LoadTimeTrackType.GAME_GAME );
           	base.Replay();
		}
    }

    /// <summary>
    /// Casts the shooter on each call instead of using smurfShooter.
    /// </summary>
    void IncrementUsedBooster(BoosterType type)
    {
        SmurfsBubbleShooter smurfShooter = bubbleShooter as SmurfsBubbleShooter;
        smurfShooter.IncrementUsedBooster(type);
    }

    void StopLoopingSFX() {
        SmurfsBubbleShooter smurfShooter = bubbleShooter as SmurfsBubbleShooter;
        smurfShooter.StopSuperLoopSfx();
    }

    /// <summary>
    /// The popup opens in the IAM request callback, whatever didShow is; the loss is recorded at
    /// once.
    /// </summary>
    protected virtual void OpenMinimapLosePopup() {
        bubbleShooter.InputEnabled = false;

		SmurfMinimapLosePopup popup = popupService.GetPopup<SmurfMinimapLosePopup>("SmurfMinimapLosePopup");
		
		popup.ConfirmEvent += OnMinimapLosePopupReplayClicked;
		popup.CancelEvent += OnMinimapLosePopupQuitClicked;
        // The request key is "iam.game.levelQuit" after a confirmed quit and
        // "iam.game.levelFail_retry" otherwise.
        string levelFailIam = (!didJustQuit) ? "iam.game.levelFail_retry" : "iam.game.levelQuit";
        Sony.IAM.Request(levelFailIam, new Dictionary<string, string> { 
            { "levelNumber", (levelIndex+1).ToString() },
            { "amount", (SaveService.playerData.currentLevelAttempts + 1).ToString() }
        },
        (bool didShow) => {
        	popupService.OpenAndCloseOthers(popup);
        });

		QuameVio.MinimapEvent.MinimapEventManager.Instance.RecordLevelLoss();
    }

    /// <summary>
    /// Both minimap buttons leave to the minimap; only replay reports the outcome as retried.
    /// </summary>
    private void OnMinimapLosePopupQuitClicked() {
        Sony.Advertising.PlayInterstitial(1);

        CloseMinimapLosePopup();
        GoToWorldMap();
		HandleEndLevelTracking(didJustQuit ? LevelOutcome.QUIT :LevelOutcome.LOST );
    }

    private void OnMinimapLosePopupReplayClicked() {
        Sony.Advertising.PlayInterstitial(1);

        CloseMinimapLosePopup();
        GoToWorldMap();
		HandleEndLevelTracking(didJustQuit ? LevelOutcome.QUIT :LevelOutcome.LOST , true );
    }

	
	/// <summary>
	/// Fetched by the same name as its base type, which is enough to remove the handlers.
	/// </summary>
	private void CloseMinimapLosePopup() {
		var popup = popupService.GetPopup<ConfirmCancelPopup>("SmurfMinimapLosePopup");
		popup.ConfirmEvent -= OnMinimapLosePopupReplayClicked;
		popup.CancelEvent -= OnMinimapLosePopupQuitClicked;
		popupService.ClosePopup(popup);
	}

    /// <summary>
    /// The streak is shown only while active; the heart service is cast to the concrete
    /// HeartService, and any other type gives null.
    /// </summary>
    private void OpenLosePopup() {
		SmurfsLosePopup popup = popupService.GetPopup<SmurfsLosePopup>("SmurfsLosePopup");

		int streakProgress = 0;
		bool isStreakEventActive = false;
		var currentActiveStreakEvent = StreakEventsManager.GetActiveEvent();
		bool isActiveStreakEventAvailable =
			currentActiveStreakEvent != null
			&& currentActiveStreakEvent.Value.TimeRemaining != null
			&& currentActiveStreakEvent.Value.TimeRemaining.Value.TotalSeconds > 0;

		if (isActiveStreakEventAvailable) {
			streakProgress = SaveService.playerData.currentStreakProgress;
			isStreakEventActive = true;
		}

		popup.levelIndex = levelIndex;
		popup.UpdateLevelInfoPopupData(streakProgress, isStreakEventActive, heartService as QuameVio.ExampleProject.HeartService);

		popup.PlayEvent += OnLosePopupReplayClicked;
		popup.CancelEvent += OnLosePopupQuitClicked;
		popup.HeartCounterClickedEvent += OnLosePopupHeartCounterClicked;
        // Rebinds the booster helper and its ad flag accessors to this popup.
        m_boosterHelper.BindTo(
			popup,
            "SmurfsLosePopup",
			popupService,
		    m_boosterDatabase,
            m_iconDatabase);

		m_boosterHelper.doGetAdBoosterAwarded = () => { 
			return popup.hasGrantedAdBooster;
		};
		
		m_boosterHelper.doSetAdBoosterAwarded = (isAwarded) => { 
			popup.hasGrantedAdBooster = isAwarded;
		};

        popupService.OpenAndCloseOthers(popup);
    }

    private void OnLosePopupQuitClicked() {
  		Sony.Advertising.PlayInterstitial(1);
		CloseLosePopup();
		GoToWorldMap();
		HandleEndLevelTracking(didJustQuit ? LevelOutcome.QUIT : LevelOutcome.LOST );
    }

    /// <summary>
    /// Replay needs a heart; with none, the no-hearts popup opens instead.
    /// </summary>
    private void OnLosePopupReplayClicked(int levelIgnored) {
		Sony.Advertising.PlayInterstitial(1);

        CloseLosePopup();
        if (heartService.heartsRemaining > 0) {
            Replay();
			HandleEndLevelTracking(didJustQuit ? LevelOutcome.QUIT : LevelOutcome.LOST , true);
        } else {
            OpenNoHeartsPopup();
        }
    }
	
	/// <summary>
	/// The heart counter leads to the same refill popup.
	/// </summary>
	private void OnLosePopupHeartCounterClicked()
	{
		CloseLosePopup();
		OpenNoHeartsPopup();
	}

    private void CloseLosePopup() {
		SmurfsLosePopup popup = popupService.GetPopup<SmurfsLosePopup>("SmurfsLosePopup");
		popup.PlayEvent -= OnLosePopupReplayClicked;
		popup.CancelEvent -= OnLosePopupQuitClicked;
		popup.HeartCounterClickedEvent -= OnLosePopupHeartCounterClicked;

		m_boosterHelper.UnbindFrom(popup);

        popupService.ClosePopup(popup);
    }

    /// <summary>
    /// Puts every used booster count back in the inventory, saving only if there was at least one
    /// entry.
    /// </summary>
    protected virtual void RefundBoosters() {
        var smurfsBubbleShooter = bubbleShooter as SmurfsBubbleShooter;
        if (smurfsBubbleShooter == null) {
            return;
        }

        bool didRefundAnything = false;
        foreach(var entry in smurfsBubbleShooter.usedBoosters) {

            didRefundAnything = true;
            SaveService.playerData.boosterInventory.Add(entry.Key, entry.Value);
        }

        if(didRefundAnything) {
            SaveService.Save();
        }
    }

    /// <summary>
    /// Reverses RefundBoosters for the same counts, used when the player returns before taking a
    /// shot.
    /// </summary>
    private void DeductRefundedBoosters() {
        var smurfsBubbleShooter = bubbleShooter as SmurfsBubbleShooter;
        if (smurfsBubbleShooter == null) {
            return;
        }

        bool didRefundAnything = false;
        foreach(var entry in smurfsBubbleShooter.usedBoosters) {
            didRefundAnything = true;
            SaveService.playerData.boosterInventory.Remove(entry.Key, entry.Value);
        }

        if(didRefundAnything) {
            SaveService.Save();
        }
    }

    /// <summary>
    /// Escape pauses only when no popup is moving, nothing is loading and the HUD is on.
    /// </summary>
    protected override void Update() {
        base.Update();
        
        if( Input.GetKeyUp(KeyCode.Escape) && !popupService.isTransitioning && !LoadingScreen.isLoading ) {
            if (gameplayHud != null && gameplayHud.isOn) {
                Pause();
            }
        }
    }

    /// <summary>
    /// Quitting, losing focus and pausing all go through ApplicationPause; losing focus counts as a
    /// pause.
    /// </summary>
    void OnApplicationQuit() {
        ApplicationPause( true );
    }

    void OnApplicationFocus(bool hasFocus) {
        ApplicationPause( !hasFocus );
    }
    
    void OnApplicationPause(bool paused) {
        ApplicationPause( paused );
    }

    /// <summary>
    /// Leaving the app mid-level counts as a loss until the player returns, then the heart and
    /// minimap state are restored.
    /// </summary>
    protected virtual void ApplicationPause( bool paused ) {
		if(!bubbleShooter)
	        return;

        // The popped-bubbles quest is sent on every pause, even for won or finished levels.
        if ( paused == true ) {
            smurfShooter.TriggerNewBubblesPoppedQuest();
        }

        //if we're not in game, we should never remove lives
        if (bubbleShooter.IsGameWon()) {
            return;
        }

		if (didTriggerGameLossPopup) {
			return;
		}

        if (levelIndex == -1) {
            return;
        }

        if ( paused == true ) {
			// didDeductLife stops a second heart being taken when pause and focus loss both fire,
			// and it is set even with unlimited hearts.
			if (heartService != null && heartService.heartsRemaining > 0 && !didDeductLife) {
				if( !heartService.isUnlimitedHeartsActive ) {
					bool didRemove = heartService.RemoveHeart();
                	didDeductLife = true;
                    
                    if( !didRemove ) {
                        LogIt.Error(this, "Why are we trying to remove a heart the player doesn't have?");
                    }
				}
                
                didDeductLife = true;
                var shot = bubbleShooter.BubbleLauncher.lastBubbleShot;
                // With no bubble shot yet, used boosters are refunded as if the level had not
                // started.
                if ( shot == null ) {
                    RefundBoosters();
                }
				if (isMinimapLevel)
					QuameVio.MinimapEvent.MinimapEventManager.Instance.RecordLevelLoss();
			}
        } else {
			// Resuming adds the heart back unless unlimited and, if still no shot was taken, takes
			// back the refunded boosters.
			if (didDeductLife) {
                if( !heartService.isUnlimitedHeartsActive ) {
                    heartService.AddHeart();                
                }
						
					 didDeductLife = false;
				if (isMinimapLevel)
					QuameVio.MinimapEvent.MinimapEventManager.Instance.ResetLevelWinStatus();

                var shot = bubbleShooter.BubbleLauncher.lastBubbleShot;
                if ( shot == null ) {
                    DeductRefundedBoosters();
                } 
			}
        }
        // Saves after every call that gets past the early returns.
        SaveService.Save( false );
	}

    protected override void Pause() {
		OpenPausePopup();
    }

	/// <summary>
	/// Opens only with no visible popup, no transition and at least one turn played, and pauses the
	/// shooter first.
	/// </summary>
	private void OpenPausePopup() {
		if (popupService.activePopup != null && popupService.activePopup.isOn) {
			return;
		}
		if (popupService.isTransitioning) {
			return;
		}

		if( bubbleShooter.TurnCount == 0 ) {
			return;
		}

		bubbleShooter.Pause();

		var popup = popupService.GetPopup<QuameVio.ExampleProject.PausePopup>("PausePopup");
		popup.levelIndex = levelIndex;
		// Toggles show on when the volume is above zero.
		popup.SetSfxToggleValue(AudioManager.instance.sfxVolume > 0 ? true : false);
		popup.SetBgmToggleValue(AudioManager.instance.bgmVolume > 0 ? true : false);
		popup.SfxToggleEvent -= OnPausePopupSfxToggled;
		popup.BgmToggleEvent -= OnPausePopupBgmToggled;
		popup.QuitEvent -= OnPausePopupQuitClicked;
		popup.CloseEvent -= OnPausePopupCloseClicked;
		popup.SfxToggleEvent += OnPausePopupSfxToggled;
		popup.BgmToggleEvent += OnPausePopupBgmToggled;
		popup.QuitEvent += OnPausePopupQuitClicked;
		popup.CloseEvent += OnPausePopupCloseClicked;

        popupService.OpenAndCloseOthers(popup);
	}

	private void OnPausePopupCloseClicked() {
		ClosePausePopup();
	}

	/// <summary>
	/// On sets full volume and off sets 0.
	/// </summary>
	private void OnPausePopupSfxToggled(bool isOn) {
        AudioManager.instance.SetSoundEffectsVolume( !isOn ? 0.0f : 1.0f );
	}

	private void OnPausePopupBgmToggled(bool isOn) {
        AudioManager.instance.SetBackgroundMusicVolume( !isOn ? 0.0f : 1.0f );
	}

	/// <summary>
	/// After a shot, quitting needs confirmation and costs a heart; before one, boosters are
	/// refunded and the player leaves at no cost.
	/// </summary>
	private void OnPausePopupQuitClicked() {
		ClosePausePopup();
		if (bubbleShooter.BubbleLauncher.lastBubbleShot != null) {
			OpenQuitConfirmationPopup();
		} else {
            StopLoopingSFX();
            RefundBoosters();
            GoToWorldMap();
		}
	}

	/// <summary>
	/// Swapping and shooting are turned back on before the shooter resumes.
	/// </summary>
	private void ClosePausePopup() {
		var popup = popupService.GetPopup<QuameVio.ExampleProject.PausePopup>("PausePopup");
		popup.SfxToggleEvent -= OnPausePopupSfxToggled;
		popup.BgmToggleEvent -= OnPausePopupBgmToggled;
		popup.QuitEvent -= OnPausePopupQuitClicked;
		popup.CloseEvent -= OnPausePopupCloseClicked;

        bubbleShooter.BubbleQueue.swappingEnabled = true;
        bubbleShooter.BubbleLauncher.shootingEnabled = true;

        bubbleShooter.Resume();
		popupService.ClosePopup(popup);
	}

/// <summary>
/// Order: decoration (skipped if a location also unlocks), boss beaten, the minimap tally, seasonal
/// progress, streak, then the tally; hefty levels show the tally first and the leaderboard next.
/// Each step returns after opening, and its close handler re-enters here.
/// </summary>
private void OpenNextVictoryPopup() {
		// check and show decoration unlocked immediatly after level win. Before smurf berry and bonus shot popups
		if (!m_hasShownUnlockedDecorationSequence) {
			var decorData = m_smurfDatabase.GetDecorationUnlockedAtLevel(levelIndex);
			CollectionLocationData locationData;
			bool isLocationUnlocked = m_locationDatabase.TryGetLocationUnlockedAtLevelIndex(levelIndex, out locationData);
			if (decorData != null && !isLocationUnlocked) {
				m_hasShownUnlockedDecorationSequence = true;
				PlayUnlockedDecorationSequence(decorData);
				return;
			}
		}

		// show Boss beaten popup
		bool isBossLevel =
			m_levelData.GameMode == GameMode.BossOnly.ToString()
			|| m_levelData.GameMode == GameMode.BossWithNpc.ToString();
		if (isBossLevel && !m_hasShownBossBeatenPopup) {
			m_hasShownBossBeatenPopup = true;
			OpenBossBeatenPopup();
			return;
		}

		//show minimap or normal levels's mission completed popup
		if (isMinimapLevel) {
			OpenMissionTallyScreen();
			return;
		}
		
		// show seasonal event once level's reward and decoration are shown so that
		// they don't appear all at once
		var currentSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();
		// Any current seasonal state shows the popup once, whether or not this level changed
		// progress.
		bool isCurrentlyInSeasonalEvent = currentSeasonalEvent != null;
		if (isCurrentlyInSeasonalEvent && !m_hasShownLevelsChallengeVictoryPopup) {
            m_hasShownLevelsChallengeVictoryPopup = true;
            OpenSeasonalEventProgressPopup(currentSeasonalEvent);
			return;
		}
		
		//show the streak event popup
		if (StreakEventsManager.GetActiveEvent().HasValue && !m_hasShownStreakEventPopup) {
			m_hasShownStreakEventPopup = true;
            OpenStreakEventPopup();
			return; 
		}

		// The tally flag matters only for hefty levels, where the second pass opens the
		// leaderboard.
		if (isInfinityLevel) {
            if (!m_hasShownTallyPopup) {
			    m_hasShownTallyPopup = true;
                OpenMissionTallyScreen();
            } else {
                OpenHeftysLeaderboardPopup();
            }
		}
		else{
			OpenMissionTallyScreen();
		}
	}

	/// <summary>
	/// A win rate of 20 or less uses DIFFICULTY_2, 21 to 49 DIFFICULTY_1 and above that
	/// DIFFICULTY_0, so 35 uses DIFFICULTY_1; the shots bonus is bubbles left times the multiplier,
	/// such as 4 bubbles at 5 giving 20.
	/// </summary>
	private void ComputeBerryBonus(
		int levelSuccessChances, out int levelBerryBonus, out int shotsRemainingBerryBonus) {
		int levelBonus = GameConstants.GetInt("DIFFICULTY_0_SMURFBERRY_BONUS");
		if (levelSuccessChances <= 20) {
			levelBonus = GameConstants.GetInt("DIFFICULTY_2_SMURFBERRY_BONUS");
		} else if (levelSuccessChances <= 49) {
			levelBonus = GameConstants.GetInt("DIFFICULTY_1_SMURFBERRY_BONUS");
		}

		levelBerryBonus = levelBonus;
		shotsRemainingBerryBonus = smurfShooter.BubbleQueue.bubbleCount * GameConstants.GetInt("BUBBLE_BONUS_SMURFBERRY_MULTIPLIER");
	}

	/// <summary>
	/// Same win-rate tiers as the berry bonus, applied to score.
	/// </summary>
	private float GetScoreMultiplier(int levelSuccessChances) {
		float multiplier = GameConstants.GetFloat("DIFFICULTY_0_SCORE_MULTIPLIER");
		if (levelSuccessChances <= 20) {
			multiplier = GameConstants.GetFloat("DIFFICULTY_2_SCORE_MULTIPLIER");
		}
		else
		if (levelSuccessChances <= 49) {
			multiplier = GameConstants.GetFloat("DIFFICULTY_1_SCORE_MULTIPLIER");
		}

		return multiplier;
	}

	/// <summary>
	/// Weighted sum of bubbles removed, items rescued and bubbles left, times the multiplier and
	/// rounded up: 1001 at 1.5 gives 1501.5, so 1502.
	/// </summary>
	private int ComputeTotalScore(int levelSuccessChances) {
		int score = 0;
		
		float multiplier = GetScoreMultiplier(levelSuccessChances);

		score += UserLevelStats.bubblesRemoved * GameConstants.GetInt("BUBBLES_REMOVED_SCORE_MULTIPLIER");
		score += UserLevelStats.collectedItems * GameConstants.GetInt("ITEM_RESCUE_SCORE_MULTIPLIER");
		score += smurfShooter.BubbleQueue.bubbleCount * GameConstants.GetInt("BUBBLES_REMAINING_SCORE_MULTIPLIER");

		score = Mathf.CeilToInt(score * multiplier);
		return score;
	}

	/// <summary>
	/// Sends the current score, multiplier and berries with the outcome; it runs on wins and on
	/// lose-popup exits alike.
	/// </summary>
	private void HandleEndLevelTracking(LevelOutcome levelOutcome, bool retried = false) {
		UserLevelStats.totalScore = ComputeTotalScore(m_levelData.targetWinRate);
		UserLevelStats.difficultyBonus = GetScoreMultiplier(m_levelData.targetWinRate);
		int levelBerryBonus;
		int shotsRemainingBerryBonus;
		
		ComputeBerryBonus(
			m_levelData.targetWinRate,
			out levelBerryBonus,
			out shotsRemainingBerryBonus);

		UserLevelStats.smurfberriesWon = shotsRemainingBerryBonus + levelBerryBonus;
		UserLevelStats.FinishTracking(levelOutcome, retried);
	}

	/// <summary>
	/// Each flag lets its victory chain step run once; none is cleared here.
	/// </summary>
	private bool m_hasShownBossBeatenPopup = false;
	private bool m_hasShownLevelsChallengeVictoryPopup = false;
	private bool m_hasShownStreakEventPopup = false;
	private bool m_hasShownTallyPopup = false;
	private bool m_hasShownUnlockedDecorationSequence = false;
}
}
