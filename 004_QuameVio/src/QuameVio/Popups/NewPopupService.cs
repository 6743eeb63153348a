using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Popups
{
  /// <summary>
  ///   The popup service: builds each popup from the prefab its config in the Resources asset
  ///   "PopupSettings" names, under the popup camera, keeps the open popups in a queue whose last
  ///   entry is in front, and plays the generic open and close sounds.
  /// </summary>
  public class NewPopupService : MonoBehaviour, IPopupService
  {
    private const string SettingsResourcePath = "PopupSettings";

    /// <summary>
    /// May stay null when the asset is missing, so every use checks it: GetKeys then gives an empty
    /// array and GetPopup gives null.
    /// </summary>
    private PopupSettings m_settings;
    private readonly Dictionary<string, IPopup> m_popups = new Dictionary<string, IPopup>();
    private readonly Dictionary<IPopup, PopupConfig> m_configs = new Dictionary<IPopup, PopupConfig>();
    private readonly List<IPopup> m_openPopups = new List<IPopup>();
    private GameObject m_loadingIndicator;

    public static NewPopupService Instance { get; private set; }

    public static void CreateInstance()
    {
      var serviceObject = new GameObject("NewPopupService");
      // The service, its camera and every popup under it survive scene loads.
      DontDestroyOnLoad(serviceObject);
      Instance = serviceObject.AddComponent<NewPopupService>();
      Instance.m_settings = Resources.Load<PopupSettings>(SettingsResourcePath);
      if (Instance.m_settings == null)
      {
        LogIt.Error(Instance, "Missing Resources asset " + SettingsResourcePath);
      }

      var cameraObject = new GameObject("PopupCamera");
      cameraObject.transform.SetParent(serviceObject.transform);
      Instance.PopupupCamera = cameraObject.AddComponent<Camera>();
      var attachObject = new GameObject("Popups");
      attachObject.transform.SetParent(cameraObject.transform);
      Instance.attachPoint = attachObject.transform;
    }

    public Camera PopupupCamera { get; private set; }

    public Transform attachPoint { get; private set; }

    public IPopup activePopup
    {
      // The last entry of m_openPopups is the front popup; null when none is open.
      get { return m_openPopups.Count > 0 ? m_openPopups[m_openPopups.Count - 1] : null; }
    }

    public bool isTransitioning
    {
      get
      {
        // Looks at every built popup, not only open ones, so a popup still playing its outro after
        // ClosePopup counts.
        foreach (IPopup popup in m_popups.Values)
        {
          if (popup.isTransitioningIn || popup.isTransitioningOut)
            return true;
        }
        return false;
      }
    }

    public bool LoadingIndicatorVisible
    {
      get { return m_loadingIndicator != null && m_loadingIndicator.activeSelf; }
      set
      {
        // Built on the first set, even a set to false; it has no config, so it never plays the
        // generic sounds.
        if (m_loadingIndicator == null && m_settings != null && m_settings.m_loadingIndicatorObject != null)
        {
          m_loadingIndicator = Instantiate(m_settings.m_loadingIndicatorObject, attachPoint);
        }
        if (m_loadingIndicator != null)
        {
          m_loadingIndicator.SetActive(value);
          // Moved after every popup under attachPoint on each set, so it stays in front of popups
          // opened earlier.
          m_loadingIndicator.transform.SetAsLastSibling();
        }
      }
    }

    public string[] GetKeys()
    {
      return m_settings == null ? new string[0] : m_settings.m_popupConfigs.ConvertAll(x => x.Key).ToArray();
    }

    /// <summary>
    ///   The popup of the key, built on first use; null for an unknown key or a prefab without T.
    /// </summary>
    public T GetPopup<T>(string popupKey) where T : class, IPopup
    {
      IPopup popup;
      // One instance per key, built once and then reused until a DestroyOnHide close drops it.
      if (!m_popups.TryGetValue(popupKey, out popup))
      {
        int index = m_settings == null ? -1 : m_settings.m_popupConfigs.FindIndex(x => x.Key == popupKey);
        if (index < 0)
        {
          LogIt.Error(this, "No popup config for " + popupKey);
          return null;
        }
        PopupConfig config = m_settings.m_popupConfigs[index];
        GameObject prefab = Resources.Load<GameObject>(config.ResourcePath);
        if (prefab == null)
        {
          LogIt.Error(this, "No popup prefab at " + config.ResourcePath);
          return null;
        }
        GameObject popupObject = Instantiate(prefab, attachPoint);
        // Stays inactive until Open, so building a popup shows nothing.
        popupObject.SetActive(false);
        popup = popupObject.GetComponent<IPopup>();
        if (popup == null)
        {
          LogIt.Error(this, config.ResourcePath + " holds no popup");
          // A prefab without IPopup leaves no object behind and is not cached, so the next call
          // tries again.
          Destroy(popupObject);
          return null;
        }
        m_popups[popupKey] = popup;
        m_configs[popup] = config;
      }
      // A popup of another type gives null here but stays cached under its key.
      return popup as T;
    }

    public void OpenAndCloseOthers(IPopup popup)
    {
      // Copied because ClosePopup removes from m_openPopups during the loop.
      foreach (IPopup other in m_openPopups.ToArray())
      {
        if (other != popup)
          ClosePopup(other);
      }
      Open(popup);
    }

    /// <summary>
    /// The same as Open: other open popups stay open, behind this one.
    /// </summary>
    public void OpenAndGoToFrontOfQueue(IPopup popup)
    {
      Open(popup);
    }

    public void ClosePopup(IPopup popup)
    {
      // A popup that is not open is left as it is, so closing twice plays the sound once.
      if (popup == null || !m_openPopups.Remove(popup))
        return;
      PopupConfig config;
      m_configs.TryGetValue(popup, out config);
      popup.isOn = false;
      if (!config.muteGenericCloseSFX && m_settings != null && m_settings.m_genericPopupCloseSFX != null)
        AudioManager.instance.PlaySoundEffect(m_settings.m_genericPopupCloseSFX);
      // The key is freed at once, so the next GetPopup builds a new one, while this object lives
      // until its outro ends.
      if (config.DestroyOnHide)
      {
        m_popups.Remove(config.Key);
        m_configs.Remove(popup);
        popup.OutroEndEvent += DestroyPopup;
      }
    }

    public void CloseAllPopups()
    {
      foreach (IPopup popup in m_openPopups.ToArray())
        ClosePopup(popup);
    }

    private void Open(IPopup popup)
    {
      if (popup == null)
        return;
      // Remove then Add puts an already open popup at the front without listing it twice.
      m_openPopups.Remove(popup);
      m_openPopups.Add(popup);
      popup.gameObjectActive = true;
      // Matches the queue: the front popup is also the last sibling under attachPoint.
      popup.gameObject.transform.SetAsLastSibling();
      popup.isOn = true;
      PopupConfig config;
      m_configs.TryGetValue(popup, out config);
      if (!config.muteGenericOpenSFX && m_settings != null && m_settings.m_genericPopupOpenSFX != null)
        AudioManager.instance.PlaySoundEffect(m_settings.m_genericPopupOpenSFX);
    }

    private void DestroyPopup(IPopup popup)
    {
      // Unsubscribed first, so the handler runs once per popup.
      popup.OutroEndEvent -= DestroyPopup;
      Destroy(popup.gameObject);
    }
  }
}
