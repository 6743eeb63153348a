using System;
using QuameVio.Windowing;

namespace QuameVio.Lannodex.EventsEditor
{
    /// <summary>
    /// Writes form values into the shared event data object, then calls the save action.
    /// </summary>
    public class MinimapEventEditViewModel : BaseViewModel,IMinimapEventEditViewModel
    {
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
           
            EventData.ID = eventId;
            EventData.minVersion = minVersion;
            // int.Parse throws on empty or non-numeric text; fields assigned before it have
            // already been changed on the shared object.
            EventData.requiredLevel = int.Parse(requiredLevel);
            EventData.hoursBeforeComingSoon = int.Parse(hoursBeforeComingSoon);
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
