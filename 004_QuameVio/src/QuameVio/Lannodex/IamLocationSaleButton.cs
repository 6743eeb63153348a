/*
 * Shows a timed sale button for the location stored as NewLocationIdForSale in the saved player
 * data, with a countdown to NewLocationSaleEndTime. Awake hides the art and starts two coroutines.
 * One re-evaluates every frame whether the sale may show and refreshes the timer. The other asks
 * the Swrve SDK every five minutes for the message of the next location by required level.
 * Clicking requests the message keyed "iam.saleButton-<id>", and a fulfilled product whose id
 * names a location pack ends the sale by moving the end time to now.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sony;
using QuameVio;
using QuameVio.BubbleShooter;
using QuameVio.Purchasing;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class IamLocationSaleButton : MonoBehaviour
	{
		[SerializeField] private RectTransform m_artParent;
		[SerializeField] private Button m_saleButton;
		[FormerlySerializedAs("timerLabel")]
		[SerializeField] private Text m_timerLabel;

		private bool m_alreadyLoggedNoIamReady = false;

		/// <summary>
		/// Visibility here means the art parent, not this object. The polling loops test this
		/// component's own gameObject, so they keep running while the art is hidden, as long as the
		/// two objects differ.
		/// </summary>
		private bool IsVisible
		{
			get
			{
				return	null != m_artParent &&
						null != m_artParent.gameObject &&
						m_artParent.gameObject.activeInHierarchy;
			}
			set
			{
				if (null == m_artParent || null == m_artParent.gameObject)
				{
					LogIt.Error(this, "Cannoot set IsVisible to " + value + " on a null m_artParent or m_artParent.gameObject.");
				}
				else
				{
					m_artParent.gameObject.SetActive(value);
				}
			}
		}

		private void Awake()
		{
			IsVisible = false;
			Initialize();
		}

		public void Initialize()
		{
			StartCoroutine(UpdateSaleButtonUiRoutine());
			StartCoroutine(PreloadNextSaleRoutine());
		}

		private IEnumerator PreloadNextSaleRoutine()
		{
			// Repeats while this object is active and logs whether a message for the next
			// location's trigger is ready.
			while (gameObject.activeInHierarchy)
			{
				string nextIamTrigger = GetNextIamTriggerString();
				if (!string.IsNullOrEmpty(nextIamTrigger) && null != SwrveComponent.Instance && null != SwrveComponent.Instance.SDK)
				{
					var iam = SwrveComponent.Instance.SDK.GetBaseMessage(nextIamTrigger, null);
					bool saleIsReady = iam != null;
					LogIt.Log(this, "Attempted to preload location sale " + nextIamTrigger + ". saleIsReady: " + saleIsReady);
				}

				yield return WaitForFiveMinutes;
			}
		}

		private string GetNextIamTriggerString()
		{
			CollectionLocationData[] allLocations = CollectionLocationDatabase.Instance.GetAllLocations();
			var locations = new List<CollectionLocationData>(allLocations);
			locations.Sort(LocationSorter);

			// Two is added to the completed index. For example, index 4 gives 6, and the loop then
			// returns the first location, in ascending RequiredLevelNumber order, whose
			// requirement is above 6, or null when none is.
			int nextLevel = SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex + 1 + 1;

			for (int i = 0; i < locations.Count; i++)
			{
				if (nextLevel < locations[i].RequiredLevelNumber)
					return locations[i].Id;
			}

			return null;
		}

		/// <summary>
		/// Sorts ascending by RequiredLevelNumber; a negative result puts x first.
		/// </summary>
		private int LocationSorter(CollectionLocationData x, CollectionLocationData y)
		{
			return x.RequiredLevelNumber - y.RequiredLevelNumber;
		}

		private IEnumerator UpdateSaleButtonUiRoutine()
		{
			if (!gameObject.activeInHierarchy)
				yield break;

			// A do-while loop, so visibility is evaluated at least once after the activity check
			// and then once every frame.
			do
			{
				IsVisible = GetShouldWeShowSale();
				if (IsVisible)
					UpdateTimerText();

				yield return null;
			}
			while (gameObject.activeInHierarchy);
		}

		private void UpdateTimerText()
		{
			if (null == m_timerLabel)
			{
				LogIt.Error(this, "UpdateTimerText has no Text to update.");
				return;
			}

			SmurfsPlayerData playerData = null == SmurfsSaveService.Instance ? null : SmurfsSaveService.Instance.playerData;

			if (null == playerData)
			{
				LogIt.Error(this, "Cannot UpdateTimerText without playerData");
				m_timerLabel.text = string.Empty;
				return;
			}

			DateTime serverTime = ServerTime.GetCurrentServerDateTime();
			DateTime saleEndDateTime = new DateTime(playerData.NewLocationSaleEndTime);

			// Remaining time until the saved end tick, clamped at zero. For example, an end 90
			// seconds after server time leaves 1 minute 30 seconds, and a past end shows zero.
			TimeSpan timeDifference = saleEndDateTime - serverTime;

			if (timeDifference < TimeSpan.Zero)
				timeDifference = TimeSpan.Zero;

			m_timerLabel.text = timeDifference.ToColonSeparatedString();
		}

		private bool GetShouldWeShowSale()
		{
			// Checks run from global conditions (constants, network, age, purchasing) to player
			// data and the SDK; any failing check hides the button.
			if (!GameConstants.ConstantsLoaded)
				return false;

			if (Application.internetReachability == NetworkReachability.NotReachable)
				return false;

			if (CoppaCompliance.IsMinor)
				return false;

			if (!PurchaseService.Instance.PurchaseEnabled())
			{
				return false;
			}

			SmurfsPlayerData playerData = null == SmurfsSaveService.Instance ? null : SmurfsSaveService.Instance.playerData;

			if (null == playerData)
				return false;

			if (string.IsNullOrEmpty(playerData.NewLocationIdForSale))
				return false;

			if (null == SwrveComponent.Instance || null == SwrveComponent.Instance.SDK)
			{
				LogIt.Garth(this, "No sale because Swrve is not initialized.");
				return false;
			}

			var iamTrigger = GetIamTriggerString();

			if (string.IsNullOrEmpty(iamTrigger))
				return false;

			var iam = SwrveComponent.Instance.SDK.GetBaseMessage(iamTrigger, null);

			if (null == iam)
			{
				m_alreadyLoggedNoIamReady = true;

				return false;
			}

			long saleEndTime = playerData.NewLocationSaleEndTime;
			long nowTime = ServerTime.GetCurrentServerDateTime().Ticks;

			// A sale is shown up to and including its end tick; once server time passes that tick,
			// the button hides.
			if (nowTime > saleEndTime)
			{
				return false;
			}

			return true;
		}

		private void OnSalePurchased(Product p)
		{
			if (null == p || null == p.definition || string.IsNullOrEmpty(p.definition.id))
			{
				LogIt.Error(this, "Unexpected missing product info.");
				return;
			}

			string productId = p.definition.id;
			// Product ids are matched against three casings of the pack name, so
			// "bundle.locationPack1" matches; any other purchase is ignored.
			if (!productId.Contains("locationpack") &&
				!productId.Contains("locationPack") &&
				!productId.Contains("LocationPack"))
			{
				return;
			}

			SmurfsPlayerData playerData = null == SmurfsSaveService.Instance ? null : SmurfsSaveService.Instance.playerData;

			if (null == playerData)
			{
				LogIt.Error(this, "Could not end new location sale. Missing playerData.");
				return;
			}

			// Setting the end to now makes GetShouldWeShowSale return false on later frames once
			// server time moves past it, and the timer then reads zero.
			playerData.NewLocationSaleEndTime = ServerTime.GetCurrentServerDateTime().Ticks;
		}

		private void OnEnable()
		{
			// The handlers are added here and removed in OnDisable, so re-enabling the object does
			// not stack them.
			if (null == PurchaseService.Instance)
				LogIt.Error(this, "null PurchaseService.Instance");
			else
				PurchaseService.Instance.ProductFulfilled += OnSalePurchased;

			if (null == m_saleButton)
				LogIt.Error(this, "null m_saleButton");
			else
				m_saleButton.onClick.AddListener(HandleSaleButtonClicked);
		}

		private void OnDisable()
		{
			if (null != PurchaseService.Instance)
				PurchaseService.Instance.ProductFulfilled -= OnSalePurchased;

			if (null != m_saleButton)
				m_saleButton.onClick.RemoveListener(HandleSaleButtonClicked);
		}

		private void HandleSaleButtonClicked()
		{
			// Clicks are ignored while the loading screen is up.
			if (LoadingScreen.isLoading)
				return;

			// The trigger is built the same way as in GetShouldWeShowSale, so the requested
			// message is the one whose presence made the button visible.
			string iamTrigger = GetIamTriggerString();
			if (string.IsNullOrEmpty(iamTrigger))
				LogIt.Error(this, "missing iamTrigger");
			else
				IAM.Request(iamTrigger, null, null, "saleButton-" + SmurfsSaveService.Instance.playerData.NewLocationIdForSale);
		}

		private static string GetIamTriggerString()
		{
			if (null == SmurfsSaveService.Instance || null == SmurfsSaveService.Instance.playerData)
			{
				LogIt.Warn(nameof(IamLocationSaleButton), "Missing playerData");
				return null;
			}
			if (string.IsNullOrEmpty(SmurfsSaveService.Instance.playerData.NewLocationIdForSale))
			{
				LogIt.Log(nameof(IamLocationSaleButton), "No NewLocationIdForSale");
				return null;
			}

			// For example, the id "forest" gives the trigger "iam.saleButton-forest".
			return "iam.saleButton-" + SmurfsSaveService.Instance.playerData.NewLocationIdForSale;
		}

		private WaitForSeconds m_waitForFiveMinutesBackingField = null;
		/// <summary>
		/// Created once on first use and reused for every five-minute (300 second) wait, so no new
		/// object is allocated on each loop.
		/// </summary>
		private WaitForSeconds WaitForFiveMinutes
		{
			get
			{
				if (m_waitForFiveMinutesBackingField == null)
					m_waitForFiveMinutesBackingField = new WaitForSeconds(5f * 60f);
				return m_waitForFiveMinutesBackingField;
			}
		}
	}
}
