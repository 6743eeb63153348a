using System.ComponentModel;

namespace QuameVio.Windowing
{
    /// <summary>
    /// A view model: views bind to it and refresh on its PropertyChanged.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {
    }
}
