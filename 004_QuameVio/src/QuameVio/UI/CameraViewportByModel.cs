using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

namespace QuameVio.UI
{
    /// <summary>
    /// Description: This script is used to adjust camera viewport, basically this moves the camera
    /// towards different present view areas, which is mainly used for the scene based popup camera
    /// that has layring issues with other UI elements and popups
    /// </summary>
    [ExecuteInEditMode]
    public class CameraViewportByModel : BaseByModel
    {
        #region Inspector

        [SerializeField] private Rect m_newViewPort;
        [SerializeField] private Rect m_originalViewPort;

        #endregion

        private Camera m_attachedCamera;
        /// <summary>
        /// An all-zero rect is taken to mean the original viewport was never set.
        /// </summary>
        private readonly Rect m_defaultRect = default(Rect);
        
        #region Main Methods

        [UsedImplicitly]
        private void Awake()
        {
            m_attachedCamera = GetComponent<Camera>();
        }

        protected override void RefreshUi()
        {
            if (null == m_attachedCamera)
                return;

            var deviceNeedsAdustment = GetDeviceNeedsAdjustment();

            // On regular screens an unset original leaves the camera's viewport untouched instead
            // of collapsing it to nothing.
            if (deviceNeedsAdustment)
                m_attachedCamera.rect = m_newViewPort;
            else if (m_originalViewPort != m_defaultRect)
                m_attachedCamera.rect = m_originalViewPort;
        }
        
        protected override void TakeCurrentEditorValues()
        {
        }

        #endregion
    }
}
