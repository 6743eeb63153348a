/*
 * View-model contract for a decoration's detail view: its price and data, a purchase check, and
 * buy, cancel and coin-shop actions.
 */
using System.ComponentModel;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public interface IDecorationDetailViewModel : IViewModel, INotifyPropertyChanged
	{
		int NpcPrice { get; }
		DecorationData NpcData { get; }

        bool CanUserPurchase();
		void BuyButtonClick();
		void CancelButtonClick();
        void OpenCoinShop();

	}
}
