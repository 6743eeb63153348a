/*
 * Popup view model contract whose only data is the RewardData it shows.
 */
using System.ComponentModel;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
	public interface IMultiPurchaseSuccessPopupViewModel : IViewModel, INotifyPropertyChanged
	{
		RewardData RewardData { get; }
	}
}
