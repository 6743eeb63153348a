/*
 * A PlayMaker action that may show the Facebook connect popup when its state is entered. Most
 * entries finish at once because a guard fails: the popup has already been opened this run, the
 * player is a minor, the Facebook service is not ready or is already logged in, there is no save
 * progress, or a remote constant turns it off. After the popup opens, the action waits for the
 * user. Cancel closes the popup and finishes. Confirm runs the login flow, which either reloads
 * the scene or closes the popup and finishes. The handlers are attached in
 * OpenFacebookConnectPopup and removed in CloseFacebookConnectPopup.
 */
using HutongGames.PlayMaker;
using UnityEngine.SceneManagement;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class FacebookConnectAction : CollectionAction
    {
        /// <summary>
        /// Static, so every instance shares it for the life of the process, scene reloads included.
        /// It is set only after the popup has actually been opened.
        /// </summary>
        private static bool _sHasLoadedFromTitle = false;
        FacebookLoginFlowController m_facebookLoginFlowController;

        public override void Awake()
        {
            base.Awake();
            // Each action instance gets one login flow controller, and every confirm reuses it.
            m_facebookLoginFlowController = new FacebookLoginFlowController();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (_sHasLoadedFromTitle)
            {
                LogIt.Garth(this, "Not Showing Facebook Connect Popup because we have alreayd loaded from the Title.");
                Finish();
                return;
            }

            if (CoppaCompliance.IsMinor)
            {
                LogIt.Garth(this, "Not Showing Facebook Connect Popup because of coppa.");
                Finish();
                return;
            }

            // A missing or uninitialized service stops the popup, and so does a session that is
            // already logged in.
            if(FbService.instance == null || FbService.instance.IsInitialized == false || FbService.instance.IsLoggedIn == true)
            {
                LogIt.Garth(this, "Not Showing Facebook Connect Popup because FbService is not ready or we are already logged in.");
                Finish();
                return;
            }

            // Missing save data or a negative highestLevelCompletedIndex stops the popup.
            if(saveService == null || saveService.playerData == null || saveService.playerData.highestLevelCompletedIndex < 0)
            {
                LogIt.Garth(this, "Not Showing Facebook Connect Popup because we can't find player data or the player has not beaten a level yet.");
                Finish();
                return;
            }

            int showFBConnect;
            // If the constant is missing, the popup stays enabled; only a stored value of 0 turns
            // it off.
            if (GameConstants.TryGetInt("FBCONNECT_INITIAL_COLLECTION_LOAD", out showFBConnect))
            {
                bool showPopup = showFBConnect != 0;
                if (showPopup == false)
                {
                    LogIt.Garth(this, "Not Showing Facebook Connect Popup because swrve says not to.");
                    Finish();
                    return;
                }
            }

            LogIt.Garth(this, "Opening FacebookConnect popup.");

            OpenFacebookConnectPopup();
            // The action does not call Finish here. It stays active until a popup handler calls
            // Finish or the scene reloads.
            _sHasLoadedFromTitle = true;
        }

        private void OpenFacebookConnectPopup()
        {
            ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");

            popup.CancelEvent += HandleCloseEvent;
            popup.ConfirmEvent += HandleConfirmEvent;

            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void HandleCloseEvent()
        {
            CloseFacebookConnectPopup();
            Finish();
        }

        private void HandleConfirmEvent()
        {
            ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            // Popup input is blocked while the login flow runs, and
            // HandleFacebookLoginFlowEndEvent turns it back on.
            popup.interactable = false;

            m_facebookLoginFlowController.FinishEvent += HandleFacebookLoginFlowEndEvent;
            m_facebookLoginFlowController.StartFlow();
        }

        private void HandleFacebookLoginFlowEndEvent(FacebookLoginFlowController controller)
        {
            ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful)
            {
                CloseFacebookConnectPopup();
                // On a successful login the active scene reloads through LoadingScreen, and Finish
                // is not called on this path.
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
            else
            {
                CloseFacebookConnectPopup();
                Finish();
            }
        }
        private void CloseFacebookConnectPopup()
        {
            // The popup is looked up again by name, so the handlers come off only if GetPopup
            // returns the same instance that was subscribed when the popup opened.
            ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");       
            popup.CancelEvent -= HandleCloseEvent;
            popup.ConfirmEvent -= HandleConfirmEvent;

            popupService.ClosePopup(popup);
        }
    }
}
