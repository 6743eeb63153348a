/*
 * Keeps a Facebook button's label and gift icon in step with the login state reported by
 * FbService. The label moves between initializing, connect, connecting and log out, and the gift
 * shows only while logged out with the connect incentive not yet earned. OnEnable subscribes to
 * FbService events and sets the initial state, and OnDisable removes those subscriptions. Each
 * login success or failure is sent as an analytics event. A success also registers a one-shot
 * handler on the save service's cloud sync, which forwards to the virtual
 * HandleFacebookAndPlayerSyncComplete for subclasses. The click handler itself only records an
 * analytics event.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
  public class FacebookButton : MonoBehaviour
  {
    [SerializeField]
    private string placementName;

    [SerializeField]
    private GameObject m_giftGameObject;

    /// <summary>
    /// Localization keys, resolved through Localization.GetText when the label changes.
    /// </summary>
    private const string disconnectKey = "Log Out";
    private const string connectKey = "Connect";
    private const string initKey = "FacebookInitializing";
    private const string connectingKey = "FacebookConnecting";

    [SerializeField]
    string collectionSceneName = "Collection";

    bool m_loadedNewScene;

    Button m_button;
    public Text m_buttonText;

    [SerializeField]
    protected ButtonLocker buttonLocker;

    [SerializeField]
    protected string lockKey = "FacebookButton";

    [SerializeField]
    protected Image m_giftIcon;

    /// <summary>
    /// Read from the constants on every access. LogFacebookConnectedEvent treats any nonzero value
    /// as an incentivized login.
    /// </summary>
    public int loginReward
    {
      get { return GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2"); }
    }

    SmurfsSaveService SaveService
    {
      get { return SmurfsSaveService.Instance; }
    }

    /// <summary>
    /// OnEnable uses m_button, and Unity runs Awake before OnEnable, so the button is cached by the
    /// time listeners are added. OnAwake is the subclass hook.
    /// </summary>
    void Awake()
    {
      m_button = GetComponent<Button>();
      m_buttonText = GetComponentInChildren<Text>();
      OnAwake();
    }

    protected virtual void OnAwake()
    {
    }

    /// <summary>
    /// Called once the cloud sync that follows a login from this button has succeeded.
    /// </summary>
    protected virtual void HandleFacebookAndPlayerSyncComplete(bool syncSuccess, bool playerIdChanged)
    {
    }

    /// <summary>
    /// One-shot: it unsubscribes itself before forwarding, so a later cloud sync does not call the
    /// subclass again. It always reports success.
    /// </summary>
    void HandleCloudSyncAfterLogin(bool playerIdChanged)
    {
      SaveService.CloudSyncSuccessfulEvent -= HandleCloudSyncAfterLogin;
      HandleFacebookAndPlayerSyncComplete(true, playerIdChanged);
    }

    /// <summary>
    /// Chooses one of three label states. When the service is not initialized yet, this path also
    /// asks it to initialize.
    /// </summary>
    void InitializeButton()
    {
      if (!FbService.instance.IsInitialized)
      {
        SetUpButtonForInitializing();
      }
      else if (FbService.instance.IsLoggedIn)
      {
        SetUpButtonForAlreadyLoggedIn();
      }
      else
      {
        SetUpButtonForFreshLogin();
      }
    }

    void OnEnable()
    {
      m_button.onClick.AddListener(HandleOnClick);
      FbService.instance.LoginStartedEvent += HandleLoginStarted;
      FbService.instance.LoginSuccessEvent += HandleLoginSuccess;
      FbService.instance.LoginFailedEvent += HandleLoginFailed;
      FbService.instance.LoginCancelledEvent += HandleLoginCancelled;
      FbService.instance.LogoutEvent += HandleLogout;

      // Applies the post-init state at once when the service is ready. Otherwise it waits for
      // FacebookInitDoneEvent, and InitializeButton below shows the initializing label in the
      // meantime.
      if (FbService.instance.IsInitialized)
      {
        HandleFacebookInitDoneEvent();
      }
      else
      {
        FbService.instance.FacebookInitDoneEvent += HandleFacebookInitDoneEvent;
      }
      
      InitializeButton();
    }

    void OnDisable()
    {
      // Removes the subscriptions only when the age is set and the player is not a minor.
      // Otherwise the handlers added in OnEnable stay attached.
      if (!CoppaCompliance.AgeSet || CoppaCompliance.IsMinor)
        return;

      m_button.onClick.RemoveListener(HandleOnClick);
      FbService.instance.LoginStartedEvent -= HandleLoginStarted;
      FbService.instance.LoginSuccessEvent -= HandleLoginSuccess;
      FbService.instance.LoginFailedEvent -= HandleLoginFailed;
      FbService.instance.LoginCancelledEvent -= HandleLoginCancelled;
      FbService.instance.FacebookInitDoneEvent -= HandleFacebookInitDoneEvent;
      FbService.instance.LogoutEvent -= HandleLogout;
    }

    protected void SetUpButtonForInitializing()
    {
      if (m_buttonText)
      {
        m_buttonText.text = Localization.GetText(initKey);
      }
			// Initialization finishes asynchronously through FacebookInitDoneEvent, which OnEnable
			// subscribed to when the service was not ready.
			FbService.instance.InitService();
    }

    public void SetUpButtonForFreshLogin()
    {
      if (m_buttonText)
      {
        m_buttonText.text = Localization.GetText(connectKey);
      }
      if (m_giftGameObject)
      {
        // The gift is shown only until the player data records that the Facebook incentive was
        // earned.
        m_giftGameObject.SetActive(!SmurfsSaveService.Instance.playerData.earnedFacebookIncent);
      }
    }

    public void SetUpButtonForAlreadyLoggedIn()
    {
      if (m_buttonText)
      {
        m_buttonText.text = Localization.GetText(disconnectKey);
      }
      if (m_giftGameObject)
      {
        m_giftGameObject.SetActive(false);
      }
    }

    public void SetUpButtonForConnectingInProgress()
    {
      if (m_buttonText)
      {
        m_buttonText.text = Localization.GetText(connectingKey);
      }
    }

    void HandleFacebookInitDoneEvent()
    {
      if (FbService.instance.IsLoggedIn)
      {
        SetUpButtonForAlreadyLoggedIn();
      }
      else
      {
        SetUpButtonForFreshLogin();
      }

      OnInitDone();
    }

    protected virtual void OnInitDone()
    {

    }

    void HandleLogout()
    {
      SetUpButtonForFreshLogin();
    }

    void HandleLoginSuccess()
    {
      SetUpButtonForAlreadyLoggedIn();
      // Removing before adding keeps exactly one subscription even if login success fires more
      // than once before a sync completes.
      SaveService.CloudSyncSuccessfulEvent -= HandleCloudSyncAfterLogin;
      SaveService.CloudSyncSuccessfulEvent += HandleCloudSyncAfterLogin;
      LogFacebookConnectedEvent(true);
    }

    void HandleLoginStarted()
    {
      SetUpButtonForConnectingInProgress();
    }

    void HandleLoginCancelled()
    {
      // Cancelling or failing restores whichever label matches the service's current state rather
      // than forcing the connect label.
      InitializeButton();
      LogFacebookConnectedEvent(false);
    }

    void HandleLoginFailed(string obj)
    {
      LogIt.Garth(this, "Received failed loging result: " + obj);
      InitializeButton();
      LogFacebookConnectedEvent(false);
    }

    void LogFacebookConnectedEvent(bool success)
    {
      Dictionary<string, object> facebookVariables = new Dictionary<string, object>();
      facebookVariables.Add("placement", placementName);
      facebookVariables.Add("success", success);
      if (SmurfsSaveService.Instance != null && SmurfsSaveService.Instance.playerData != null)
      {
          // Reports the completed index plus two. For example, a highest completed index of 4 is
          // sent as levelNumber 6.
          facebookVariables.Add("levelNumber", SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex + 2);
      }

      facebookVariables.Add("wasIncentivized", loginReward == 0 ? false : true);

      Sony.Analytics.Custom_Event("facebookConnected", facebookVariables);
      if (success)
      {
        // Only a successful connect also sends the in-app message request.
        Sony.IAM.Request("iam.social.facebookConnected", null, null, null);
      }
      else
      {
        LogIt.Log(Time.frameCount + " Failed to connect to Facebook.");
      }
    }

    void HandleOnClick()
    {
      // The event name comes from the active scene in lower case. A scene named Collection gives
      // "collection_fbConnect".
      Sony.Analytics.Basic_Event(SceneManager.GetActiveScene().name.ToLower() + "_fbConnect");
    }
  }
}
