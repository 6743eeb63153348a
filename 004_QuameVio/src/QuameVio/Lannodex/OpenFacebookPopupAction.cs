/*
 * A PlayMaker action that opens the Facebook connect popup. Apart from the minor check it opens
 * unconditionally, unless m_openOnlyOnSpecificConditions is set. In that case a remote constant
 * must allow it, the incentive must not have been earned, the player must be logged out, and
 * highestLevelCompletedIndex must be exactly 4 or 11. Confirm logs out a logged-in player;
 * otherwise it runs the login flow and reloads the active scene on success. Cancel detaches the
 * handlers, closes the popup and finishes. Apart from an early return at a gate, cancel is the
 * only path that calls Finish.
 */
using HutongGames.PlayMaker;
using UnityEngine.SceneManagement;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class OpenFacebookPopupAction : CollectionAction
    {
        /// <summary>
        /// When false, the constant, incentive, login and level checks are all skipped.
        /// </summary>
        public bool m_openOnlyOnSpecificConditions = false;

        FacebookLoginFlowController m_facebookLoginFlowController;

        /// <summary>
        /// Holds the confirm delegate attached last, so it can be detached before a new one is
        /// added and again on cancel. Without it, each entry would stack another confirm handler on
        /// the same popup.
        /// </summary>
        System.Action m_connectAction;

        public override void OnEnter()
        {
            base.OnEnter();

            if (CoppaCompliance.IsMinor)
            {
                LogIt.Mukul("Not Showing Facebook Connect Popup because of coppa.", null);
                Finish();
                return;
            }

            if (m_openOnlyOnSpecificConditions)
            {
                int showFBConnectInTreasureMaps;
                // If the constant is missing, the popup is allowed; only a stored 0 blocks it.
                if (GameConstants.TryGetInt("FBCONNECT_LEVEL_CONDITION_LOAD", out showFBConnectInTreasureMaps))
                {
                    bool showPopup = showFBConnectInTreasureMaps != 0;
                    if (showPopup == false)
                    {
                        LogIt.Mukul("Not Showing Facebook Connect Popup because swrve says not to.", null);
                        Finish();
                        return;
                    }
                }

                // These are exact indices, not thresholds, so an index of 5 or 10 does not open
                // the popup.
                if (saveService.playerData.earnedFacebookIncent == false && !FbService.instance.IsLoggedIn && (saveService.playerData.highestLevelCompletedIndex == 4 || saveService.playerData.highestLevelCompletedIndex == 11))
                {
                    OpenFacebookConnectPopup(); 
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                OpenFacebookConnectPopup();
            }
        }

        private void OpenFacebookConnectPopup()
        {
            // A new controller is created every time the popup opens.
            m_facebookLoginFlowController = new FacebookLoginFlowController();
            ConfirmCancelPopup facebookConnectPopup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            if (facebookConnectPopup != null)
            {
                System.Action connectAction = delegate () //Confirmation action
                {
                    if (FbService.instance.IsLoggedIn)
                    {
                        // A logged-in player is logged out, while the popup stays open and the
                        // action keeps waiting.
                        FbService.instance.LogOut();
                    }
                    else
                    {
                        // Popup input is disabled while the flow runs and re-enabled when it ends.
                        // After a failed login the popup stays open, so the player can try again
                        // or cancel.
                        facebookConnectPopup.interactable = false;

                        System.Action<FacebookLoginFlowController> facebookFlowControllerFinishAction = (FacebookLoginFlowController controller) =>
                        {
                            facebookConnectPopup.interactable = true;
                            if (controller.isFacebookLoginSuccessful)
                            {
                                // Popup listeners are cleared before the scene reload, and Finish
                                // is not called on this path.
                                facebookConnectPopup.ClearListeners();
                                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
                            }
                        };

                        m_facebookLoginFlowController.FinishEvent -= facebookFlowControllerFinishAction;
                        m_facebookLoginFlowController.FinishEvent += facebookFlowControllerFinishAction;
                        m_facebookLoginFlowController.StartFlow();
                    }
                };
                facebookConnectPopup.ConfirmEvent -= m_connectAction;
                m_connectAction = connectAction;
                facebookConnectPopup.ConfirmEvent += connectAction;
                // Removing before adding keeps a single cancel subscription when the same popup
                // instance is reused.
                facebookConnectPopup.CancelEvent -= HandleCloseFacebookConnectPopup; //Cancellation action
                facebookConnectPopup.CancelEvent += HandleCloseFacebookConnectPopup;

                popupService.OpenAndCloseOthers(facebookConnectPopup);
            }
        }

        private void HandleCloseFacebookConnectPopup()
        {
            ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            if (popup != null)
            {
                popup.CancelEvent -= HandleCloseFacebookConnectPopup;
                popup.ConfirmEvent -= m_connectAction;
                popupService.ClosePopup(popup);
            }
            // Finish runs even when the popup cannot be found.
            Finish();
        }
    }
}
