using JetBrains.Annotations;
using QuameVio.UI;
using UnityEngine;

namespace QuameVio.UI
{
    /// <summary>
    /// Description: This script is used to adjust UI elements size when the device
    /// used has a different aspect ratio as all the devices we develop on
    /// It is important to remember that players phones may have the ratio BIELOW the minimum ratio we develop on,
    /// or ABOVE the ratio we test on, and scripts such as this one need to work in both ways
    /// </summary>
    [ExecuteInEditMode]
    public class SizeByModel : BaseByModel
    {
        #region Inspector

        [SerializeField] private Vector2 m_originalSizeDelta;
        [SerializeField] private Vector2 m_newSizeDelta;

        #endregion

        private RectTransform m_rectTransform;
        
        #region Main Methods

        [UsedImplicitly]
        private void Awake()
        {
            // Null without a RectTransform, in which case nothing is adjusted.
            m_rectTransform = transform as RectTransform;
        }

        protected override void RefreshUi()
        {
            if (null == m_rectTransform)
                return;

            var deviceNeedsAdjustment = GetDeviceNeedsAdjustment();

            m_rectTransform.sizeDelta = !deviceNeedsAdjustment ? m_originalSizeDelta : m_newSizeDelta;
        }

        protected override void TakeCurrentEditorValues()
        {
        }

        #endregion
    }
}
