/*
 * Contract for one row in the minimap-event list. It exposes the row's event data and an
 * IsEditable flag, and takes edit and delete clicks.
 */
using System.ComponentModel;
using QuameVio.MinimapEvent;
using QuameVio.Windowing;

namespace QuameVio.Lannodex.EventsEditor
{
	public interface IMinimapEventItemViewModel : IViewModel, INotifyPropertyChanged
	{
		MinimapEventData EventData { get; }
		bool IsEditable { get; }
		void HandleEditButtonClick();
		void HandleDeleteButtonClick();
	}
}
