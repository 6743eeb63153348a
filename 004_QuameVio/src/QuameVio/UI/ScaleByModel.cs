using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.iOS;

namespace QuameVio.UI
{
    /// <summary>
    /// Description: This script is used to adjust UI elements scale when the device
    /// used has a different aspect ratio as all the devices we develop on
    /// It is important to remember that players phones may have the ratio BIELOW the minimum ratio we develop on,
    /// or ABOVE the ratio we test on, and scripts such as this one need to work in both ways
    /// </summary>
    [ExecuteInEditMode]
    public class ScaleByModel : BaseByModel
    {
        #region Inspector

        [SerializeField] private Vector3 m_originalLocalScale;  // UI elements original local scale
        [SerializeField] private Vector3 m_newLocalScale;       // UI elements new local scale

        #endregion
        
        #region Main Methods

        protected override void RefreshUi()
        {
            if (null == transform)
                return;

            var deviceNeedsAdjustment = GetDeviceNeedsAdjustment();

            // A zero vector here hides the element, so both values need setting.
            transform.localScale = !deviceNeedsAdjustment ? m_originalLocalScale : m_newLocalScale;
        }

        protected override void TakeCurrentEditorValues()
        {
        }

        #endregion
    }
}
