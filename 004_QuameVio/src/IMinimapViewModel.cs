/*
 * Declares a minimap view model that raises property changes and handles play button clicks.
 */
using System.ComponentModel;
using QuameVio.Windowing;

public interface IMinimapViewModel : IViewModel, INotifyPropertyChanged
{
    void HandlePlayButtonClicked();
}
