/*
 * Manages the Facebook login button on the title screen. It hides itself on awake unless the
 * Facebook service is initialized and the player is logged out. Once initialization finishes, a
 * logged-out player whose age is set and who is thirteen or over sees it, in either a rewarded or
 * a non-rewarded layout. After a Facebook and player sync succeeds, it unlocks the button and
 * relabels it; the result is then passed to the title screen controller.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
    public class TitleFacebookButton : FacebookButton
    {
        [SerializeField] private GameObject _mRewardedParent;
        [SerializeField] private GameObject _mNonRewardedParent;

        protected override void OnAwake()
        {
            base.OnAwake();
            // Stays hidden until OnInitDone decides, or for good if the player is already logged
            // in.
            if (!FbService.instance.IsInitialized || FbService.instance.IsLoggedIn)
            {
                HideButton();
            }
        }

        protected override void OnInitDone()
        {
            if (FbService.instance.IsLoggedIn)
            {
                // don't just call ShowButton here because we might be in the result of a logout.
                HideButton();
            }
            else
            {
                // Any nonzero value of the constant turns the iOS native login override on; zero
                // turns it off.
                FbService.IosNativeLoginOverride = !(GameConstants.GetInt("FB_NATIVE_LOGIN_OVERRIDE") == 0);
                ShowButton();
            }
        }

        protected override void HandleFacebookAndPlayerSyncComplete(bool syncSuccess, bool playerIdChanged)
        {
            base.HandleFacebookAndPlayerSyncComplete(syncSuccess, playerIdChanged);
            // A failed sync leaves the lock and label unchanged.
            if (syncSuccess)
            {
                if (buttonLocker != null)
                {
                    // this has to happen regardless of whether a playerIdChange happened.
                    buttonLocker.RemoveLock(lockKey);
                }

                if (m_buttonText != null)
                {
                    m_buttonText.text = Frameworks.Localization.Localization.GetText("Logged In");
                }
            }

            // The controller gets the sync result whether or not the sync succeeded.
            var titleScreenController = FindObjectOfType<TitleScreenController>();
            titleScreenController.HandleFacebookAndPlayerSyncComplete(syncSuccess, playerIdChanged);
        }

        private void HideButton() => gameObject.SetActive(false);

        private void ShowButton()
        {
            LogIt.Garth(this, "ShowButton is running.");
            var currentScene = SceneManager.GetActiveScene();
            // A scene without "title" in its name is only logged; the button is still shown.
            if (string.IsNullOrEmpty(currentScene.name) || !currentScene.name.ToLower().Contains("title"))
            {
                LogIt.Error(this, "ShowButton running in unexpected scene " + currentScene.name);
            }

            // An unset age and an age under thirteen are both hidden, and the reward setup is
            // skipped.
            if (!CoppaCompliance.AgeSet || !CoppaCompliance.ThirteenOrOver)
            {
                if (gameObject != null)
                {
                    gameObject.SetActive(false);
                }
                return;
            }

            gameObject.SetActive(true);
            SmurfsSaveService saveService = FindObjectOfType<SmurfsSaveService>();

            // The reward layout needs save data with an empty facebookId, both the gift icon and
            // rewarded parent, and a positive loginReward; with loginReward 0 the non-rewarded
            // layout shows.
            var shouldShowReward = saveService != null && saveService.playerData != null
                                          && string.IsNullOrEmpty(saveService.playerData.facebookId)
                                          && m_giftIcon != null && _mRewardedParent != null && loginReward > 0;

                if (_mNonRewardedParent == null)
                {
                    LogIt.Error(this, "null _mNonRewardedParent");
                }
                else
                {
                    _mNonRewardedParent.SetActive(!shouldShowReward);
                }
                if(_mRewardedParent == null)
                {
                    LogIt.Error(this, "null _mRewardedParent");
                }
                else
                {
                    _mRewardedParent.SetActive(shouldShowReward);
                }
                

                if (shouldShowReward && m_giftIcon != null)
                {
                    LogIt.Garth(this, "Enabling m_giftIcon");
                    m_giftIcon.enabled = true;
                    // Scales the icon by 1.2 over one second, then back again, looping.
                    iTween.ScaleBy(m_giftIcon.gameObject,
                        iTween.Hash("amount", new Vector3(1.2f, 1.2f, 1.2f), "time", 1,
                            "easetype", iTween.EaseType.easeInBack, "looptype", iTween.LoopType.pingPong,
                            "onupdatetarget", gameObject));
                }
        }
    }
}
