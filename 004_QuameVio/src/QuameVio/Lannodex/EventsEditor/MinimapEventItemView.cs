/*
 * One row in a list of minimap events. It shows the event ID and connects the edit and delete
 * buttons to the row's view model, but only when the view model marks the event editable.
 */
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex.EventsEditor
{
    public class MinimapEventItemView : BaseView<IMinimapEventItemViewModel>
    {
        [SerializeField]
        private Text m_eventId;
        [SerializeField]
        private Button m_editButton;
        [SerializeField]
        private Button m_deleteButton;

        protected override void RefreshView()
        {
            SetDisplay();
        }

        protected override void RefreshProperty(string key)
        {
            RefreshView();
        }

        /// <summary>
        /// Earlier listeners are removed on every refresh before AddListener runs, so one click
        /// invokes its handler once.
        /// </summary>
        private void SetDisplay()
        {
            m_eventId.text = ViewModel.EventData.ID;
            m_editButton.onClick.RemoveAllListeners();
            m_deleteButton.onClick.RemoveAllListeners();
            // A non-editable row keeps its buttons, but they have no listeners, so clicks do
            // nothing.
            if (ViewModel.IsEditable)
            {
                m_editButton.onClick.AddListener(ViewModel.HandleEditButtonClick);
                m_deleteButton.onClick.AddListener(ViewModel.HandleDeleteButtonClick);
            }
        }

        private void OnDestroy()
        {
            // Drops the listeners added in SetDisplay when the row is destroyed.
            m_editButton.onClick.RemoveAllListeners();
            m_deleteButton.onClick.RemoveAllListeners();
        }


    }
}
