/*
 * Drives a Facebook login, then a player-data sync, then a one-time coin reward popup, reporting
 * completion through FinishEvent with the controller itself. StartFlow subscribes to the login
 * service's success, failure and cancel events and requests public profile, email and friends
 * permissions; each outcome unsubscribes all three. Success records the Facebook user, saves,
 * publishes a quest event and starts a sync whose result decides whether the reward popup opens.
 * Failure, cancellation, a failed sync, an already earned reward or a non-positive reward amount
 * end the flow straight away.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class FacebookLoginFlowController
	{
		public event Action<FacebookLoginFlowController> FinishEvent;

		#region Services
		private SmurfsSaveService SaveService
		{
			get { return SmurfsSaveService.Instance; }
		}

		private IPopupService PopupService
		{
			get { return NewPopupService.Instance; }
		}
		#endregion

		private string[] mivilinDesiredPermissions = new[]
		{
			"public_profile",
			"email",
			"user_friends"
		};

		public bool isActive { get; private set; }
		public bool isFacebookLoginSuccessful { get; private set; }
		private int m_facebookLoginRewardAmount;

		#region Flow control

		public void StartFlow()
		{
			isActive = true;

			StartFacebookLoginFlow();
		}

		private void EndFlow()
		{
			isActive = false;

			if (FinishEvent != null)
			{
				FinishEvent(this);
			}
		}

		#endregion

		#region FB Login

		private void StartFacebookLoginFlow()
		{
			FbService.instance.LoginSuccessEvent += OnFacebookLoginSuccess;
			FbService.instance.LoginFailedEvent += OnFacebookLoginFailed;
			FbService.instance.LoginCancelledEvent += OnFacebookLoginCanceled;
			FbService.instance.Login(mivilinDesiredPermissions);
		}

		private void OnFacebookLoginSuccess()
		{
			SaveService.SetFacebookUser(FbService.instance.UserID);
			SaveService.SyncPlayerData(OnSyncPlayerDataResult);
			// Save runs right after the sync is started, so it may run before the sync result
			// arrives.
			SaveService.Save();
			isFacebookLoginSuccessful = true;

			QuestEventBus.Publish(1001, 1);
		}

		private void OnSyncPlayerDataResult(bool isSuccessful)
		{
			// Login handlers stay subscribed until the sync reports back and are dropped here
			// whatever the result.
			EndFacebookLoginFlow();
			if (isSuccessful)
			{
				m_facebookLoginRewardAmount = GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");
				// The reward is granted once per player, and the earned flag is only set when the
				// popup is confirmed.
				if (SaveService.playerData.earnedFacebookIncent || m_facebookLoginRewardAmount <= 0)
				{
					EndFlow();
				}
				else
				{
					OpenFacebookLoginIncentivePopup();
				}
			}
			else
			{
				Debug.LogWarning("Syncing Failed.");
				EndFlow();
			}
		}

		private void OnFacebookLoginFailed(string errorMessage)
		{
			isFacebookLoginSuccessful = false;
			EndFacebookLoginFlow();
			EndFlow();
		}

		private void OnFacebookLoginCanceled()
		{
			isFacebookLoginSuccessful = false;
			EndFacebookLoginFlow();
			EndFlow();
		}

		private void EndFacebookLoginFlow()
		{
			FbService.instance.LoginSuccessEvent -= OnFacebookLoginSuccess;
			FbService.instance.LoginFailedEvent -= OnFacebookLoginFailed;
			FbService.instance.LoginCancelledEvent -= OnFacebookLoginCanceled;
		}

		#endregion

		#region Incentive Popup

		private void OpenFacebookLoginIncentivePopup()
		{
			PurchaseSuccessPopup popup = PopupService.GetPopup<PurchaseSuccessPopup>("FacebookLoginRewardPopup");
			popup.CloseEvent += OnFacebokLoginIncentivePopupConfirmClicked;
			popup.quantity = m_facebookLoginRewardAmount;
			PopupService.OpenAndGoToFrontOfQueue(popup);
		}

		private void OnFacebokLoginIncentivePopupConfirmClicked()
		{
			// Marking the reward earned here stops later flows from opening this popup again.
			SaveService.playerData.earnedFacebookIncent = true;
			SmurfInventory.AddCoins(m_facebookLoginRewardAmount, CoinEffector.GIFTFBCONNECT, null, false, Vector3.zero);
			SaveService.Save(true);
			CloseFacebookLoginIncentivePopup();
			EndFlow();
		}

		private void CloseFacebookLoginIncentivePopup()
		{
			PurchaseSuccessPopup popup = PopupService.GetPopup<PurchaseSuccessPopup>("FacebookLoginRewardPopup");
			popup.CloseEvent -= OnFacebokLoginIncentivePopupConfirmClicked;
			PopupService.ClosePopup(popup);
		}

		#endregion
	}
}
