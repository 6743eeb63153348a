/*
 * Runs the minimap scene for the current event. It builds the minimap model from saved data, plays
 * the first-visit intro, places the avatar and sets node animator states from the last level
 * outcome, and counts down to the event end. Start hands the view model to the view and starts
 * InitScene, which ends by starting UpdateRoutine, a per-frame loop that updates the timer and
 * opens the event-ended popup once time runs out. Play taps are ignored until the node animations
 * finish, and only the level right after the last completed one may open. Closing the prize popup
 * or the ended popup leaves the scene through the model.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.MinimapEvent;
using QuameVio.Minimap;
using QuameVio.Popups;
using QuameVio.ToolTips;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View model for the Minimap
/// </summary>
namespace QuameVio.Lannodex {
    public class MinimapViewModel : MonoViewModel, IMinimapViewModel {

        [SerializeField]
        private AudioClip m_minimapDefaultMusic;
     
        [SerializeField]
        private MonoMinimapHudView m_hudView; //: Use the 'HudView' property to access me

        [SerializeField]
        private float m_prizePopupDelay = 1.5f; //: How long to wait before popping up the Prize Popup after sliding in the last Spine

        [SerializeField]
        private float m_buttonAnimationsDelay = 1f; //: How long to wait before sliding in the Spine Buttons

        /// <summary>
        /// Seconds to wait after starting the first-visit intro before the rest of the scene is set
        /// up.
        /// </summary>
        [SerializeField]
        private float m_introAnimationDelay = 1.5f;

        /// <summary>
        /// Node animators in level order: index i belongs to level i + 1, as OpenLevel's tooltip
        /// lookup shows.
        /// </summary>
        [SerializeField]
        private UnityEngine.Animator[] m_buttonAnimators;

        [SerializeField]
        private UnityEngine.Animator m_avatarAnimator;

        [SerializeField]
        private UnityEngine.Animator m_bgAnimator;

        [SerializeField]
        private GradientColor m_timerTextGrade; //: Normal

        [SerializeField]
        private UnityEngine.UI.Outline m_timerTextOutline; //: Normal

        /// <summary>
        /// Normal top, bottom and outline colours for the event timer. The Alert trio below
        /// replaces them when less than three hours remain, which includes the time after the event
        /// ends.
        /// </summary>
        [SerializeField]
        private Color m_timerTextTopColor;

        [SerializeField]
        private Color m_timerTextBottomColor;

        [SerializeField]
        private Color m_timerTextOutColor;

        [SerializeField]
        private Color m_timerTextTopAlertColor; //: Alert

        [SerializeField]
        private Color m_timerTextBottomAlertColor; //: Alert

        [SerializeField]
        private Color m_timerTextOutAlertColor; //: Alert

        [SerializeField]
        private MinimapView m_view; //: Use the ViewModel property to access me

        /// <summary>
        /// Gate for HandlePlayButtonClicked. It becomes true either when no outcome is pending or
        /// after TriggerButtonAnimations runs, and it stays false when every level is won.
        /// </summary>
        private bool m_buttonAnimationsDone = false;

        [SerializeField]
        protected Text m_eventTimerText;

        private MinimapEventData m_currentEvent; //: the active or upcoming minimap event data

        /// <summary>
        /// Latches once the countdown reaches zero, so the ended popup opens only once.
        /// </summary>
        private bool m_eventEnded;

        private const string transitionNumberAvatar = "TranNum"; //int avatar Animator property
        private const string nextTriggerAvatar = "Next"; //trigger avatar Animator property
        private const string fallbackTriggerAvatar = "Fallback";  //fallback trigger avatar Animator property

        //Initialization////////////////////////////////////////////////////////////////////////////////////////////////

        public MinimapViewModel() { }
       
        private IMinimapHudView HudView {
            get { return m_hudView; }
        }

        private IPopupService m_popupService {
            get { return NewPopupService.Instance; }
        }

        //Actions/gestures /////////////////////////////////////////////////////////////////////////////////////////////

        public void HandlePlayButtonClicked() {
            // Taps made during the intro or the node animations are ignored.
            if (m_buttonAnimationsDone == false) {
                return;
            }

            if (this.Model == null) {
                LogIt.Error(this, "null Model");
                return;
            }

            // Only the next level is requested: 4 of 5 completed opens level 5, while 5 of 5 does
            // nothing.
            int num = this.Model.LevelNumberCompleted;
            if (num < m_currentEvent.numberOfLevels) {
                OpenLevel(num + 1);
            }
        }

        void Awake() 
        {
            // The model and event are set in Awake so they exist before Start, InitScene and any
            // button tap use them.
            Model = new QuameVio.Minimap.SmurfsMinimapModel(SmurfsSaveService.Instance);
            m_currentEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
        }
        
        void Start() 
        {
            // The view receives its view model before the scene routine starts.
            m_view.ViewModel = this;
            StartCoroutine(InitScene());
        }
             
        /// <summary>
        /// Plays the intro on the first visit, then sets up the buttons and the avatar and starts the timer.
        /// </summary>
        private IEnumerator InitScene() {
            // Cleared at the start so play stays locked until TriggerAvatarAnimations or
            // TriggerButtonAnimations unlocks it.
            m_buttonAnimationsDone = false;
            
            //intro timing
            if (!this.Model.HasVisitedMinimapScene) {
                // Only the first visit records the start time and plays the intro, then waits
                // m_introAnimationDelay seconds.
                this.Model.HasVisitedMinimapScene = true;
                this.Model.TimePlayerStartedEvent = ServerTime.GetCurrentServerDateTime();

                m_bgAnimator.SetInteger("Intro", 1);
                yield return new WaitForSeconds(m_introAnimationDelay);
            }

            // Every visit leaves the background animator's Intro value at 2.
            m_bgAnimator.SetInteger("Intro", 2);
            string outcome = Model.LastLevelOutcome;
            // After a loss, the initial node states are set only by TriggerAvatarAnimations, after
            // the fallback handling.
            if (outcome != "LOSE") { //if they won anything, show nice, normal buttons.
                TriggerInitialButtonAnimations();
            }

            TriggerAvatarAnimations();
            // The timer loop starts only after the avatar and the nodes are set up.
            StartCoroutine(UpdateRoutine());
        }

        public IEnumerator UpdateRoutine() {
            while(true) {
                // Each pass waits one frame, and nothing inside the loop ends it.
                yield return null; // wait a frame
                var timeRemaining = m_currentEvent.parsedEndTime.Value - ServerTime.GetCurrentServerDateTime();


                // update timer text if not over
                if(!m_eventEnded) {
                    string timerString = string.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Hours + timeRemaining.Days * 24, timeRemaining.Minutes, timeRemaining.Seconds);
                    m_eventTimerText.text = timerString;
                    // At zero seconds or below, the text is pinned to zeros and the flag stops
                    // further text updates.
                    if (timeRemaining.TotalSeconds <= 0) { //the event ended
                        m_eventTimerText.text = "00:00:00";
                        m_eventEnded = true;
                        OpenEventEndedPopup();
                    }
                }

                // update timer color if the event is about to end
                if(timeRemaining.TotalHours < 3) {
                    // Colours keep updating after the end. Negative time counts as under three
                    // hours, so the alert colours stay.
                    if(m_eventTimerText != null) { m_eventTimerText.color = m_timerTextTopAlertColor; }
                    m_timerTextGrade.firstColor = m_timerTextTopAlertColor;
                    m_timerTextGrade.secondColor = m_timerTextBottomAlertColor;
                    m_timerTextOutline.effectColor = m_timerTextOutAlertColor;
                } else {
                    if(m_eventTimerText != null) { m_eventTimerText.color = m_timerTextTopColor; }
                    m_timerTextGrade.firstColor = m_timerTextTopColor;
                    m_timerTextGrade.secondColor = m_timerTextBottomColor;
                    m_timerTextOutline.effectColor = m_timerTextOutColor;
                }
            }
        }


        /// <summary>
        /// Triggers the animations in the avatar.
        /// </summary>
        private void TriggerAvatarAnimations() {
            // Reads the outcome once, since the manager's win status is reset further down.
            string lastLevelOutcome = Model.LastLevelOutcome;

            // With no outcome, or a loss in non-RogueLike mode, the avatar is placed at the next
            // level; e.g. 2 completed gives transition 3.
            if (string.IsNullOrEmpty(lastLevelOutcome) || (lastLevelOutcome == "LOSE" && !this.Model.RogueLike)) {
                m_avatarAnimator.SetInteger(transitionNumberAvatar, Model.LevelNumberCompleted + 1);

            } else if (Model.LevelNumberCompleted == 0) {

                // A win or a roguelike loss with nothing completed still starts the avatar at
                // transition 1.
                m_avatarAnimator.SetInteger(transitionNumberAvatar, 1);

            } else {

                // Otherwise the avatar starts at the last completed level; for example, a win with
                // 2 completed gives 2, and the Next trigger then moves it on.
                m_avatarAnimator.SetInteger(transitionNumberAvatar, this.Model.LevelNumberCompleted);
            }

            MinimapEventManager.Instance.ResetLevelWinStatus();//once used, reset for future transitions.

            if (!string.IsNullOrEmpty(lastLevelOutcome)) {
                if (lastLevelOutcome == "WIN") {
                    m_avatarAnimator.SetTrigger(nextTriggerAvatar);

                } else if (lastLevelOutcome == "LOSE" && Model.RogueLike) {
                    Sony.Analytics.Minimap_Event(MinimapEffector.SENT_BACK);
                    m_avatarAnimator.SetTrigger(fallbackTriggerAvatar);
                    // A roguelike loss plays the fallback animation, sends the analytics event and
                    // resets level progress in the manager.
                    MinimapEventManager.Instance.ResetMinimapLevelProgress();

                }

                // With an outcome, node states are set now and the slide-in follows after
                // m_buttonAnimationsDelay. With no outcome, play is unlocked at once.
                TriggerInitialButtonAnimations();
                StartCoroutine(DelayButtonAnimations());

            } else {
                m_buttonAnimationsDone = true;
            }
        }

        private IEnumerator DelayButtonAnimations() {
            yield return new WaitForSeconds(m_buttonAnimationsDelay);
            TriggerButtonAnimations();
        }

        private void TriggerInitialButtonAnimations() {
                var lastOutcome = Model.LastLevelOutcome;

            //1-index animators are positioned under spine 0-index.
            for (int i = 0; i < m_buttonAnimators.Length; i++) {
                Animator b = m_buttonAnimators[i];

                // Example: with 2 completed after a win, node 2 and the just-beaten node 1 blink
                // rainbow, node 0 is rainbow, and nodes 3 and up are grey. Without an outcome,
                // node 1 is plain rainbow instead.
                if (i == Model.LevelNumberCompleted) {
                    b.SetInteger("NodeState", (int)MiniMapNodeStates.RainbowBlinking); //Flash rainbow

                } else if (!string.IsNullOrEmpty(lastOutcome) && i == Model.LevelNumberCompleted - 1) {
                    b.SetInteger("NodeState", (int)MiniMapNodeStates.RainbowBlinking); //"Just beaten" node; Rainbow blinking 

                } else if (i < Model.LevelNumberCompleted) {
                    b.SetInteger("NodeState", (int)MiniMapNodeStates.Rainbow);

                } else if (i > Model.LevelNumberCompleted) {
                    b.SetInteger("NodeState", (int)MiniMapNodeStates.Grey); //Gray
                }
            }
        }
                                
        /// <summary>
        /// Animates the spine buttons from being off-screen into being in their normal position, hidden beneath the 
        /// spine background graphic art. EG: slide in the buttons to reveal what's underneath them.
        /// </summary>
        private void TriggerButtonAnimations() {

            //When all levels are completed, show the prize
            if (Model.LevelNumberCompleted == m_currentEvent.numberOfLevels) {
                // When all levels are done, the win animation plays and the prize popup opens
                // after m_prizePopupDelay; m_buttonAnimationsDone is left false.
                Sony.Analytics.Minimap_Event(MinimapEffector.WON);
                m_bgAnimator.SetTrigger("Win");
                StartCoroutine(OpenCollectPrizePopup());
                return;
            }

            for(int i = 0; i < m_buttonAnimators.Length; ++i) {
                Animator b = m_buttonAnimators[i];

                // Only the new current node and the one just completed change; every other node
                // keeps its initial state.
                if (i == Model.LevelNumberCompleted) { //new button + Blinking Animation
                    b.SetInteger("NodeState", (int)MiniMapNodeStates.RainbowBlinking); //Flash rainbow
                }

                if (i == Model.LevelNumberCompleted - 1) { //old button
                    b.SetInteger("NodeState", (int)MiniMapNodeStates.OrangeBlinking); //Flash orange
                }
            }

            m_buttonAnimationsDone = true;
        }

        private IEnumerator OpenCollectPrizePopup() {
            yield return new WaitForSeconds(m_prizePopupDelay);
            var popup = m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>("LannodexMinimapEventCollectPrizePopup");
            popup.CloseEvent += HandleCloseCollectPrizePopup;
            m_popupService.OpenAndCloseOthers(popup);
        }

        private void HandleCloseCollectPrizePopup() {
            var popup = m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>("LannodexMinimapEventCollectPrizePopup");
            
            // Unsubscribes before closing, then leaves the minimap through the model.
            popup.CloseEvent -= HandleCloseCollectPrizePopup;
            this.m_popupService.ClosePopup(popup);
            GotoCollectionScene();
        }

        private void OpenEventEndedPopup()
        {
            LannodexMinimapEventEndedPopup popup = m_popupService.GetPopup<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");

            // The failed-event analytics call comes before the null check, so it is sent even when
            // no popup is found.
            Sony.Analytics.Minimap_Event(MinimapEffector.FAILED);
            if (popup != null)
            {
                // Removing before adding keeps a single subscription if the popup is reused.
                popup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                popup.CloseEvent += LannodexMinimapEventEndedPopupOnCloseEvent;
                m_popupService.OpenAndCloseOthers(popup);
            }
        }

        private void LannodexMinimapEventEndedPopupOnCloseEvent()
        {
            // After finishing the event and saving, this handler leaves the minimap scene instead
            // of staying on it.
            QuameVio.MinimapEvent.MinimapEventManager.Instance.CompleteCurrentEvent();
            SmurfsSaveService.Instance.Save(false);
            CloseEventEndedPopup();
            GotoCollectionScene();
        }

        private void CloseEventEndedPopup()
        {
            LannodexMinimapEventEndedPopup popup = m_popupService.GetPopup<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");
           
            if (popup != null)
            {
                popup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                m_popupService.ClosePopup(popup);
            }
        }

        /// <summary>
        /// Given a level number, moves to the level with that level number
        /// </summary>
        public void OpenLevel(int levelNumber) {
            // An allowed level with no hearts left opens the no-hearts popup on the HUD view
            // instead of starting the level.
            bool isAllowed = IsUserAllowedToPlayLevel(levelNumber);
            if (isAllowed) {
                if (Model != null && Model.HeartsRemaining <= 0) {
                    HudView.OpenNoHeartsPopup();

                    Sony.Analytics.Basic_Event("collection_play_noHearts");
                } 
                else {
                    // Level numbers start at 1, so level 3 reads levelsFileList[2].
                    string levelFileName = m_currentEvent.levelsFileList[levelNumber - 1];
                    if (Model != null) {
                        Model.PlayLevel(levelFileName, levelNumber);
                    }
                }
            } 
            else 
            {
                var tooltip = ToolTipService.instance.GetToolTip<ToolTipText>("Text");
                tooltip.toolTipText.id = "MiniMapEvent_LevelLockedText";
                // For a locked level, the tooltip opens at that level's node animator.
                ToolTipService.instance.OpenAt(tooltip, m_buttonAnimators[levelNumber - 1].transform.position);
            }
        }

        private bool IsUserAllowedToPlayLevel(int levelToAttempt) {
            // Only the level right after the last completed one passes: with 2 completed, level 3
            // is allowed and levels 2 and 4 are not. With no model, only level 1 passes.
            int levelToBeatNow = levelToAttempt - 1;
            int levelBeat = this.Model != null ? this.Model.LevelNumberCompleted : 0;

            return levelBeat == levelToBeatNow;
        }

        public void GotoCollectionScene() {
            this.Model.LeaveMinimapScene();
        }

        /// <summary>
        /// Set once in Awake to a model backed by the shared save service.
        /// </summary>
        private IMinimapModel Model {
            get;
            set;
        }
    }
}
