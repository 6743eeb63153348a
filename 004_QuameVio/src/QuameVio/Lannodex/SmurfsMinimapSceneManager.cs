/*
 * Runs the minimap event scene: it starts music, plays the intro, sets the level nodes and avatar
 * from the stored progress and last level result, and opens levels. Start launches InitScene,
 * which may wait for the first-time intro and then sets node states and avatar transitions. After
 * a recorded win or loss, a delayed pass moves the nodes forward, and only then does the play
 * button accept input through m_buttonAnimationsDone. Finishing all levels opens the collect-prize
 * popup, and the inherited timer-end event opens the event-ended popup; closing either one loads
 * the collection scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using QuameVio.ExampleProject;
using QuameVio.ServerService;
using QuameVio.ToolTips;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// This minimap event manager needs to be on every MiniMap event scene of the game.
    /// It manages everything related to the minimap event as a whole.
    /// </summary>
    public class SmurfsMinimapSceneManager : BaseMinimapSceneManager
    {
        #region SF Methods
        //Serialized Fields
        [Header("Audio")]
        [SerializeField]
        private AudioClip m_minimapDefaultMusic;
        
        [Header("Others")]
        [SerializeField]
        private HeartService m_heartService;

        [SerializeField]
        private CollectionHudManager m_collectionHudManager;
        
        [Header("Progress")]
        [SerializeField]
        private Animator[] m_buttonAnimators;

        [SerializeField]
        private Animator m_avatarAnimator;
        
        [SerializeField]
        private Animator m_bgAnimator;

        [Header("Timer Colors")] 
        [SerializeField] private GradientColor m_timerTextGrade;
        [SerializeField] private Outline m_timerTextOutline;
        [SerializeField] private Color m_timerTextTopColor;
        [SerializeField] private Color m_timerTextBottomColor;
        [SerializeField] private Color m_timerTextOutColor;
        [SerializeField] private Color m_timerTextTopAlertColor;
        [SerializeField] private Color m_timerTextBottomAlertColor;
        [SerializeField] private Color m_timerTextOutAlertColor;
        
        [SerializeField]
        private PlayButtonHud m_playButtonHud;
    
        /// <summary>
        /// Delays in seconds: the wait before the collect-prize popup, the gap between the initial
        /// and the advancing node animations, and the pause after the first-time intro.
        /// </summary>
        [SerializeField] private float m_prizePopupDelay = 1.5f;
        [SerializeField] private float m_buttonAnimationsDelay = 1f;
        [SerializeField] private float m_introAnimationDelay = 1.5f;

        private int m_currentProgress = 0;
        /// <summary>
        /// Set to false at the start of InitScene and back to true once the node animations settle,
        /// so play taps during the intro or the delayed pass are ignored.
        /// </summary>
        private bool m_buttonAnimationsDone = false;

        /// <summary>
        /// Parameter and trigger names on the avatar animator; Animator looks them up by name, so
        /// they have to match the controller.
        /// </summary>
        private const string m_transitionNumberAvatar = "TranNum";
        private const string m_nextTriggerAvatar = "Next";
        private const string m_fallbackTriggerAvatar = "Fallback";
        #endregion
        #region Old Methods

        /// <summary>
        /// Resolved from the popup service singleton on every access rather than cached.
        /// </summary>
        private IPopupService m_popupService => NewPopupService.Instance;
        

        /// <summary>
        /// Subscribed here and removed in OnDisable, so a disabled scene object receives neither
        /// timer-end nor play requests.
        /// </summary>
        private void OnEnable()
        {
            OnMinimapEventEnd += HandleTimerEnd;
            if (m_playButtonHud)
            {
                m_playButtonHud.PlayGameplayRequested += PlayButtonHudOnPlayGameplayRequested;    
            }
        }
        
        private void OnDisable()
        {
            OnMinimapEventEnd -= HandleTimerEnd;
            if (m_playButtonHud)
            {
                m_playButtonHud.PlayGameplayRequested -= PlayButtonHudOnPlayGameplayRequested;
            }
           
        }

        private void PlayButtonHudOnPlayGameplayRequested()
        {
            // Ignored until node animations finish. After that the next level is progress + 1,
            // e.g. progress 2 opens level 3, and nothing opens once progress reaches the level
            // count.
            if (m_buttonAnimationsDone)
            {
                int currentProgress = MinimapEventManager.Instance.GetCurrentEventProgress();
                if (currentProgress < MinimapEventManager.numberOfLevels)
                {
                    int levelNumber = currentProgress + 1;
                    OpenLevel(levelNumber);    
                }
            }
        }
        
        
        private void Start()
        {
            // The music arrives through a callback; a null clip falls back to the serialized
            // default track.
            GameMusicAudioClips.GetMusicForMinimapScene(HandleMusicDownload);

            StartCoroutine(InitScene());
        }

        private void HandleMusicDownload(AudioClip clip)
        {
            if (clip)
            {
                AudioManager.instance.PlayBackgroundMusic(clip);
            }
            else
            {
                AudioManager.instance.PlayBackgroundMusic(m_minimapDefaultMusic);
            }
        }

        IEnumerator InitScene()
        {
            m_buttonAnimationsDone = false;
            // The first visit plays the intro (Intro = 1), records that it was shown, reports the
            // start to analytics and waits; later visits go straight to Intro = 2.
            if (!MinimapEventManager.Instance.IsIntroAnimShown())
            {
                m_bgAnimator.SetInteger("Intro", 1);
                MinimapEventManager.Instance.IntroAnimShownToUser();
                
                Sony.Analytics.Minimap_Event(MinimapEffector.STARTED);
                
                yield return new WaitForSeconds(m_introAnimationDelay);
            }
            
            m_bgAnimator.SetInteger("Intro", 2);
            
            string lastLevelOutcome = MinimapEventManager.Instance.GetLastLevelStatus();
            // After a loss the initial node pass is skipped here; TriggerAvatarAnimations runs it
            // after resetting the progress.
            if (lastLevelOutcome != "LOSE")
            {
                TriggerInitialButtonAnimations();    
            }
            
            TriggerAvatarAnimations();
        }

        public override void Update()
        {
            base.Update();

            // Timer ending get dirty and alert
            if (MinimapEventManager.timeRemaining != null)
            {
                // Below three hours remaining, the timer text, gradient and outline switch to the
                // alert colors; otherwise the normal colors are set again on every frame.
                if(MinimapEventManager.timeRemaining.Value.TotalHours < 3)
                {
                    //Text gradient + outline color
                    m_eventTimerText.color    = m_timerTextTopAlertColor;
                    m_timerTextGrade.firstColor     = m_timerTextTopAlertColor;
                    m_timerTextGrade.secondColor    = m_timerTextBottomAlertColor;
                    m_timerTextOutline.effectColor  = m_timerTextOutAlertColor;
                }
                else
                {
                    //Text color
                    m_eventTimerText.color  = m_timerTextTopColor;

                    //Text gradient + outline color
                    m_timerTextGrade.firstColor     = m_timerTextTopColor;
                    m_timerTextGrade.secondColor    = m_timerTextBottomColor;
                    m_timerTextOutline.effectColor  = m_timerTextOutColor;
                }
            }
        }

        private void TriggerAvatarAnimations()
        {
            // The avatar transition index is progress + 1 when no result is recorded (e.g. 2 gives
            // 3). With a result it is the progress itself, or 1 when the progress is 0.
            m_currentProgress = MinimapEventManager.Instance.GetCurrentEventProgress();
            string lastLevelStatus = MinimapEventManager.Instance.GetLastLevelStatus();
            if (string.IsNullOrEmpty(lastLevelStatus))
            {
                m_avatarAnimator.SetInteger(m_transitionNumberAvatar, m_currentProgress + 1);    
            }
            else if (m_currentProgress == 0)
            {
                m_avatarAnimator.SetInteger(m_transitionNumberAvatar, 1);
            }
            else
            {
                m_avatarAnimator.SetInteger(m_transitionNumberAvatar, m_currentProgress);
            }

            // A recorded result plays the matching trigger, sets the nodes and, after
            // m_buttonAnimationsDelay, advances them; without a result the play button is enabled
            // at once.
            if (!string.IsNullOrEmpty(lastLevelStatus))
            {
                //there was a play which was found
                if (lastLevelStatus == "WIN")
                {
                    m_avatarAnimator.SetTrigger(m_nextTriggerAvatar);
                }
                else if (lastLevelStatus == "LOSE")
                {
                    Sony.Analytics.Minimap_Event(MinimapEffector.SENT_BACK);
                    m_avatarAnimator.SetTrigger(m_fallbackTriggerAvatar);
                    
                    // The reset happens after the transition index was taken from the pre-reset
                    // progress, so the avatar starts from there while the nodes set next use the
                    // value after the reset.
                    MinimapEventManager.Instance.ResetMinimapLevelProgress();
                }
                
                TriggerInitialButtonAnimations();
                StartCoroutine(DelayButtonAnimations());
            }
            else
            {
                m_buttonAnimationsDone = true;
            }

            //This value should be reset after we get the data and trigger the animation
            MinimapEventManager.Instance.ResetLevelWinStatus();
        }

        private IEnumerator DelayButtonAnimations()
        {
            yield return new WaitForSeconds(m_buttonAnimationsDelay);
            TriggerButtonAnimations();
        }

        private void TriggerInitialButtonAnimations()
        {
            m_currentProgress = MinimapEventManager.Instance.GetCurrentEventProgress();
            string lastLevelStatus = MinimapEventManager.Instance.GetLastLevelStatus();
            
            // State per node index i compared with progress p: i == p gets 2, i == p - 1 also gets
            // 2 when a result is recorded, other i < p get 5, and i > p get 1. E.g. p = 2 after a
            // win gives nodes 0 to 3 the states 5, 2, 2, 1.
            for (int i = 0; i < m_buttonAnimators.Length; i++)
            {
                Animator animator = m_buttonAnimators[i];
                if (i == m_currentProgress)
                {
                    animator.SetInteger("NodeState", 2);
                }
                else if (!string.IsNullOrEmpty(lastLevelStatus) && (i == (m_currentProgress - 1)))
                {
                    animator.SetInteger("NodeState", 2);
                }
                else if (i < m_currentProgress)
                {
                    animator.SetInteger("NodeState", 5);
                }
                else if(i > m_currentProgress)
                {
                    animator.SetInteger("NodeState", 1);
                }
            }
        }

        private void TriggerButtonAnimations()
        {
            m_currentProgress = MinimapEventManager.Instance.GetCurrentEventProgress();
            
            //check if the minimap event has ended/ or all levels are completed
            if (m_currentProgress == MinimapEventManager.numberOfLevels)
            {
                Sony.Analytics.Minimap_Event(MinimapEffector.WON);
                // this means that the user has completed the event
                m_bgAnimator.SetTrigger("Win");        
                
                StartCoroutine(OpenCollectPrizePopup());
            }
            else
            {
                // Otherwise only the nodes at p - 1 and p change: p - 1 gets 3 and p gets 2, and
                // then the play button is enabled.
                for (int i = 0; i < m_buttonAnimators.Length; i++)
                {
                    Animator animator = m_buttonAnimators[i];
                    if (i == m_currentProgress)
                    {
                        animator.SetInteger("NodeState", 2);
                    }

                    if (i == (m_currentProgress - 1))
                    {
                        animator.SetInteger("NodeState", 3);
                    }
                }

                m_buttonAnimationsDone = true;
            }
        }


        IEnumerator OpenCollectPrizePopup()
        {
            yield return new WaitForSeconds(m_prizePopupDelay);
            LannodexMinimapEventCollectPrizePopup smurfsMinimapEventCollectPrizePopup =
                m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>(
                    "SmurfsMinimapEventCollectPrizePopup");
            
            if (smurfsMinimapEventCollectPrizePopup != null)
            {
                // Removing before adding keeps a reopened popup from calling the close handler
                // more than once.
                smurfsMinimapEventCollectPrizePopup.CloseEvent -= HandleCloseCollectPrizePopup;
                smurfsMinimapEventCollectPrizePopup.CloseEvent += HandleCloseCollectPrizePopup;
                m_popupService.OpenAndCloseOthers(smurfsMinimapEventCollectPrizePopup);
            }
        }
        
        /// <summary>
        /// Unsubscribes before closing, so the handler does not run again if the same popup
        /// instance closes later, and then loads the collection scene.
        /// </summary>
        private void HandleCloseCollectPrizePopup()
        {
            LannodexMinimapEventCollectPrizePopup smurfsMinimapEventCollectPrizePopup =
                m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>(
                    "SmurfsMinimapEventCollectPrizePopup");
            
            if (smurfsMinimapEventCollectPrizePopup != null)
            {
                smurfsMinimapEventCollectPrizePopup.CloseEvent -= HandleCloseCollectPrizePopup;
                m_popupService.ClosePopup(smurfsMinimapEventCollectPrizePopup);
            }
            
            GotoCollectionScene();
        }


        private void HandleTimerEnd()
        {
            OpenEventEndedPopup();
        }

        private void OpenEventEndedPopup()
        {
            LannodexMinimapEventEndedPopup smurfsMinimapEventEndedPopup =
                m_popupService.GetPopup<LannodexMinimapEventEndedPopup>(
                    "SmurfsMinimapEventEndedPopup");
            
            // The failure is reported before the null check, so it is sent even if no popup is
            // returned.
            Sony.Analytics.Minimap_Event(MinimapEffector.FAILED);

            if (smurfsMinimapEventEndedPopup != null)
            {
                smurfsMinimapEventEndedPopup.CloseEvent -= SmurfsMinimapEventEndedPopupOnCloseEvent;
                smurfsMinimapEventEndedPopup.CloseEvent += SmurfsMinimapEventEndedPopupOnCloseEvent;
                m_popupService.OpenAndCloseOthers(smurfsMinimapEventEndedPopup);
            }
        }

        private void SmurfsMinimapEventEndedPopupOnCloseEvent()
        {
            // Completes the event in the manager before the popup is closed and the collection
            // scene loads.
            MinimapEventManager.Instance.CompleteCurrentEvent();
            CloseEventEndedPopup();
            GotoCollectionScene();
        }

        private void CloseEventEndedPopup()
        {
            LannodexMinimapEventEndedPopup smurfsMinimapEventEndedPopup =
                m_popupService.GetPopup<LannodexMinimapEventEndedPopup>(
                    "SmurfsMinimapEventEndedPopup");

            if (smurfsMinimapEventEndedPopup != null)
            {
                smurfsMinimapEventEndedPopup.CloseEvent -= SmurfsMinimapEventEndedPopupOnCloseEvent;
                m_popupService.ClosePopup(smurfsMinimapEventEndedPopup);
            }
        }

        public void OpenLevel(int levelNumber)
        {
            // Levels are 1-based here: the level file path, the gameplay levelIndex and the node
            // position all use levelNumber - 1. If the level does not load from the download
            // manager, nothing happens.
            if (MinimapEventManager.Instance.IsUserAllowedToPlayLevel(levelNumber))
            {
                string path = CurrentMinimapEventData.levelsFileList[levelNumber - 1];
                ILevelData onlineLevel;
                LevelLoader.Instance.TryLoadFromDownloadManager(path, out onlineLevel);

                if (onlineLevel != null)
                {
                    // Playing needs at least one heart left. The configuration is set and the data
                    // saved before the gameplay scene is requested, and load-time tracking starts
                    // after PlayLevel.
                    if (m_heartService.heartsRemaining > 0)
                    {
                        BaseGameInitializer.SetLevelConfiguration("levelIndex", levelNumber-1);
                        BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
                        BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", true);
                        
                        if (SmurfsSaveService.Instance != null)
                        {
                            //Trigger saving the data game
                            SmurfsSaveService.Instance.Save();    
                        }
                        
                        BaseGameInitializer.PlayLevel("SmurfsGameplay");
                        Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.MINIMAP_GAME);
                    }
                    else
                    {
                        m_collectionHudManager.OpenNoHeartsPopup();
                        Sony.Analytics.Basic_Event("collection_play_noHearts");
                    }
                }
            }
            else
            {
                // A locked level shows a text tooltip at its node's position, e.g. level 4 uses
                // m_buttonAnimators[3].
                ToolTipText levelLocked = ToolTipService.instance.GetToolTip<ToolTipText>("Text");
                levelLocked.toolTipText.id = "MiniMapEvent_LevelLockedText";
                ToolTipService.instance.OpenAt(levelLocked, (Vector2)m_buttonAnimators[levelNumber - 1].transform.position);
                LogIt.Mukul("You are not allowed to play this level...you gotta complete Level :" +
                     (MinimapEventManager.Instance.GetCurrentEventProgress()+1));
            }
        }
        
        public void GotoCollectionScene()
        {
            LoadingScreen.LoadLevel("Collection");
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.MINIMAP_COLLECTION);
        }
        
        #region Cheat Methods
        
        /// <summary>
        /// Editor context-menu helpers: ForceWin passes 5 to RecordLevelWin, and ForceTimeEnd runs
        /// the timer-end handler directly.
        /// </summary>
        [ContextMenu("Force Cheat win")]
        public void ForceWin()
        {
            MinimapEventManager.Instance.RecordLevelWin(5);
        }
        
        [ContextMenu("Force Time end")]
        public void ForceTimeEnd()
        {
            HandleTimerEnd();
        }
        
        #endregion

        #endregion
    }
}
