using JetBrains.Annotations;
using QuameVio.UI;
using UnityEngine;

namespace QuameVio.UI
{
    /// <summary>
    /// Description: This script is used to adjust camera sizea when the device used has a different
    /// aspect ratio than all the devices we develop on
    /// </summary>
    [ExecuteInEditMode]
    public class CameraSizeByModel : BaseByModel
    {
        #region Inspector

        [SerializeField] private float m_originalSize;  // UI elements original camera size
        [SerializeField] private float m_newSize;       // UI elements new camera size

        #endregion

        private Camera m_attachedCamera;

        #region Main Methods

        [UsedImplicitly]
        private void Awake()
        {
            m_attachedCamera = GetComponent<Camera>();
        }

        protected override void RefreshUi()
        {
            if (m_attachedCamera == null)
                return;

            bool deviceNeedsAdjustment = GetDeviceNeedsAdjustment();

            m_attachedCamera.orthographicSize = !deviceNeedsAdjustment ? m_originalSize : m_newSize;
        }
        
        /// <summary>
        /// Stores the camera's current size into whichever slot matches the present screen aspect,
        /// so the editor view fills the original or the new value.
        /// </summary>
        protected override void TakeCurrentEditorValues()
        {
            if (m_attachedCamera == null)
                return;
            
            bool deviceNeedsAdjustment = GetDeviceNeedsAdjustment();

            if (deviceNeedsAdjustment)
                m_newSize = m_attachedCamera.orthographicSize;
            else
                m_originalSize = m_attachedCamera.orthographicSize;
        }

        #endregion
    }
}
