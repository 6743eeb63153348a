/*
 * Declares the serialized UI fields of a debug popup: a player id text, a status text, an id input
 * field with a toggle for the id's kind, a submit button, and loading state; no behaviour is
 * defined.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class CopyPlayerDataDebugPopup : ClosePopup
    {
        #region Serialized Fields
        [SerializeField]
        private Text m_myPlayerIdText;

        [SerializeField]
        private Text m_statusText;

        [SerializeField]
        private InputField m_playerIdInputField;

        [SerializeField]
        private Toggle m_isFacebookIdToggle;

        [SerializeField]
        private Button m_submitButton;
        #endregion Serialized Fields

        private bool m_isLoading;
        private string m_playerIdLoading;
    }
}
