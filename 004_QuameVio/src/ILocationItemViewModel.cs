/*
 * View-model contract for one location entry. It offers read-only lock, current, seen and
 * coming-soon state, the unlock level and a thumbnail name, plus a navigation call and a click
 * event. Only the first-seen flag can be set, so the view can clear it after showing it.
 */
using System;
using QuameVio.Windowing;
using System.ComponentModel;


public interface ILocationItemViewModel : IViewModel, INotifyPropertyChanged
{
	string LocationNameLocalizationId { get; }
	bool LocationIsLocked { get; }
	bool IsCurrentLocation { get; }
	string ThumbnailFilename { get; }
	bool IsLocationSeen { get; }
    bool IsLocationSeenFirstTime { get; set; }
	bool IsComingSoon { get; }
	int UnlockLevelNumber { get; }
    
	void GoToLocation();

	event Action LocationClickedEvent;
}
