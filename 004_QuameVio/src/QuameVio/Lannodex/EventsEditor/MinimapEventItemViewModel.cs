/*
 * Row view model for one minimap event. It stores the event, whether it may be edited and two
 * callbacks, and forwards button clicks to those callbacks.
 */
using System;
using QuameVio.Windowing;

namespace QuameVio.Lannodex.EventsEditor
{
    public class MinimapEventItemViewModel : BaseViewModel, IMinimapEventItemViewModel
    {
        private Action<MinimapEvent.MinimapEventData> EditButtonAction;
        private Action<string> DeleteButtonAction;

   
        public MinimapEventItemViewModel(MinimapEvent.MinimapEventData _minimapEventData, bool _isEditable,Action<MinimapEvent.MinimapEventData> _editButtonAction,Action<string> _deleteButtonAction)
        {
            EventData = _minimapEventData;
            IsEditable = _isEditable;
            EditButtonAction = _editButtonAction;
            DeleteButtonAction = _deleteButtonAction;
        }

        public MinimapEvent.MinimapEventData EventData { get; private set; }
        public bool IsEditable { get; private set; }

    
        public void HandleEditButtonClick()
        {
            if (EditButtonAction != null)
            {
                // The edit handler receives the whole event object.
                EditButtonAction(EventData);
            }
        }

        public void HandleDeleteButtonClick()
        {
            if (DeleteButtonAction != null)
            {
                // The delete handler receives only the event ID, so it has to find the event by
                // that string.
                DeleteButtonAction(EventData.ID);
            }
        }

    }
}
