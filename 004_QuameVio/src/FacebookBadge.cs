/*
 * Shows a Facebook connect badge that offers a reward, hides it when it should not be offered, and
 * runs the login flow when it is clicked. Start waits for the game constants. SetupCR then hides
 * the badge in any of these cases: the player is already linked, there is no reward, the device is
 * offline, the age rule fails or server time is missing. It also hides the badge when the sale
 * button ends up shown. A click hands control to a FacebookLoginFlowController. When the flow
 * finishes, a failure logs out of Facebook. A success sets a static flag and reloads the
 * Collection scene, and OnSceneLoaded consumes that flag after the reload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Audio;

public class FacebookBadge : MonoBehaviour
{
  private int loginReward;
  /// <summary>
  /// Static so the flag outlives this badge, which the Collection reload deactivates. It is set on
  /// a successful sync and cleared by the first OnSceneLoaded for Collection that sees it.
  /// </summary>
  private static bool doRewardOnSceneLoad;
  private FacebookLoginFlowController m_facebookLoginFlowController;
  private bool m_isDestroyed;
  private bool m_loadedNewScene;

  SmurfsSaveService SaveService
  {
    get { return SmurfsSaveService.Instance; }
  }

  void Start()
  {
    if (Application.internetReachability == NetworkReachability.NotReachable)
    {
      gameObject.SetActive(false);
    }
    
    SceneManager.sceneLoaded += OnSceneLoaded;

    // Constants may load later. In that case Setup runs from the event, and SetupCR removes the
    // subscription so the coroutine starts only once.
    if (GameConstants.ConstantsLoaded)
    {
      Setup();
    }
    else
    {
      GameConstants.ConstantsLoadedEvent += Setup;
    }
  }

  void Setup()
  {
    StartCoroutine(SetupCR());
  }

  IEnumerator SetupCR()
  {
    GameConstants.ConstantsLoadedEvent -= Setup;
    loginReward = GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");

    if (!string.IsNullOrEmpty(SaveService.playerData.facebookId) || FbService.instance.IsLoggedIn ||
        loginReward <= 0 || Application.internetReachability == NetworkReachability.NotReachable
        || !CoppaCompliance.AgeSet || !ServerTime.isServerTimeFetched || CoppaCompliance.IsMinor)
    {
      gameObject.SetActive(false);
    }

    // Polls once per frame until the sale button has left INITING, so the badge is hidden whenever
    // the sale button turns out to be shown.
    while (IamSaleButton.BtnStatus == IamSaleButton.Status.INITING)
    {
      yield return null;
    }

    if (IamSaleButton.BtnStatus == IamSaleButton.Status.SHOWN)
    {
      gameObject.SetActive(false);
    }

    // The controller is created last, so OnLoginClicked ignores clicks until setup, including the
    // sale-button wait, has finished.
    m_facebookLoginFlowController = new FacebookLoginFlowController();
  }

  public void OnLoginClicked()
  {
    if (!FbService.instance.IsInitialized || m_facebookLoginFlowController == null)
      return;

    Scene activeScene = SceneManager.GetActiveScene();
    Sony.Analytics.Basic_Event(activeScene.name.ToLower() + "_fbConnect");
    BindCallbacksAndLock();

    m_facebookLoginFlowController.StartFlow();

    // Disables the child button for the whole flow so a second click cannot start the flow again.
    // OnFacebookLoginFlowEnd turns it back on.
    Button btn = GetComponentInChildren<Button>();
    if (btn)
    {
      btn.interactable = false;
    }
  }

  void BindCallbacksAndLock()
  {
    m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
  }

  void UnbindCallbacksAndUnlock()
  {
    m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowEnd;
  }

  bool waitingForSaveServiceResponse;

  void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller)
  {
    UnbindCallbacksAndUnlock();

    if (controller.isFacebookLoginSuccessful)
    {
      m_loadedNewScene = false;
      SmurfsSaveService.cloudSyncSuccessful = false;
      // The flag is set here and cleared at the start of HandleFacebookAndPlayerSyncComplete, so
      // it stays true only for the length of that call.
      if (waitingForSaveServiceResponse)
      {
        //already waiting on callbacks from SaveService
        Debug.LogError("Response already in progress.");
      }

      waitingForSaveServiceResponse = true;
    }

    HandleFacebookAndPlayerSyncComplete(controller.isFacebookLoginSuccessful);

    Button btn = GetComponentInChildren<Button>();
    if (btn)
    {
      btn.interactable = true;
    }
  }

  void HandleLoginReward()
  {
    UnbindCallbacksAndUnlock();
  }

  /// <summary>
  /// Reacts only to the Collection scene, and only once per successful login, because the static
  /// flag is cleared before the reward handling runs.
  /// </summary>
  void OnSceneLoaded(Scene scene, LoadSceneMode mode)
  {
    if (scene.name != "Collection")
      return;

    if (doRewardOnSceneLoad)
    {
      doRewardOnSceneLoad = false;
      HandleLoginReward();
    }
  }

  protected virtual void HandleFacebookAndPlayerSyncComplete(bool syncSuccess)
  {
    waitingForSaveServiceResponse = false;
    if (!syncSuccess)
    {
      FbService.instance.LogOut();
    }
    else
    {
      doRewardOnSceneLoad = true;
      ReloadCollectionScene();
    }
  }

  private void ReloadCollectionScene()
  {
    // m_loadedNewScene prevents a second LoadLevel for the same success. OnFacebookLoginFlowEnd
    // resets it on every successful login.
    if (!m_loadedNewScene)
    {
      LoadingScreen.LoadLevel("Collection");
      m_loadedNewScene = true;
      try
      {
        if (!m_isDestroyed)
        {
          // Skipped after OnDestroy. A MissingReferenceException from a torn-down object is only
          // logged, and the badge is deactivated either way.
          StopAllCoroutines();
        }
      }
      catch (MissingReferenceException e)
      {
        LogIt.Error(this, "What to do about " + e + ": " + e.Message);
      }
    }

    gameObject.SetActive(false);
  }

  void OnDestroy()
  {
    m_isDestroyed = true;
  }
}
