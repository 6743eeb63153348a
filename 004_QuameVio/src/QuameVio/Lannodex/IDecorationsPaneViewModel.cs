/*
 * View-model contract for the decorations pane, with queries and actions keyed by location id. The
 * view lists decorations, counts unseen ones and reads or clears the recently unlocked id per
 * location. It also buys or places items at a screen position and reports tab clicks and pane
 * loading.
 */
using System.ComponentModel;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
	public interface IDecorationsPaneViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// The return type is nested in the concrete DecorationsPaneViewModel, so code using this
		/// interface also depends on that class.
		/// </summary>
		List<DecorationsPaneViewModel.DecorationItemData> GetDecorationsForLocation(string locationId);
		void PlaceDecoration(Vector3 position, string npcId);
		void BuyDecoration(DecorationsPaneViewModel.DecorationItemData itemData, Vector3 position);
		void InfoButtonClicked();
		void OpenCoinShop();
		int GetUnseenNpcCountForLocation(string locationId);
		string GetRecentlyUnlockedId(string location);
		void ClearRecentlyUnlockedId(string locationId);
		void HandleTabClickedEvent(string locationId);
		void PaneLoaded();
		bool IsLocationUnlocked(string locationId);
		string GetCurrentLocation();
        bool IsStoreFTUEShown();
	}
}
