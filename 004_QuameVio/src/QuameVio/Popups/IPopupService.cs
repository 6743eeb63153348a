using UnityEngine;

namespace QuameVio.Popups
{
  /// <summary>
  ///   Services for creating and interacting with popups.  
  /// </summary>
  public interface IPopupService
  {
    /// <summary>
    ///   Starts deactivation process for a specific popup.  
    /// </summary>
    /// <param name="popup">the popup to close</param>
    void ClosePopup(IPopup popup);
    /// <summary>
    ///   The popup currently being displayed.  This will be null if a popup is not being displayed.
    /// </summary>
    IPopup activePopup { get; }
    /// <summary>
    ///   Visibility of loading popup.  
    /// </summary>
    bool LoadingIndicatorVisible { get; set; }
    /// <summary>
    ///   Camera which will be rendering all popups on-screen.
    /// </summary>
    Camera PopupupCamera { get; }
    /// <summary>
    /// Returns any keys available.
    /// </summary>
    /// <returns></returns>
    string[] GetKeys();
    /// <summary>
    ///   Returns a popup the generic IPopup[T] type. 
    /// </summary>
    /// <param name="popupKey">key of popup to fetch</param>
    /// <typeparam name="T">Popup type (e.g. StartPopup)</typeparam>
    /// <returns></returns>
    T GetPopup<T>(string popupKey) where T : class, IPopup;
    /// <summary>
    /// Activates popup on-screen and closes the others.
    /// </summary>
    /// <param name="popup"></param>
    void OpenAndCloseOthers(IPopup popup);
    /// <summary>
    /// Service-wide flag; per-popup state is on IPopup.isTransitioningIn and isTransitioningOut.
    /// </summary>
    bool isTransitioning { get; }
    /// <summary>
    /// Closes every popup, whereas ClosePopup closes only one.
    /// </summary>
    void CloseAllPopups();
    /// <summary>
    /// An alternative to OpenAndCloseOthers that brings this popup to the front of the queue.
    /// </summary>
    void OpenAndGoToFrontOfQueue(IPopup popup);
    /// <summary>
    /// Transform that the service exposes for popups.
    /// </summary>
    Transform attachPoint { get; }
  }
}
