using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.iOS;

namespace QuameVio.UI
{
    /// <summary>
    /// Description: This class is used to be the base for UI elements that are dependent
    /// on the type of device the client is using
    /// </summary>
    public abstract class BaseByModel : MonoBehaviour
    {
        #region Inspector

        /// <summary>
        /// Not read by the shown check; the decision rests only on the aspect ratio.
        /// </summary>
        [UsedImplicitly]
        private readonly DeviceGeneration[] m_deviceModel = new DeviceGeneration[1] { DeviceGeneration.iPhoneX };

        #endregion
        
        #region Main Methods

        [UsedImplicitly]
        protected void Start()
        {
            RefreshUi();
        }

        /// <summary>
        /// Determines if the device being used needs UI adjustment
        /// </summary>
        protected bool GetDeviceNeedsAdjustment()
        {
            // Check is based on height : width ratio of the current device, ratio for iPhone X is: 812 : 375 --- 2.16
            // Any ratio larger than 1.8 can be considered a device that needs some adjusting on the UI

            float ratio = (float) Screen.height / (float) Screen.width;

            if (ratio >= 1.8f)
                return true;

            return false;
        }

        #endregion

        #region UI Refresh Methods

        /// <summary>
        /// Used to take the values from the scene which will then be used to properly set the
        /// appearance of the un-adjusted UI
        /// </summary>
        protected abstract void TakeCurrentEditorValues();
        
        /// <summary>
        /// Used to modify the appearance of the UI depending on the device that is used
        /// </summary>
        protected abstract void RefreshUi();
        
        #endregion
    }
}

/// <summary>
/// Static form of the same aspect test, for code that does not derive from the base class.
/// </summary>
public class ByModelUtility
{
    private static readonly UnityEngine.iOS.DeviceGeneration[] s_deviceModel = new UnityEngine.iOS.DeviceGeneration[1] { UnityEngine.iOS.DeviceGeneration.iPhoneX };
    
    
    /// <summary>
    /// Determines if the device being used needs UI adjustment
    /// </summary>
    static public bool IsDeviceNeedsAdjustment()
    {
        // Check is based on height : width ratio of the current device, ratio for iPhone X is: 812 : 375 --- 2.16
        // Any ratio larger than 1.8 can be considered a device that needs some adjusting on the UI

        float ratio = (float) UnityEngine.Screen.height / (float) UnityEngine.Screen.width;

        if (ratio >= 1.8f)
            return true;

        return false;
    }
}
