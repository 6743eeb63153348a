/*
 * PlayMaker collection action announcing a collection location unlocked at the player's highest
 * completed level index. The village and gym locations and any already unlocked location finish
 * without a popup. Otherwise it opens the new-location popup; closing it closes every popup,
 * records the location as seen and current, saves, and sends the background-change event to the
 * collection FSM, then refreshes the badge, adds the location to the unlocked list, starts its
 * sale when none is running and finishes.
 */
using HutongGames.PlayMaker;
using Newtonsoft.Json.Utilities;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class UnlockLocationAction : CollectionAction
	{
		private const string LocationBackgroundChangeEventName = "LocationBackgroundChange";
		
		private Collection.CollectionLocationData m_locationData;
		private int m_highestLevelCompletedIndex;

		private const string FirstLocationId = "villageLocation";
		private const string SecondLocationId = "gymLocation";
		private const string PopupKey = "NewLocationPopup";

		public override void OnEnter()
		{
			base.OnEnter();
			var locationDb = Collection.CollectionLocationDatabase.Instance;

			m_highestLevelCompletedIndex = saveService.playerData.highestLevelCompletedIndex;

			// Looks up by the completed index itself, unlike the booster action, which adds one.
			if (locationDb.TryGetLocationUnlockedAtLevelIndex(m_highestLevelCompletedIndex, out m_locationData))
			{
				if (m_locationData.Id != FirstLocationId && m_locationData.Id != SecondLocationId && !saveService.playerData.UnlockedCollectionLocations.Contains(m_locationData.Id))
				{
					OpenLocationUnlockedPopup();
				}
				else
				{
					Finish();
				}
			}
			else
			{
				Finish();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		private void OpenLocationUnlockedPopup()
		{
			var popup = popupService.GetPopup<NewLocationPopupView>(PopupKey);
			popup.ViewModel = new NewLocationPopupViewModel(m_locationData);
			popup.CloseEvent += OnPopupClosedClicked;
			popupService.OpenAndGoToFrontOfQueue(popup);
		}

		private void OnPopupClosedClicked()
		{
			CloseLocationUnlockedPopup();

			PanesController.RefreshLocationsBadge();

			if (!saveService.playerData.UnlockedCollectionLocations.Contains(m_locationData.Id))
			{
				saveService.playerData.UnlockedCollectionLocations.Add(m_locationData.Id);
			}

			CollectionLocationHelper.StartLocationSaleIfNoneRunning(m_locationData.Id, saveService);
			
			Finish();
		}

		private void CloseLocationUnlockedPopup()
		{
			var popup = popupService.GetPopup<NewLocationPopupView>(PopupKey);
			popup.CloseEvent -= OnPopupClosedClicked;
			popupService.ClosePopup(popup);

			SmurfsSaveService.Instance.playerData.locationsSeenInventory.AddDistinct(m_locationData.Id);
			
			NewPopupService.Instance.CloseAllPopups();
			// Makes the new location the current one before the save below persists it.
			SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId = m_locationData.Id;

			if (!SmurfsSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id))
			{
				SmurfsSaveService.Instance.playerData.locationsSeenInventory.Add(m_locationData.Id);
			}

			SmurfsSaveService.Instance.Save();

			// Sent last, after the current location id is saved, so the FSM sees the new id.
			collectionController.CollectionFSM.SendEvent(LocationBackgroundChangeEventName);
		}
	}
}
