using JetBrains.Annotations;
using UnityEngine;

namespace QuameVio.UI
{
    /// <summary>
    /// Description: This script is used to adjust UI elements position when the device
    /// used has a different aspect ratio as all the devices we develop on
    /// It is important to remember that players phones may have the ratio BIELOW the minimum ratio we develop on,
    /// or ABOVE the ratio we test on, and scripts such as this one need to work in both ways
    /// </summary>
    [ExecuteInEditMode]
    public class PositionByModel : BaseByModel
    {
        #region Inspector

        [SerializeField] private Vector3 m_originalLocalPosition; // UI elements original local position
        [SerializeField] private Vector3 m_newLocalPosition;      // UI elements new local position

        #endregion
        
        #region Main methods

        protected override void RefreshUi()
        {
            // Never true on a live component; transform is always present.
            if (null == transform)
                return;

            var deviceNeedsAdjustment = GetDeviceNeedsAdjustment();

            transform.localPosition = !deviceNeedsAdjustment ? m_originalLocalPosition : m_newLocalPosition;
        }

        protected override void TakeCurrentEditorValues()
        {
        }

        #endregion
    }
}
