/*
 * Contract for the view model behind the minimap-event edit form. It exposes the event being
 * edited. ValidateAndSaveData takes every field as a raw string, so parsing and validating them is
 * left to the implementer.
 */
using System.ComponentModel;
using QuameVio.MinimapEvent;
using QuameVio.Windowing;

namespace QuameVio.Lannodex.EventsEditor
{
	public interface IMinimapEventEditViewModel : IViewModel, INotifyPropertyChanged
	{
		MinimapEventData EventData { get; }
		void HandleCloseButtonClicked();
		void ValidateAndSaveData(
			string eventId,
			string minVersion,
			string requiredLevel,
			string hoursBeforeComingSoon,
			string startTime,
			string endTime);
	}
}
