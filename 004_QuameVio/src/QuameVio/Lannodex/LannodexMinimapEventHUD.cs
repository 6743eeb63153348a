/*
 * Drives the minimap-event icon on the HUD: it fetches the active or upcoming event, shows
 * progress and a countdown, and runs the one-time popup chain for that event. Awake shrinks the
 * icon to zero scale, hides the visuals and calls Init. Init decides visibility, fills the
 * progress meter, sets the completed and coming-soon states, then opens at most one popup: the
 * first-time intro, the event-ended popup, or the time-running-out warning. Each popup's close
 * path calls the done callback passed to Init, and when no popup is needed Init calls it directly.
 * Update refreshes the countdown every frame, and OnClick loads the minimap scene once the event
 * is active.
 */
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using System;
using System.Linq;
using QuameVio.Popups;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.MinimapEvent;

namespace QuameVio.Lannodex
{
	public class LannodexMinimapEventHUD : MonoBehaviour 
	{
        /// <summary>
        /// Set to the most recently awakened HUD in Awake.
        /// </summary>
        private static LannodexMinimapEventHUD instance;
        /// <summary>
        /// Event returned by the manager in Init. While it is null, Update does nothing and Init
        /// hides the HUD.
        /// </summary>
        private MinimapEventData m_currentMinimapEvent;
        /// <summary>
        /// Set by Init when saved progress reaches the event's level count. Update then hides the
        /// timer bar every frame and stops refreshing the countdown.
        /// </summary>
        private bool completed = false;

        [SerializeField]
        private Transform m_visualElements; //This is the timer bar + timer text + never started/completed text. The main icon will still be on when all these visual elements are hidden

        [SerializeField]
        private Transform m_timerBar;//Timer bar image
        [SerializeField]
        private Text m_timerText;//Text of time. It changes to red based on a designated event time
        [SerializeField]
        private GradientColor  m_timerTextGrade; //Text of time. It changes to red based on a designated event time
        [SerializeField]
        private Outline m_timerTextOutline; //Text of time. It changes to red based on a designated event time

        /// <summary>
        /// Normal top, bottom and outline colours, used for the coming-soon countdown and whenever
        /// three hours or more remain before the end.
        /// </summary>
        [SerializeField]
        private Color m_timerTextTopColor;

        [SerializeField]
        private Color m_timerTextBottomColor;

        [SerializeField]
        private Color m_timerTextOutColor;

        /// <summary>
        /// This trio replaces the normal colours once less than three hours remain before the end.
        /// The coming-soon countdown never uses it.
        /// </summary>
        [SerializeField]
        private Color m_timerTextTopAlertColor; //: Alert

        [SerializeField]
        private Color m_timerTextBottomAlertColor; //: Alert

        [SerializeField]
        private Color m_timerTextOutAlertColor; //: Alert

        /// <summary>
        /// Its Text shows the icon caption, or the coming-soon caption while the event has not
        /// started yet.
        /// </summary>
        [SerializeField]
        private GameObject m_completeText;
        /// <summary>
        /// Filled to the number of completed levels divided by the event's level count.
        /// </summary>
        [SerializeField]
        private ImageFillMeter m_progressMeter;


        /// <summary>
        /// Swapped with m_comingSoonObject: the main icon shows while the event can be played, and
        /// the coming-soon object shows before it starts.
        /// </summary>
        [SerializeField]
        private GameObject m_mainIconObject;
        [SerializeField]
        private GameObject m_comingSoonObject;
        //Awake and Update Methods

        private IPopupService PopupService {
            // Fetched from the singleton on each use rather than cached.
            get { return NewPopupService.Instance; }
        }

		/// <summary>
		/// Starting at zero scale lets GrowToExist bounce the icon in from nothing. Hiding first
		/// keeps the timer visuals off if Init finds no event. Init runs here with no callback, so
		/// nothing waits on it.
		/// </summary>
		public void Awake() {
            instance = this;
            transform.localScale = Vector3.zero;
            HideHUD();
            Init();
		}

        //We need this continously updating loop for the timer
        public void Update()
        {
            // Without event data nothing runs. Once completed, only the timer bar is hidden each
            // frame.
            if (m_currentMinimapEvent == null)
            {
                return;  // we don't run if we don't have data
            }

            if (completed == true)
            {
                m_timerBar.gameObject.SetActive(false);
                return;
            }

            // Both spans are measured against the server clock, not the device clock.
            TimeSpan timeRemaining = m_currentMinimapEvent.parsedEndTime.Value - ServerTime.GetCurrentServerDateTime(); //Get Time remaining from now to event end

            var timeTillStart = m_currentMinimapEvent.parsedStartTime.Value - ServerTime.GetCurrentServerDateTime();
            // While the event is coming soon, the countdown targets the start time and keeps the
            // normal colours. Days fold into the hours field, so 1 day 2 h 3 min 4 s reads
            // 26:03:04.
            if(MinimapEventManager.Instance.isComingSoon) {
                //show time till event starts
               string timerString2 = string.Format("{0:00}:{1:00}:{2:00}", timeTillStart.Hours + timeTillStart.Days * 24, timeTillStart.Minutes, timeTillStart.Seconds);
                m_timerText.text = timerString2;
                m_timerText.color = m_timerTextTopColor;
                m_timerTextGrade.firstColor = m_timerTextTopColor;
                m_timerTextGrade.secondColor = m_timerTextBottomColor;
                m_timerTextOutline.effectColor = m_timerTextOutColor;
            } else {
                string timerString = string.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Hours + timeRemaining.Days * 24, timeRemaining.Minutes, timeRemaining.Seconds);
                m_timerText.text = timerString;

                // Switches to the alert colours below three hours. For example, 2 h 59 min gives
                // TotalHours of about 2.98 and turns to alert, while exactly 3 h stays normal.
                if (timeRemaining.TotalHours < 3 )
                {
                    m_timerText.color = m_timerTextTopAlertColor;
                    m_timerTextGrade.firstColor = m_timerTextTopAlertColor;
                    m_timerTextGrade.secondColor = m_timerTextBottomAlertColor;
                    m_timerTextOutline.effectColor = m_timerTextOutAlertColor;
                }
                else
                {
                    m_timerText.color = m_timerTextTopColor;
                    m_timerTextGrade.firstColor = m_timerTextTopColor;
                    m_timerTextGrade.secondColor = m_timerTextBottomColor;
                    m_timerTextOutline.effectColor = m_timerTextOutColor;
                }

                if (m_timerText.text == string.Empty)
                {
                    m_timerText.text = Localization.GetText("Expired");
                }
            }
        } 

        //Public Methods and Event Methods

        public void HideHUD()
        {
            // Also called after the event-ended popup closes, and whenever Init finds no usable
            // event.
            m_visualElements.gameObject.SetActive(false);
        }
        private void DispatchInitCompleteEvent()
        {
            // Invokes whichever callback the latest Init stored; a null callback is skipped.
            if(m_minimapEventInitHudCompleteCallback != null)
            {
                m_minimapEventInitHudCompleteCallback();
            }
        }
        private event System.Action m_minimapEventInitHudCompleteCallback;

        /// <summary>
        /// Can be called again after Awake with a callback. Each call refetches the event and
        /// rebuilds the HUD state.
        /// </summary>
        public void Init(System.Action doneCallback = null)
        {
            // Replaces, rather than adds to, any callback from an earlier Init, so only the latest
            // caller is notified.
            m_minimapEventInitHudCompleteCallback = doneCallback;

            m_currentMinimapEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();

            // Needs both an event and a fetched server time, because the countdown and the end
            // checks rely on server time.
            if (m_currentMinimapEvent != null && ServerTime.isServerTimeFetched)
            {
                if (m_completeText)
                {
                    m_completeText.GetComponent<Text>().text = Localization.GetText("Minimap_IconText"); 
                }

                m_visualElements.gameObject.SetActive(true);

                // Replays the grow-in bounce on every successful Init.
                GrowToExist();
                // The meter is reset to empty first, so zero progress leaves it empty.
                m_progressMeter.SetInitialValue(0);
                m_progressMeter.fillAmount = 0;

                if (MinimapEventManager.Instance.GetCurrentEventProgress() != 0)
                {
                    // Example: 3 of 5 levels gives 0.6. Casting to float keeps integer division
                    // from truncating the result to 0.
                    float percent = (float)MinimapEventManager.Instance.GetCurrentEventProgress() / (float)m_currentMinimapEvent.numberOfLevels; //quick division. not complicated.
                    m_progressMeter.fillAmount = percent;
                }
           
                // Progress at or beyond the level count marks the event done. In that case the
                // icon and coming-soon objects keep their previous active states.
                if (MinimapEventManager.Instance.GetCurrentEventProgress() >= m_currentMinimapEvent.numberOfLevels)
                {
                    completed = true;
                }
                else
                {
                    completed = false;
                    m_mainIconObject.SetActive(true);
                    m_comingSoonObject.SetActive(false);
                    // Before the start, the coming-soon object and caption replace the main icon.
                    if (MinimapEventManager.Instance.isComingSoon)
                    {
                        m_mainIconObject.SetActive(false);
                        m_comingSoonObject.SetActive(true);
                        m_completeText.SetActive(true);
                        m_completeText.GetComponent<Text>().text = Localization.GetText("MiniMap_ComingSoon");
                    }
                }


                // The first-time popup takes priority. Its close path reports completion without
                // checking the ended or time-running-out cases.
                if (!MinimapEventManager.Instance.IsFtuePopupShown())
                {
                    ShowFTUEPopup();
                }
                else //FTUE popup already shown, proceed with other popups
                {
                    // Example: 0 seconds left with 4 of 5 levels done opens the ended popup. With
                    // 5 of 5 done, neither popup opens and the callback is dispatched directly.
                    var remaining = m_currentMinimapEvent.parsedEndTime.Value - ServerTime.GetCurrentServerDateTime();


                    //event ended
                    if (remaining.TotalSeconds <= 0 && MinimapEventManager.Instance.GetCurrentEventProgress() < m_currentMinimapEvent.numberOfLevels)
                    {
                        OpenEventEndedPopup();
                    }
                    //event still running, not finished yet, and time is running out
                    else if (!MinimapEventManager.Instance.IsTimeRunningOutPopupShown() 
                             && MinimapEventManager.Instance.GetCurrentEventProgress() < m_currentMinimapEvent.numberOfLevels 
                             && remaining.TotalHours < 3)
                    {
                        OpenTimeRunningOutPopup();
                    }
                    else
                    {
                        DispatchInitCompleteEvent();
                    }
                }

            }
            else
            {
                HideHUD();
                DispatchInitCompleteEvent();
            }
        }

        /// <summary>
        /// Opens the first-time popup with its close and play handlers attached; either one leads
        /// to DispatchInitCompleteEvent.
        /// </summary>
        private void ShowFTUEPopup()
        {
            LannodexMinimapEventFTUEPopup popup = PopupService.GetPopup<LannodexMinimapEventFTUEPopup>("LannodexMinimapEventFTUEPopup");
            if (popup != null)
            {
                // Removing each handler before adding it keeps a reused popup from holding it
                // twice across repeated Init calls.
                popup.CloseEvent -= CloseFTUEPopup;
                popup.CloseEvent += CloseFTUEPopup;
                popup.PlayEvent -= HandleFTUEPlayClicked;
                popup.PlayEvent += HandleFTUEPlayClicked;
                PopupService.OpenAndCloseOthers(popup);
            }
        }

		private void CloseFTUEPopup()
        {
            LannodexMinimapEventFTUEPopup popup = PopupService.GetPopup<LannodexMinimapEventFTUEPopup>("LannodexMinimapEventFTUEPopup");
            if(popup != null)
            {
                popup.CloseEvent -= CloseFTUEPopup;
                popup.PlayEvent -= HandleFTUEPlayClicked;

                PopupService.ClosePopup(popup);
            }
            // Marked as shown even when the popup could not be found, so the intro is not retried
            // on the next Init.
            MinimapEventManager.Instance.SetFtuePopupShownToUserToTrue();

            DispatchInitCompleteEvent();
        }

        private void OpenEventEndedPopup()
        {
            LannodexMinimapEventEndedPopup popup = PopupService.GetPopup<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");
            // The failed-event analytics call comes before the null check, so it is sent even when
            // no popup is found.
            Sony.Analytics.Minimap_Event(MinimapEffector.FAILED);
            if (popup != null)
            {
                popup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                popup.CloseEvent += LannodexMinimapEventEndedPopupOnCloseEvent;
                PopupService.OpenAndCloseOthers(popup);
            }
        }

        private void CloseEventEndedPopup()
        {
            LannodexMinimapEventEndedPopup popup = PopupService.GetPopup<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");
            if (popup != null)
            {
                popup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                PopupService.ClosePopup(popup);
            }
        }

        private void OpenTimeRunningOutPopup()
        {
            LannodexMinimapEventTimeRunningOutPopup popup = PopupService.GetPopup<LannodexMinimapEventTimeRunningOutPopup>("LannodexMinimapEventTimeRunningOutPopup");
            // These handlers are removed again in CloseTimeRunningOutPopup, which both the close
            // path and the play path run.
            popup.CloseEvent += CloseTimeRunningOutPopup;
            popup.PlayEvent += LannodexMinimapEventTimeRunningOutPopupOnPlayEvent;
            PopupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Play closes the warning first, which marks it shown and reports completion, then tries
        /// to open the minimap scene.
        /// </summary>
        private void LannodexMinimapEventTimeRunningOutPopupOnPlayEvent()
        {
            CloseTimeRunningOutPopup();
            OnClick();
        }

        private void CloseTimeRunningOutPopup()
        {
            LannodexMinimapEventTimeRunningOutPopup popup = PopupService.GetPopup<LannodexMinimapEventTimeRunningOutPopup>("LannodexMinimapEventTimeRunningOutPopup");
            popup.CloseEvent -= CloseTimeRunningOutPopup;
            popup.PlayEvent -= LannodexMinimapEventTimeRunningOutPopupOnPlayEvent;

            PopupService.ClosePopup(popup);
            // Recording the warning as shown keeps later Init calls from reopening it.
            MinimapEventManager.Instance.SetTimeRunningOutPopupShownToTrue();
            DispatchInitCompleteEvent();
        }

        private void LannodexMinimapEventEndedPopupOnCloseEvent()
        {
            // Finishes the event in the manager and saves before closing the popup, then reports
            // completion and hides the HUD.
            MinimapEventManager.Instance.CompleteCurrentEvent();
            SmurfsSaveService.Instance.Save(false);
            CloseEventEndedPopup();
            DispatchInitCompleteEvent();
            HideHUD();
        }

        /// <summary>
        /// Going straight from the first-time popup into play: the popup is closed and marked
        /// shown, then OnClick runs.
        /// </summary>
        private void HandleFTUEPlayClicked()
        {
            CloseFTUEPopup();

            OnClick();
        }

        public void OnClick()
        {
            // While the event is not active, a coming-soon tooltip opens at the HUD's position
            // instead of loading the scene.
            if ( !MinimapEventManager.Instance.isActive )
            {
                ToolTipText tooltip = ToolTips.ToolTipService.instance.GetToolTip<ToolTipText>("Text");
                tooltip.toolTipText.id = "MiniMapEvent_ComingSoon";
                ToolTips.ToolTipService.instance.OpenAt(tooltip, this.transform.position);
                return;
            }

            // Load-time tracking starts right after the scene load is requested.
            LoadingScreen.LoadLevel("LannodexMiniMap");
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.COLLECTION_MINIMAP);
        }

        #region Animations
        public void StartVibrating()
        {
            // Shakes for 1 second with strength 1, 10 vibrations and 90 randomness, without
            // snapping, fading out at the end.
            transform.DOShakePosition(1f, 1f, 10, 90, false, true);
        }

        [ContextMenu("Grow HUD into existance")]
        public void GrowToExist()
        {
            // Resetting to zero first means repeated calls always bounce from nothing to full size
            // over 1 second.
            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, 1).SetEase(Ease.OutBounce);
        }
        #endregion
	}
}
