/*
 * Contract for the pane that lists minimap events. It exposes the current event database and the
 * CDN tool, removes events by minimap id, and handles the publish click.
 */
using System.ComponentModel;
using QuameVio.MinimapEvent;
using QuameVio.Windowing;

namespace QuameVio.Lannodex.EventsEditor
{
	public interface IMinimapEventsPaneViewModel : IViewModel, INotifyPropertyChanged
	{
		MinimapEventDatabase CurrentEventDatabase { get; }
		CDNEventsEditorTool CDNTool { get; }
		void RemoveEventFromDatabase(string minimapId);
		void HandlePublishButtonClicked();
	}

}
