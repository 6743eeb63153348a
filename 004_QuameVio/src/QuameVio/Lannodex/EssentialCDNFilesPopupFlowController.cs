/*
 * Runs a popup flow that gets the player online and through a loading bar when their progress
 * needs decoration asset bundles. StartFlow either finishes at once or opens the
 * connect-to-internet popup; closing it either retries once the popup service is idle while still
 * offline, or opens the loading bar. The loading bar either closes, ending the flow and firing the
 * stored callback, or reports an internet failure, which loops back to the connect popup. Each
 * open subscribes to the popup's events and each close unsubscribes, so handlers don't stack
 * across retries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class EssentialCDNFilesPopupFlowController
	{
		private bool isDismissedDueToInternetFailure;

		private IPopupService popupService
		{
			get { return NewPopupService.Instance; }
		}

		private SmurfsSaveService saveService
		{
			get { return SmurfsSaveService.Instance; }
		}

		private SmurfDatabase npcDatabase
		{
			get { return SmurfDatabase.Instance; }
		}

		public bool isActive { get; private set; }
		public bool isDismissableBeforeFinishing { get; set; }

		private event Action FinishEvent;

		public void StartFlow(Action _finishCallback = null)
		{
			// Assignment replaces any earlier callback rather than adding to it.
			FinishEvent = _finishCallback;

			isActive = true;

			if (AreDecorationAssetBundlesRequired())
			{
				OpenConnectToInternetPopup();
			}
			else
			{
				EndFlow();
			}
		}

		private void EndFlow()
		{
			isActive = false;
			if (FinishEvent != null)
			{
				FinishEvent();
			}
		}

		private void OpenConnectToInternetPopup()
		{
			ClosePopup popup = popupService.GetPopup<ClosePopup>("ConnectToInternetPopup");
			popup.CloseEvent += ConnectToInternetCloseEvent;
			popupService.OpenAndCloseOthers(popup);
		}

		private void ConnectToInternetCloseEvent()
		{
			CloseConnectToInternetPopup();
		}

		private void CloseConnectToInternetPopup()
		{
			ClosePopup popup = popupService.GetPopup<ClosePopup>("ConnectToInternetPopup");
			popup.CloseEvent -= ConnectToInternetCloseEvent;
			popupService.ClosePopup(popup);

			// While still offline the same popup is reopened, and this loop continues until
			// reachability changes.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				CoroutineRunner.Instance.StartCoroutine(DelayOpenConnectToInternetPopup());
			}
			else
			{
				OpenLoadingBarPopup();
			}
		}
		
		private IEnumerator DelayOpenConnectToInternetPopup()
		{
			// Waits until the service is idle with no active popup before reopening.
			yield return new WaitWhile(() => popupService.isTransitioning || popupService.activePopup != null);

			OpenConnectToInternetPopup();
		}

		private void OpenLoadingBarPopup()
		{
			LoadingBarPopup popup = popupService.GetPopup<LoadingBarPopup>("LoadingBarPopup");
			popup.CloseEvent += LoadingBarPopupCloseEvent;
			popup.InternetFailure += HandleInternetFailureEvent;
			popup.isDismissableBeforeFinishing = isDismissableBeforeFinishing;
			popupService.OpenAndCloseOthers(popup);
		}

		private void LoadingBarPopupCloseEvent()
		{
			CloseLoadingBarPopup();
			EndFlow();
		}

		private void HandleInternetFailureEvent()
		{
			CloseLoadingBarPopup();
			CoroutineRunner.Instance.StartCoroutine(DelayOpenConnectToInternetPopup());
		}

		private void CloseLoadingBarPopup()
		{
			LoadingBarPopup popup = popupService.GetPopup<LoadingBarPopup>("LoadingBarPopup");
			popup.CloseEvent -= LoadingBarPopupCloseEvent;
			popup.InternetFailure -= HandleInternetFailureEvent;
			popupService.ClosePopup(popup);
		}

		public bool AreDecorationAssetBundlesRequired()
		{
			int requiredLevel = 49;
			// For example, a highest completed index of 47 gives 49 and requires the bundles,
			// while 46 gives 48 and falls through to the placemat check.
			int nextLevelIndex = saveService.playerData.highestLevelCompletedIndex + 2;
			if (nextLevelIndex >= requiredLevel)
			{
				return true;
			}

			// Otherwise any placed decoration unlocked outside the village and gym locations needs
			// the bundles; decorations without data are skipped.
			foreach (NpcPlacematData npcPlacementData in saveService.playerData.placematPositions.npcs)
			{
				if (npcDatabase.GetNpcType(npcPlacementData.npcId) == NpcType.DECORATION)
				{
					DecorationData decorationData;
					if (npcDatabase.TryGetDecorationData(npcPlacementData.npcId, out decorationData))
					{
						if (decorationData.npcUnlockLocation == "villageLocation" || decorationData.npcUnlockLocation == "gymLocation")
						{
							continue;
						}

						return true;
					}
				}
			}
			return false;
		}
	}
}
