/*
 * View-model contract for the locations pane. It holds location views and view models in two
 * dictionaries keyed by location id, and exposes all location data, a PlayMaker state machine,
 * click handlers and a call that saves a location as seen.
 */
using System.ComponentModel;
using System.Collections.Generic;
using QuameVio.Windowing;
using QuameVio.Lannodex.Collection;

namespace QuameVio.Lannodex
{
	public interface ILocationsPaneViewModel : IViewModel, INotifyPropertyChanged
	{
		bool ShouldShowFTUELocation { get; }
		Dictionary<string, LocationItemView> LocationItemViews { get; }
		Dictionary<string, ILocationItemViewModel> LocationItemViewModels { get; }
		CollectionLocationData [] GetAllLocations();
		PlayMakerFSM CollectionFSM { get; }
		void HandleLocationClicked(); 
		void FtueButtonClicked();
        void SaveLocationSeen(string locationId);
	}
}
