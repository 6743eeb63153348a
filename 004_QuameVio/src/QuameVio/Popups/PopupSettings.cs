using UnityEngine;

namespace QuameVio.Popups
{
  /// <summary>
  /// Shared asset listing every popup config, plus fallback open and close sounds for popups that
  /// set none of their own.
  /// </summary>
  public class PopupSettings : ScriptableObject
  {
    /// <summary>
    /// Main Popup configeration object to use when defining popups.
    /// </summary>
    [SerializeField]
    public System.Collections.Generic.List<PopupConfig> m_popupConfigs;

    /// <summary>
    /// If your popup doesn't overwrite the open and close sound,
    /// it will fallback on this.
    /// </summary>
    [SerializeField]
    public AudioClip m_genericPopupOpenSFX;

    /// <summary>
    /// If your popup doesn't overwrite the open and close sound,
    /// it will fallback on this.
    /// </summary>
    [SerializeField]
    public AudioClip m_genericPopupCloseSFX;

    [SerializeField]
    public GameObject m_loadingIndicatorObject;
  }
}
