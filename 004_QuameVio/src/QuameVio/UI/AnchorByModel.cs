using JetBrains.Annotations;
using QuameVio.UI;
using UnityEngine;

namespace QuameVio.UI
{
    /// <summary>
    /// Description: This script is used to adjust UI elements anchor positions when the device
    /// used has a different aspect ratio as all the devices we develop on
    /// </summary>
    [ExecuteInEditMode]
    public class AnchorByModel : BaseByModel
    {
        #region Inspector

        [SerializeField] private Vector3 m_originalAnchorPosition;  // UI elements original anchor position
        [SerializeField] private Vector3 m_newAnchorPosition;       // UI elements new anchor position

        #endregion

        private RectTransform m_rectTransform;

        #region Main Methods

        [UsedImplicitly]
        private void Awake()
        {
            // Left null when the object has no RectTransform, which makes RefreshUi do nothing.
            m_rectTransform = transform as RectTransform;
        }

        protected override void TakeCurrentEditorValues()
        {
        }

        protected override void RefreshUi()
        {
            if (m_rectTransform == null)
                return;

            bool deviceNeedsAdjustment = GetDeviceNeedsAdjustment();

            // Either position is applied as stored; a value left unset in the inspector puts the
            // element at the zero anchor.
            m_rectTransform.anchoredPosition3D = !deviceNeedsAdjustment ? m_originalAnchorPosition : m_newAnchorPosition;
        }

        #endregion
    }
}
