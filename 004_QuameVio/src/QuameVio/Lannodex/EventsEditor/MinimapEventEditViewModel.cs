/*
 * Holds the event being edited and the caller's save and close callbacks. ValidateAndSaveData
 * writes the form values into that event and passes it on, and HandleCloseButtonClicked forwards
 * the close request.
 */
using System;
using QuameVio.Windowing;

namespace QuameVio.Lannodex.EventsEditor
{
    public class MinimapEventEditViewModel : BaseViewModel,IMinimapEventEditViewModel
    {
        /// <summary>
        /// Its members are assigned through this property, so MinimapEventData is a reference type
        /// and edits land on the caller's own object.
        /// </summary>
        public MinimapEvent.MinimapEventData EventData { get; private set; }
        private Action CloseButtonAction;
        private Action<MinimapEvent.MinimapEventData> SaveDataAction;


        public MinimapEventEditViewModel(MinimapEvent.MinimapEventData _minimapEventData, Action<MinimapEvent.MinimapEventData> _saveDataAction, Action _closeButtonAction)
        {
            EventData = _minimapEventData;
            SaveDataAction = _saveDataAction;
            CloseButtonAction = _closeButtonAction;
        }

        public void ValidateAndSaveData(string eventId,string minVersion,string requiredLevel,string hoursBeforeComingSoon,string startTime,string endTime)
        {
            // Nothing is written into the shared event data unless both numbers can be read.
            int level, hours;
            // Example: a level of "12" with hours of "abc" returns here without saving and without
            // any message.
            if (!int.TryParse(requiredLevel, out level) || !int.TryParse(hoursBeforeComingSoon, out hours))
            {
                return;
            }
            // ID, version and both dates are stored as given; only the two numbers are validated.
            EventData.ID = eventId;
            EventData.minVersion = minVersion;
            EventData.requiredLevel = level;
            EventData.hoursBeforeComingSoon = hours;
            EventData.startDateTime = startTime;
            EventData.endDateTime = endTime;
          
            if (SaveDataAction != null)
            {
                SaveDataAction(EventData);
            }
        }

        public void HandleCloseButtonClicked()
        {
            if (CloseButtonAction != null)
            {
                CloseButtonAction();
            }
        }
    }
}
