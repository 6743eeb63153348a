/*
 * ScriptableObject holding a serialized iOS model field. Its static IosModel property logs an
 * error and returns DeviceGeneration.Unknown on every call, without reading that field or
 * _instance.
 */
using UnityEngine;
using UnityEngine.iOS;

namespace QuameVio.UI
{
    public class UiSettings : ScriptableObject
    {
        #region Inspector

        [SerializeField]
        private DeviceGeneration m_testAsThisIosModel;

        private static UiSettings _instance;

        /// <summary>
        /// Returns the iOS model of the current device
        /// </summary>
        public static DeviceGeneration IosModel
        {
            get
            {
                LogIt.Error(nameof(UiSettings), "IosModel not supported on this platform.");
                return DeviceGeneration.Unknown;
            }
        }
        
        #endregion
    }
}
