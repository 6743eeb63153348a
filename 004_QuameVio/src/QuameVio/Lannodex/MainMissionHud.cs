/*
 * Drives the always-visible mission bar and the two popups opened from it. ShowMission and
 * Deactivate turn the bar on and off through the animator's PopOn flag, and UpdateProgressBar
 * fills the meter from the mission service's collected and goal counts. HandleMissionHudClicked
 * opens the inventory popup, while OpenMissionProgressPopup opens the mission progress popup and
 * locks all input. Each popup's close, play and outro events route back here to unsubscribe, reset
 * InputLocker and restore isPlayOk. ClosePopup raises MissionPopupClosed for anyone waiting on the
 * progress popup.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The main mission hud for collection that is always showing during the bubble shooter.
    /// </summary>
    public class MainMissionHud : MonoBehaviour, IPlayOkComponent
    {
        #region Private Static Variables
        /// <summary>
        /// Animator bool read and written through the on property; true shows the bar.
        /// </summary>
        private const string animatorKey = "PopOn";
        #endregion Private Static Variables

        #region Serialized Private Fields
        [SerializeField]
        private Animator m_animator;

        [SerializeField]
        private MissionService m_missionService;

        [SerializeField]
        private Transform m_missionButtonTransform;

        [SerializeField]
        private ImageFillMeter m_progressBar;

        [SerializeField]
        private CollectionHudManager m_hud;

        [SerializeField]
        private Transform m_smurfUnlockOriginTransform;

        [SerializeField]
        private GameObject m_recentUnlockBadge;

        [SerializeField]
        private RectTransform m_missionPopupTarget;
        #endregion Serialized Private Fields

        /// <summary>
        /// Set by ShowMission or OpenMissionProgressPopup and read when building popup data;
        /// Deactivate clears it.
        /// </summary>
        private MissionInfo m_currentlyDisplayingMission;
        private MissionProgressPopup m_currentlyShowingPopup;
		/// <summary>
		/// Raised only from ClosePopup, after the progress popup has been asked to close;
		/// NewMissionPopupAction subscribes to it to finish its state.
		/// </summary>
		public event System.Action MissionPopupClosed;

		/// <summary>
		/// False from HandleMissionHudClicked until a popup close path sets it back; reported
		/// through IsPlayOk.
		/// </summary>
		private bool isPlayOk = true;
		public bool IsPlayOk()
		{
			return isPlayOk;
		}

        private IPopupService PopupService
        {
            // Resolves to the NewPopupService singleton on every access.
            get { return NewPopupService.Instance; }
        }

        #region Properties
        public RectTransform missionPopupTarget
        {
            get { return m_missionPopupTarget; }
        }


        
        public Transform smurfUnlockOriginTransform
        {
            get { return m_smurfUnlockOriginTransform; }
            set { m_smurfUnlockOriginTransform = value; }
        }

        private bool on
        {
            get { return m_animator.GetBool(animatorKey); }
            set { m_animator.SetBool(animatorKey, value); }
        }

        /// <summary>
        /// Gets a bool indicating whether all items have been collected for the mission.
        /// </summary>
        public bool allItemsCollected
        {
            // Read live from the mission service on each access.
            get { return m_missionService.GetAllItemsAreCollected(); }
        }
        #endregion Properties

        private void Start()
        {
            // The badge starts hidden; ShowUnlockBadge turns it on later.
            HideUnlockBadge();
        }

        #region Public Implementation
        public void ShowUnlockBadge()
        {
            if ( m_recentUnlockBadge == null )
            {
                LogIt.Error( this, "null m_recentUnlockBadge" );
                return;
            }

            m_recentUnlockBadge.SetActive( true );
        }

        public void HideUnlockBadge()
        {
            if ( m_recentUnlockBadge == null )
            {
                LogIt.Error( this, "null m_recentUnlockBadge" );
                return;
            }

            m_recentUnlockBadge.SetActive( false );
        }

        /// <summary>
        /// Shows a missions status
        /// </summary>
        public void ShowMission(MissionInfo mInfo)
        {
            // A null mission hides the bar instead of showing an empty one.
            if (mInfo == null)
            {
                Deactivate();
                return;
            }

            // The challenge mode HUD is hidden whenever a mission is shown.
            m_hud.challengeModeHud.HideHUD();
			
            m_currentlyDisplayingMission = mInfo;

            on = true;
            enabled = true;
        }

        /// <summary>
        /// Updates the progress bar according to the player's mission progress.
        /// </summary>
        public void UpdateProgressBar(bool instant, Action updateCompleteCallback = null)
        {
            if (m_missionService == null)
            {
                LogIt.Error(this, "Null m_missionService. Cannot update the progress bar.");
                if (updateCompleteCallback != null)
                {
                    updateCompleteCallback();
                }
                return;
            }

            if (m_progressBar == null)
            {
                LogIt.Error(this, "Null m_progressBar. Cannot update the progress bar.");
                if (updateCompleteCallback != null)
                {
                    updateCompleteCallback();
                }
                return;
            }

            int playerNumber;
			int goalNumber;
			m_missionService.GetAllItemsProgress(out playerNumber, out goalNumber);
			// A goal of 0 would make the ratio below divide by zero, so the bar is left as it is.
			if (goalNumber == 0)
			{
				LogIt.Error(this, "Divide by zero attempt. Will not update progress bar.");
				if (updateCompleteCallback != null)
				{
					updateCompleteCallback();
				}
				return;
			}
            
            // Float division: 3 of 8 items gives 0.375.
            float progressRatio = playerNumber / (float)goalNumber;
            // This is exact float equality; an unchanged ratio completes at once without a shake.
            if (m_progressBar.fillAmount == progressRatio)
            {
                if (updateCompleteCallback != null)
                {
                    updateCompleteCallback();
                }

                return;
            }
                
            // Instant updates turn off the meter's transition effect; animated ones keep it on and
            // are followed by a shake.
            m_progressBar.hasTransitionEffect = !instant;
            m_progressBar.fillAmount = progressRatio;
            if (instant)
            {
                if (updateCompleteCallback != null)
                {
                    updateCompleteCallback();
                }
                return;
            }

            if (updateCompleteCallback == null)
            {
                updateCompleteCallback = () =>
                    {
                    };
            }
                
            DG.Tweening.TweenCallback tweenCallback = () =>
            {
                if (updateCompleteCallback != null)
                {
                    updateCompleteCallback();
                }
            };

            // Shakes the bar's rotation for the meter's transition duration with strength 20,
            // vibrato 10 and randomness 10, and runs the callback when the shake completes.
            m_progressBar.transform.DOShakeRotation(m_progressBar.transitionDuration, 20f, 10, 10f, false).OnComplete(tweenCallback);
        }

		public void HandleMissionHudClicked()
		{
			// Ignored while the OTHER input is locked, so isPlayOk stays unchanged.
			if (InputLocker.IsLocked(InputLocker.Inputs.OTHER))
				return;
			
			isPlayOk = false;
			OpenSmurfInventoryPopup();

			// The analytics event name records whether the new-unlock badge was showing when the
			// inventory opened.
			if (m_recentUnlockBadge.activeSelf)
				Sony.Analytics.Basic_Event( "collection_inventoryOpened_badge" );
			else
				Sony.Analytics.Basic_Event( "collection_inventoryOpened" );
		}

		/// <summary>
		/// The popup is looked up by name on every open; removing each handler before adding it
		/// keeps repeated opens from subscribing twice.
		/// </summary>
		public void OpenSmurfInventoryPopup( bool goDirectlyToSmurfsTab = false )
		{
			// open the collectibles / inventory popup
			SmurfsInventoryPopup popup = PopupService.GetPopup<SmurfsInventoryPopup>("SmurfsInventoryPopup");

			popup.CloseEvent -= CloseSmurfInventoryPopup;
			popup.CloseEvent += CloseSmurfInventoryPopup;

			popup.PlayEvent -= HandlePopupPlayEvent;
			popup.PlayEvent += HandlePopupPlayEvent;

			// This needs to be set before open and close others.
			MissionPopupData data;
			data = new MissionPopupData();

			// With no displayed mission, the popup is set up with a default MissionPopupData.
			if (m_currentlyDisplayingMission != null)
			{
				HashSet<ItemGoal> itemGoals = m_missionService.GetItemGoals(m_currentlyDisplayingMission.missionId);
				data.itemGoals = new List<ItemGoal>(itemGoals).ToArray();
				data.localizedBlurb = Localization.GetText(m_currentlyDisplayingMission.missionStartBlurb);

				data.missionId = m_currentlyDisplayingMission.missionId;

				int playerNumber;
				int goalNumber;
				m_missionService.GetAllItemsProgress(out playerNumber, out goalNumber);

				// add 25% of goal to make the bar look longer
				int extraBars = Mathf.RoundToInt(goalNumber * .25f);
				// Example: a goal of 8 gives RoundToInt(2.0) = 2 extra, so the goal becomes 10 and
				// 8 collected items show as 0.8, short of a full bar.
				goalNumber += extraBars;
				// Only a goal of 0 reaches this point, since any positive goal stays positive;
				// forcing 1 makes the ratio equal to playerNumber.
				if (goalNumber == 0)
				{
					LogIt.Error( this, "Divide by zero attempt" );
					goalNumber = 1;
				}

				data.missionProgressRatio = (float)playerNumber/(float)goalNumber;
			}

			popup.SetupInventoryPopup(data);
			PopupService.OpenAndCloseOthers(popup);

			if (goDirectlyToSmurfsTab)
			{
				// The tab switch is requested after the popup has been opened.
				popup.GoToMivilinPaneWhenOpen();
			}
		}

		/// <summary>
		/// The popup is fetched again by name because no reference to it is kept.
		/// </summary>
		private void CloseSmurfInventoryPopup()
		{
			// reset popup
			var popup = PopupService.GetPopup<SmurfsInventoryPopup>("SmurfsInventoryPopup");
			popup.CloseEvent -= CloseSmurfInventoryPopup;
			popup.PlayEvent -= HandlePopupPlayEvent;

			PopupService.ClosePopup(popup);
			// Restores isPlayOk, clears input locks and hides the unlock badge, so the badge is
			// cleared whenever the inventory closes.
			isPlayOk = true;
			InputLocker.Reset();

			HideUnlockBadge();
		}

        public void OpenMissionProgressPopup(Transform scaleFrom = null)
		{
			// A non-null m_currentlyShowingPopup means the mission popup is open or still playing
			// its outro. HandlePopupOutroEndEvent clears it, as does a refused open below.
			if (m_currentlyShowingPopup != null)
			{
				LogIt.Error("BonusMissionHud", "OpenBonusMissionPopup sees there is already a popup assigned to m_currentlyShowingPopup");
				return;
			}

			if (m_missionService == null)
			{
				LogIt.Error( this, "OpenMissionProgressPopup has a null m_missionService" );
				return;
			}

            if ( PopupService == null )
            {
                LogIt.Error( this, "null PopupService" );
                return;
            }
				
			// open the mission progress popup
			m_currentlyShowingPopup = PopupService.GetPopup<MissionProgressPopup>("MissionProgressPopup");
            if ( m_currentlyShowingPopup == null )
            {
                LogIt.Error( this, "null m_currentlyShowingPopup" );
                return;
            }

            // A popup that is transitioning or already on, or a transitioning service, refuses the
            // open. This check and the ones after it set m_currentlyShowingPopup back to null
            // before returning, so the first check does not block later opens.
            bool isTransitioning = m_currentlyShowingPopup.isTransitioningOut || m_currentlyShowingPopup.isTransitioningIn;
            bool popupServiceIsTransitioning = PopupService.isTransitioning;
            bool isOn = m_currentlyShowingPopup.isOn;
            if ( isTransitioning || popupServiceIsTransitioning || isOn )
            {
                LogIt.Error( this, "Fix Popup Service so we can open popups while they are transitioning out. isTransitioning: "+PopupService.isTransitioning+", isTransitioningOut: "+m_currentlyShowingPopup.isTransitioningOut+", isTransitioningIn: "+m_currentlyShowingPopup.isTransitioningIn+", isOn: "+m_currentlyShowingPopup.isOn+", gameObjectActive: "+m_currentlyShowingPopup.gameObjectActive );
                m_currentlyShowingPopup = null;
                return;
            }
            
            m_currentlyDisplayingMission = m_missionService.GetCurrentMissionInfo();

            if ( m_currentlyDisplayingMission == null )
            {
                LogIt.Error( this, "null m_currentlyDisplayingMission" );
                m_currentlyShowingPopup = null;
                return;
            }

			if ( String.IsNullOrEmpty(m_currentlyDisplayingMission.missionId) )
			{
				LogIt.Error( this, "missing missionId" );
				m_currentlyShowingPopup = null;
				return;
			}

            // All input stays locked until ClosePopup, HandlePopupPlayEvent or
            // HandlePopupOutroEndEvent calls InputLocker.Reset.
            InputLocker.allowedInputs = InputLocker.Inputs.NONE;

            // Each handler is removed before it is added, so a reused popup instance never carries
            // two subscriptions.
            m_currentlyShowingPopup.CloseEvent -= ClosePopup;
            m_currentlyShowingPopup.CloseEvent += ClosePopup;

			m_currentlyShowingPopup.PlayEvent -= HandlePopupPlayEvent;
			m_currentlyShowingPopup.PlayEvent += HandlePopupPlayEvent;

			m_currentlyShowingPopup.OutroEndEvent -= HandlePopupOutroEndEvent;
			m_currentlyShowingPopup.OutroEndEvent += HandlePopupOutroEndEvent;

			MissionPopupData data = new MissionPopupData();

			HashSet<ItemGoal> itemGoals = m_missionService.GetItemGoals(m_currentlyDisplayingMission.missionId);
			data.itemGoals = new List<ItemGoal>(itemGoals).ToArray();
			data.localizedBlurb = Localization.GetText(m_currentlyDisplayingMission.missionStartBlurb);
	
			// Without a given transform, the popup scales from the mission button.
			scaleFrom = scaleFrom != null ? scaleFrom : m_missionButtonTransform;
			data.scaleFrom = scaleFrom;
	
			data.missionId = m_currentlyDisplayingMission.missionId;

			int playerNumber;
			int goalNumber;
			m_missionService.GetAllItemsProgress(out playerNumber, out goalNumber);

			// add 25% of goal to make the bar look longer
			int extraBars = Mathf.RoundToInt(goalNumber * .25f);
			// The same 25% padding as the inventory popup: a goal of 4 gets RoundToInt(1.0) = 1
			// extra and becomes 5.
			goalNumber += extraBars;
			if (goalNumber == 0)
			{
				LogIt.Error( this, "Divide by zero attempt" );
				goalNumber = 1;
			}

			data.missionProgressRatio = (float)playerNumber/(float)goalNumber;
			
			m_currentlyShowingPopup.PopulateMissionData(data);

			// Opening through the service closes any other open popup.
			PopupService.OpenAndCloseOthers(m_currentlyShowingPopup);
		}

		private void HandlePopupOutroEndEvent(QuameVio.Popups.IPopup popup)
		{
			// Only the outro end clears m_currentlyShowingPopup, so the progress popup counts as
			// showing until its outro has finished.
			m_currentlyShowingPopup.OutroEndEvent -= HandlePopupOutroEndEvent;
			m_currentlyShowingPopup = null;
			InputLocker.Reset();
		}

		private void HandlePopupPlayEvent()
		{
			// Both popups share this handler; a non-null m_currentlyShowingPopup selects the
			// progress popup, otherwise the inventory popup is closed.
			if (m_currentlyShowingPopup != null)
			{
				ClosePopup();
			}
			else
			{
				CloseSmurfInventoryPopup();
			}

			InputLocker.Reset();
			// Once the popup is closed, the collection HUD is asked to start gameplay.
			m_hud.HandleGameplayRequested();
		}

        private void ClosePopup()
        {
			// isPlayOk and input are restored before the null check, so they recover even when
			// there is no popup to close.
			isPlayOk = true;
			InputLocker.Reset();
            if (m_currentlyShowingPopup == null)
            {
                LogIt.Error( this, "null m_currentlyShowingPopup" );
                return;
            }
            // OutroEndEvent stays subscribed here; HandlePopupOutroEndEvent removes it when the
            // outro finishes.
            m_currentlyShowingPopup.CloseEvent -= ClosePopup;
			m_currentlyShowingPopup.PlayEvent -= HandlePopupPlayEvent;

            PopupService.ClosePopup(m_currentlyShowingPopup);

			// Raised right after the close request, without waiting for the outro to end.
			if ( MissionPopupClosed != null )
			{
				MissionPopupClosed();
			}
        }

        /// <summary>
        /// Hides the mission hud.
        /// </summary>
        private void Deactivate()
        {
            // With the mission cleared, a later inventory open builds default popup data.
            m_currentlyDisplayingMission = null;

            on = false;
            enabled = false;
        }
        #endregion Public Implementation
    }
}
