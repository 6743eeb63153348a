/*
 * Connects the in-level HUD widgets to the running bubble shooter: Bind subscribes handlers to the
 * shooter, its board and launcher, the super meter and the booster buttons, and UnBind removes
 * them. Booster presses go through HandleBoosterButtonClicked, which either toggles a booster in
 * the launcher, moving one unit between inventory and shooter, or opens a buy popup held in the
 * single m_currentBuyBoosterPopup slot. Buying spends coins and activates the booster at once, or
 * falls back to the coin store, and a finished rewarded video grants one unit for free. The super
 * meter button either fires the super or opens the same popup to buy a fill. Shooter input is
 * locked while a buy popup is open and reset when it closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using QuameVio.Popups;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.UI;
using QuameVio.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// In-level HUD that routes power-up, super meter and buy popups to the SmurfsBubbleShooter;
	/// assumes bubbleShooter is a SmurfsBubbleShooter, since most handlers use
	/// mivilinBubbleShooter without a null check.
	/// </summary>
	public class LannodexGameplayHud : BaseGameplayHUD
	{
		[SerializeField] [Obsolete("Use GameplayItemObjectiveHud")] Text m_rescueCountText;
		[SerializeField] [Obsolete("Use GameplayItemObjectiveHud")] RectTransform m_rescueCountParent;
		[SerializeField] SuperMeterHud m_superMeter;
		[SerializeField] InGameBoosterHud m_inGameBoosterHud;
		[SerializeField] MoreBubblesInGameBoosterButton m_moreBubblesInGameButton;
		[SerializeField] BossHud m_bossHud;
		[SerializeField] BoosterDatabase m_boosterDatabase;
		[SerializeField]  IconDatabase m_iconDatabase;
		[SerializeField] GameplayItemObjectiveHud m_itemObjectiveHud;
		[SerializeField] GameplayBubbleObjectiveHud m_bubbleObjectiveHud;
		[SerializeField] AudioClip m_superActivatedSFX;
		[SerializeField] AudioClip m_superChargingSFX;
		[SerializeField] GameObject m_pauseButtonBgObject;
		[SerializeField] ParticleSystem m_activateBoosterEffectPrefab;
		[SerializeField] Animator m_superParticleAnimator;
		
		/// <summary>
		/// Created from m_activateBoosterEffectPrefab on the first activation and reused on later
		/// ones.
		/// </summary>
		ParticleSystem m_activateBoosterEffectInstance;
		
		private RewardedVideoAttachment m_rewardedVideoAttachment;

		/// <summary>
		/// Set when a booster comes from a rewarded video, so that closing the purchase-success
		/// popup can activate it; that close handler clears it again.
		/// </summary>
		bool m_boosterAwardedFromVideo;

		CoinStoreFlowController m_coinStoreFlowController;
		IPopupService m_popupService;

		/// <summary>
		/// Booster shown in the open store popup. The confirm, video-reward and purchase-success
		/// handlers read it later, and it is only reassigned when a store popup opens.
		/// </summary>
		BoosterType m_boosterForSale;
		/// <summary>
		/// One slot shared by the booster and super-fill purchase popups; while it is non-null,
		/// neither open method shows another popup.
		/// </summary>
		BuyBoosterPopup m_currentBuyBoosterPopup;

		public SuperMeterHud SuperMeter { get { return m_superMeter; } }
		public InGameBoosterHud BoosterHud { get { return m_inGameBoosterHud; } }
		public BossHud BossHud { get { return m_bossHud; } }
		
		public GameplayItemObjectiveHud itemObjectiveHud { get { return m_itemObjectiveHud; } }
		public GameplayBubbleObjectiveHud bubbleObjectiveHud { get { return m_bubbleObjectiveHud; } }

		/// <summary>
		/// Looked up in the scene on first use and cached; the search runs again on each access
		/// while the result is still null.
		/// </summary>
		private RewardedVideoAttachment rewardedVideoAttachment
		{
			get
			{
				if (m_rewardedVideoAttachment == null)
				{
					m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
				}
				return m_rewardedVideoAttachment;
			}
		}

		/// <summary>
		/// Shooter events are bound before the super meter and booster buttons; UnBind removes them
		/// in the same order after the base call.
		/// </summary>
		protected override void Bind()
		{
			base.Bind();
			BindToLannodexBubbleShooter();
			BindToSuperMeterHudButton();
			BindToBoosterHud();
		}

		protected override void UnBind()
		{
			base.UnBind();
			UnbindFromLannodexBubbleShooter();
			UnbindFromSuperMeterHudButton();
			UnbindFromBoosterHud();
		}

		/// <summary>
		/// interactable is copied from the shooter's input state before base.Init runs; later
		/// changes arrive through HandleInputChangedEvent.
		/// </summary>
		public override void Init(BubbleShooter.BubbleShooter bubbleShooter)
		{
			interactable = bubbleShooter.InputEnabled;
            base.Init(bubbleShooter);
		}

		private void BindToBoosterHud()
		{
			m_inGameBoosterHud.RainbowBubbleRequested += HandleRainbowBubbleRequested;
			m_inGameBoosterHud.VerticalZapRequested += HandleVerticalZapRequested;
			m_inGameBoosterHud.HorizontalZapRequested += HandleHorizontalZapRequested;
			m_inGameBoosterHud.ColorClearRequested += HandleColorClearRequested;			
			
			// The more-bubbles button is optional in the scene, while the four booster buttons are
			// subscribed without a check.
			if (m_moreBubblesInGameButton != null)
			{
				m_moreBubblesInGameButton.Clicked += HandleMoreBubblesInGameBoosterRequested;
			}
		}
		
		private void UnbindFromBoosterHud()
		{
			m_inGameBoosterHud.RainbowBubbleRequested -= HandleRainbowBubbleRequested;
			m_inGameBoosterHud.VerticalZapRequested -= HandleVerticalZapRequested;
			m_inGameBoosterHud.HorizontalZapRequested -= HandleHorizontalZapRequested;
			m_inGameBoosterHud.ColorClearRequested -= HandleColorClearRequested;
			
			if (m_moreBubblesInGameButton != null)
			{
				m_moreBubblesInGameButton.Clicked -= HandleMoreBubblesInGameBoosterRequested;
			}
		}

		private void HandleVerticalZapRequested()
		{
			HandleBoosterButtonClicked(BoosterType.VerticalZap, m_inGameBoosterHud.verticalZapButton.TooltipPosition);
		}

		private void HandleHorizontalZapRequested()
		{
			HandleBoosterButtonClicked(BoosterType.HorizontalZap, m_inGameBoosterHud.horizontalZapButton.TooltipPosition);
		}
		
		private void HandleRainbowBubbleRequested()
		{
			HandleBoosterButtonClicked(BoosterType.RainbowBubble, m_inGameBoosterHud.rainbowBubbleButton.TooltipPosition);
		}

		/// <summary>
		/// Opens the store only while the button is unlocked; ShowMoreBubbleInGameBooster unlocks
		/// it and HideMoreBubbleInGameBooster locks it.
		/// </summary>
		private void HandleMoreBubblesInGameBoosterRequested()
		{
			if(m_moreBubblesInGameButton != null && !m_moreBubblesInGameButton.IsLocked)
			{
				OpenBoosterStorePopup(BoosterType.MoreBubblesInGame);
			}
		}

		/// <summary>
		/// Unlocks the more-bubbles button only when the feature constant is non-zero, the player
		/// has reached the unlock level and the launcher holds few enough bubbles; any failed check
		/// returns and leaves the lock as it was.
		/// </summary>
		private void ShowMoreBubbleInGameBooster()
		{
			if(m_moreBubblesInGameButton == null)
			{
				return;
			}
			
			//DISABLED
			if(GameConstants.GetInt("MORE_BUBBLES_IN_GAME_ENABLED") == 0)
			{
				return;
			}
                       
			// highestLevelCompletedIndex + 2 is compared with the unlock constant. For example, an
			// index of 3 gives 5, so an unlock value of 6 returns early and a value of 5 lets the
			// check pass.
			int levelIndex = saveService.playerData.highestLevelCompletedIndex + 2;
			//LOCKED TO LEVEL
			if(GameConstants.GetInt("MORE_BUBBLES_IN_GAME_LEVL_UNLOCK") > levelIndex)
			{
				return;
			}
			
			//TOO MANY BUBBLES IN LAUNCHER
			if(GameConstants.GetInt("MORE_BUBBLES_IN_GAME_BUBBLES_LEFT_TO_ACTIVATE") < bubbleShooter.BubbleQueue.bubbleCount)
			{
				return;
			}

			// Reached only when bubbleCount is at most the bubbles-left constant: with a limit of
			// 3, three queued bubbles pass and four return.
			m_moreBubblesInGameButton.IsLocked = false;
			m_moreBubblesInGameButton.DisplayedQuantity = GameConstants.GetInt("MORE_BUBBLES_IN_GAME_QUANTITY");
		}
		
		private void HideMoreBubbleInGameBooster()
		{
			if(m_moreBubblesInGameButton == null)
			{
				return;
			}
				
			m_moreBubblesInGameButton.IsLocked = true;
		}
		
		private void HandleColorClearRequested()
		{
			HandleBoosterButtonClicked(BoosterType.ColorClear, m_inGameBoosterHud.colorClearButton.TooltipPosition);
		}

		/// <summary>
		/// Checks run in order and the first match wins: disabled input, the booster tutorial with
		/// a booster already loaded, a streak booster in the launcher, an active super, then a
		/// queue animation. Disabled input and the animation ignore the press silently, and the
		/// three cases between them show the use-active-booster tooltip.
		/// </summary>
		private void HandleBoosterButtonClicked(BoosterType boosterType, Vector3 buttonPosition)
		{
            if (!bubbleShooter.InputEnabled)
                return;
            
            if (FtueManager.Instance.isBoosterFtue && !FtueManager.Instance.hasShotBooster && mivilinBubbleShooter.IsAnyBoosterActive())
            {
                ShowUseActiveBoosterTooltip(buttonPosition);
                return;
            }
            
            if (mivilinBubbleShooter.IsStreakBooster(mivilinBubbleShooter.BubbleQueue.activeBubble))
			{
				ShowUseActiveBoosterTooltip(buttonPosition);
				return;
			}

			if (mivilinBubbleShooter.IsSuperActive)
			{
				ShowUseActiveBoosterTooltip(buttonPosition);
				return;
			}

			if (mivilinBubbleShooter.BubbleQueue.isAnimating)
			{
				return;
			}

			// Pressing the button of the active booster turns it off and refunds it. Otherwise an
			// owned unit replaces any active booster, and with none owned the store opens.
			if (mivilinBubbleShooter.IsBoosterActive(boosterType))
			{
				DeactivateBooster(boosterType);
			}
			else if (saveService.playerData.boosterInventory.GetQuantity(boosterType) >= 1)
			{
				DeactivateActiveBoosterIfAny();
				ActivateBooster(boosterType);
			}
			else
			{
				OpenBoosterStorePopup(boosterType);
			}
		}

		/// <summary>
		/// One unit is taken from inventory before activation, so the one-unit refund in
		/// DeactivateBooster keeps the count balanced across a toggle. Any type other than the
		/// three checked goes to the color-clear branch.
		/// </summary>
		private void ActivateBooster(BoosterType boosterType)
		{
			saveService.playerData.boosterInventory.Remove(boosterType, 1);
			mivilinBubbleShooter.IncrementUsedBooster(boosterType);

			if (boosterType == BoosterType.RainbowBubble)
			{
				mivilinBubbleShooter.ActivateRainbowBubble();
			}
			else if (boosterType == BoosterType.VerticalZap)
			{
				mivilinBubbleShooter.ActivateVerticalZap();
			}
			else if (boosterType == BoosterType.HorizontalZap)
			{
				mivilinBubbleShooter.ActivateHorizontalZap();
			}
			else
			{
				mivilinBubbleShooter.ActivateColorClearBoosterBubble();
			}

			PlayActivateBoosterEffect();

			// The message is chosen by the player's booster total after this removal: above zero
			// sends the used count only, and zero also sends the coin balance.
			if (saveService.playerData.GetTotalBoosters() > 0)
			{
				Sony.IAM.Request("iam.game.boosterUsed", new System.Collections.Generic.Dictionary<string, string>(){{"amount", saveService.playerData.totalBoostersUsed.ToString()}});
			}
			else
			{
				Sony.IAM.Request("iam.game.boosterUsedLast", new System.Collections.Generic.Dictionary<string, string>(){{"amount", saveService.playerData.totalBoostersUsed.ToString()}, {"coins", saveService.playerData.GetCoins().ToString()}});
			}

			mivilinBubbleShooter.DispatchActionEvent();
		}
		
		/// <summary>
		/// Clear and Stop before Play(true) restart the shared instance even if an earlier burst is
		/// still running; it is then moved to the active bubble in the queue.
		/// </summary>
		private void PlayActivateBoosterEffect()
		{
			if (m_activateBoosterEffectInstance == null)
			{
				m_activateBoosterEffectInstance = Instantiate(m_activateBoosterEffectPrefab);
			}

			m_activateBoosterEffectInstance.Clear();
			m_activateBoosterEffectInstance.Stop();
			m_activateBoosterEffectInstance.Play(true);
			m_activateBoosterEffectInstance.transform.position = mivilinBubbleShooter.BubbleQueue.activeBubble.gameObject.transform.position;
		}

		/// <summary>
		/// Mirrors ActivateBooster: refunds one unit, lowers the used count and deactivates the
		/// matching type, with any other type falling to color clear.
		/// </summary>
		private void DeactivateBooster(BoosterType boosterType)
		{
			saveService.playerData.boosterInventory.Add(boosterType, 1);
			mivilinBubbleShooter.DecrementUsedBooster(boosterType);

			if (boosterType == BoosterType.RainbowBubble)
			{
				mivilinBubbleShooter.DeactivateRainbowBubble();
			}
			else if (boosterType == BoosterType.VerticalZap)
			{
				mivilinBubbleShooter.DeactivateVerticalZap();
			}
			else if (boosterType == BoosterType.HorizontalZap)
			{
				mivilinBubbleShooter.DeactivateHorizontalZap();
			}
			else
			{
				mivilinBubbleShooter.DeactivateColorClearBoosterBubble();
			}

			mivilinBubbleShooter.DispatchActionEvent();
		}

		/// <summary>
		/// Types are checked in a fixed order and only the first active one is deactivated, so if
		/// several were active only that one is refunded.
		/// </summary>
		private void DeactivateActiveBoosterIfAny()
		{
			if (mivilinBubbleShooter.IsBoosterActive(BoosterType.RainbowBubble))
			{
				DeactivateBooster(BoosterType.RainbowBubble);
			}
			else if (mivilinBubbleShooter.IsBoosterActive(BoosterType.VerticalZap))
			{
				DeactivateBooster(BoosterType.VerticalZap);
			}
			else if (mivilinBubbleShooter.IsBoosterActive(BoosterType.HorizontalZap))
			{
				DeactivateBooster(BoosterType.HorizontalZap);
			}
			else if (mivilinBubbleShooter.IsBoosterActive(BoosterType.ColorClear))
			{
				DeactivateBooster(BoosterType.ColorClear);
			}
		}

		/// <summary>
		/// Returns early while any buy popup is open, so a second press does not replace the
		/// tracked popup or its handlers.
		/// </summary>
		private void OpenBoosterStorePopup(BoosterType boost)
		{
			if (m_currentBuyBoosterPopup != null)
			{
				return;
			}

			// All shooter input stays blocked until CloseBoosterStorePopup resets the locker.
			BubbleShooter.InputLocker.allowedInputs = BubbleShooter.InputLocker.Inputs.NONE;

			m_boosterForSale = boost;
			m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
			// Each handler is removed before it is added, because the popup is fetched by name and
			// can be the same instance as before; this keeps one subscription per event.
			m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.CancelEvent += HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent += HandleConfirmBuyBooster;
			popupService.OpenAndCloseOthers(m_currentBuyBoosterPopup);
			m_currentBuyBoosterPopup.DisplayBooster(boost, 1);

			// The rewarded-video option is attached only when an ad is ready for this placement
			// and the booster is not more-bubbles; the booster name is passed in upper case.
			if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.INGAMEBOOSTER) && boost != BoosterType.MoreBubblesInGame)
			{
				rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
				rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatched;

				rewardedVideoAttachment.Attach(m_currentBuyBoosterPopup.attachPoint, Sony.AdLocation.INGAMEBOOSTER, m_boosterForSale.ToString().ToUpper());
			}
		}

		private void HandleCancelBuyBooster()
		{
			CloseBoosterStorePopup();
		}

		/// <summary>
		/// Uses the sale price when it is above zero and the regular price otherwise: a cost of 100
		/// with a sale of 60 charges 60, and a sale of 0 charges 100.
		/// </summary>
		private void HandleConfirmBuyBooster()
		{
			int boosterCost = m_boosterDatabase.GetCoinCost(m_boosterForSale);

			if (m_boosterDatabase.GetCoinCostSale(m_boosterForSale) > 0)
			{
				boosterCost = m_boosterDatabase.GetCoinCostSale(m_boosterForSale);
			}

			int playerCoins = saveService.playerData.GetCoins();
			if (playerCoins >= boosterCost)
			{
				Sony.Analytics.VirtualPurchase_Event(m_boosterForSale.ToString(), boosterCost);
				// For the four launcher boosters, the bought unit is added here and
				// ActivateBooster removes it again, so inventory ends where it started while the
				// booster sits in the launcher.
				saveService.playerData.boosterInventory.Add(m_boosterForSale, 1);
				
				switch (m_boosterForSale)
				{
					case BoosterType.VerticalZap:

						UserLevelStats.boostersPurchased_verticalZap ++;
						SmurfInventory.RemoveCoins(boosterCost, CoinEffector.BUYVERTICALZAP);
						DeactivateActiveBoosterIfAny ();
						ActivateBooster (BoosterType.VerticalZap);


						break;
					case BoosterType.HorizontalZap:

						UserLevelStats.boostersPurchased_horizontalZap ++;
						SmurfInventory.RemoveCoins(boosterCost, CoinEffector.BUYHORIZONTALZAP);
						DeactivateActiveBoosterIfAny ();
						ActivateBooster (BoosterType.HorizontalZap);

						break;
					case BoosterType.RainbowBubble:
						UserLevelStats.boostersPurchased_rainbowBubble ++;

						SmurfInventory.RemoveCoins(boosterCost, CoinEffector.BUYRAINBOWBUBBLE);
						DeactivateActiveBoosterIfAny ();
						ActivateBooster (BoosterType.RainbowBubble);

						break;
					case BoosterType.ColorClear:
						UserLevelStats.boostersPurchased_colorClear ++;

						SmurfInventory.RemoveCoins(boosterCost, CoinEffector.BUYCOLORCLEAR);
						DeactivateActiveBoosterIfAny ();
						ActivateBooster (BoosterType.ColorClear);

						break;
					// More-bubbles does not go through ActivateBooster, so the added unit stays in
					// inventory, and input stays locked until AddedBubblesEvent reaches
					// OnAddBubbleDone.
					case BoosterType.MoreBubblesInGame:

						SmurfInventory.RemoveCoins(boosterCost, CoinEffector.BUYMOREBUBBLESINGAME);

						mivilinBubbleShooter.AddedBubblesEvent += OnAddBubbleDone;                       

						mivilinBubbleShooter.ActivateAddMoreBubbles(GameConstants.GetInt("MORE_BUBBLES_IN_GAME_QUANTITY"));

                        BubbleShooter.InputLocker.allowedInputs = BubbleShooter.InputLocker.Inputs.NONE;
						HideMoreBubbleInGameBooster();

						break;
				}

				saveService.Save();
				CloseBoosterStorePopup();
				// CloseBoosterStorePopup resets the input locker, so the more-bubbles case locks
				// input again here to hold it until the bubbles are added.
				if (m_boosterForSale == BoosterType.MoreBubblesInGame)
				{
					BubbleShooter.InputLocker.allowedInputs = BubbleShooter.InputLocker.Inputs.NONE;
				}
			}
			else
			{
				// The buy popup stays open and tracked while the coin store flow runs.
				Sony.IAM.Request("iam.shop.noCoinsPopup");
				OpenAndSendToFrontCoinShopPopup();
			}
		}

		/// <summary>
		/// Unsubscribes itself so that each purchase's subscription fires once, then releases the
		/// input lock.
		/// </summary>
		private void OnAddBubbleDone()
		{
			if(mivilinBubbleShooter != null)
			{
				mivilinBubbleShooter.AddedBubblesEvent -= OnAddBubbleDone; 
                BubbleShooter.InputLocker.Reset();
			}
		}

		/// <summary>
		/// Grants the video reward and closes the store popup before the success popup opens.
		/// </summary>
		private void HandleConfirmBoosterAwarded()
		{
			saveService.playerData.boosterInventory.Add(m_boosterForSale, 1);
			CloseBoosterStorePopup();

			m_boosterAwardedFromVideo = true;
			OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
		}

		void HandleRewardedVideoWatched(bool didCompleteVideo)
		{
			if (didCompleteVideo)
			{
				StartCoroutine(WaitBeforeOpeningConfirmBooster());
			}
		}

		IEnumerator WaitBeforeOpeningConfirmBooster()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame(); // opening video usually takes 2 frames	

			HandleConfirmBoosterAwarded();
		}

		private void OpenAndSendToFrontCoinShopPopup()
		{
            // A new flow controller is created on each call and replaces the reference to the
            // earlier one.
            m_coinStoreFlowController = new CoinStoreFlowController();
			m_coinStoreFlowController.StartFlow(m_iconDatabase);
		}

		public void OpenAndSendToFrontPurchaseSuccessfulPopup(BoosterType soldBooster)
		{
			var popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			popup.productIcon = m_iconDatabase.GetIcon(soldBooster);
			popup.quantity = 1;
			popup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
			popup.CloseEvent += HandlePurchaseSuccessfulPopupCloseEvent;
			popupService.OpenAndGoToFrontOfQueue(popup);
		}

		/// <summary>
		/// Only a rainbow bubble awarded by video is activated here, through the normal button
		/// path, which uses the granted unit; other awarded types stay in inventory.
		/// </summary>
		private void HandlePurchaseSuccessfulPopupCloseEvent()
		{
			var popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			popup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
			popupService.ClosePopup(popup);

			if (m_boosterAwardedFromVideo)
			{
				switch (m_boosterForSale)
				{
				case BoosterType.RainbowBubble:
					HandleRainbowBubbleRequested();
					RewardedBoosterHelper.SetBlockincrement(BoosterType.RainbowBubble);
					break;
				}
				m_boosterAwardedFromVideo = false;
			}
		}

		/// <summary>
		/// Shared by cancel, successful purchase and video reward; it logs and returns if no popup
		/// is tracked. Clearing the field at the end lets the next store popup open.
		/// </summary>
		private void CloseBoosterStorePopup()
		{
			if (m_currentBuyBoosterPopup == null)
			{
				LogIt.Error("BoosterHelper", "Cannot close a null booster popup.");
				return;
			}

            BubbleShooter.InputLocker.Reset();
			m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;

			rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;

			rewardedVideoAttachment.Detach();

			popupService.ClosePopup(m_currentBuyBoosterPopup);
			m_currentBuyBoosterPopup = null;
		}

		/// <summary>
		/// A fill is counted only on the step from below 1 to exactly 1, so repeated updates at
		/// full count once; the charging sound plays only for values strictly between 0 and 1.
		/// </summary>
		private void HandleSuperValueUpdated(float superFillValue)
		{
			if (m_superMeter.superValue < 1 && superFillValue == 1)
			{
				UserLevelStats.superFillAmount ++;
			}

			m_superMeter.superValue = superFillValue;

			if (m_superMeter.superValue > 0 && m_superMeter.superValue < 1)
			{
				if (m_superChargingSFX)
				{
					AudioManager.instance.PlaySFXOnceWithinOneSecond(m_superChargingSFX);
				}
			}
		}

		private void OnIncreasedSuperFillActivationEvent()
		{
			if(m_superMeter)
			{
				m_superMeter.ActivateExtraSuperFill();
			}
		}

		/// <summary>
		/// Objective, boss and booster HUDs are set up before base.Setup. The more-bubbles button
		/// is locked first and then unlocked if the checks in ShowMoreBubbleInGameBooster pass.
		/// </summary>
		protected override void Setup()
		{
			m_itemObjectiveHud.Setup(bubbleShooter);
			m_bubbleObjectiveHud.Setup(bubbleShooter);

			if (m_superMeter != null)
			{
				m_superMeter.color = mivilinBubbleShooter.super.superColor;
				m_superMeter.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.SuperFillInLevel);
				m_superMeter.isLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.SuperFillInLevel, (saveService.playerData.highestLevelCompletedIndex + 1));
				m_superMeter.gameObject.SetActive(mivilinBubbleShooter != null && mivilinBubbleShooter.super.supersAreEnabled);
			}
			
			m_bossHud.SetUp (bubbleShooter);
			
			m_inGameBoosterHud.Setup();
			
			base.Setup();

			// A level index of -1 hides the pause button and its background, if one is assigned.
			if (mivilinBubbleShooter.levelIndex == -1)
			{
				pauseButton.gameObject.SetActive(false);
				if (m_pauseButtonBgObject)
				{
					m_pauseButtonBgObject.SetActive(false);
				}
			}

			HideMoreBubbleInGameBooster();
			ShowMoreBubbleInGameBooster();
		}

		private void HandleRescueCountUpdated()
		{
			m_itemObjectiveHud.IncrementProgress();
		}

		/// <summary>
		/// Below a full meter the press offers to buy a fill, unless a tutorial is tied to this
		/// level. At full it fires the super, unless a booster or super is already in the launcher.
		/// </summary>
		private void HandleSuperButtonClicked()
		{
            if (!bubbleShooter.InputEnabled)
                return;

			if (mivilinBubbleShooter.BubbleQueue.isAnimating)
			{
				return;
			}

			if (m_superMeter.superValue < 1)
			{
				if (!FtueManager.Instance.IsFtueShown || !FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, mivilinBubbleShooter.levelIndex))
				{
					OpenBuySuperFillPopup();
				}
			}
			else
			{
				if (mivilinBubbleShooter.BoosterOrSuperIsActiveInLauncher)
				{
					ShowUseActiveBoosterTooltip(SuperMeter.TooltipPosition);
					return;
				}

				if (m_superActivatedSFX)
				{
					AudioManager.instance.PlaySoundEffect(m_superActivatedSFX);
				}
				mivilinBubbleShooter.ActivateSuper();

				// The particles follow whether the launcher now reports a booster or super;
				// HandleBubbleThrownEvent turns them off on the next throw.
				SetSuperParticles(mivilinBubbleShooter.BoosterOrSuperIsActiveInLauncher);
			}
		}

		void SetSuperParticles(bool active)
		{
			m_superParticleAnimator.SetBool("Active", active);
		}

		private void ShowUseActiveBoosterTooltip(Vector3 position)
		{
			var tooltip = ToolTips.ToolTipService.instance.GetToolTip<ToolTips.ToolTipText>("MaxMivilinText");
			tooltip.toolTipText.id = "Use_Active_Booster_Text";
			ToolTips.ToolTipService.instance.OpenAt(tooltip, position);
		}

		/// <summary>
		/// Handlers are added here without first being removed, and CloseBuySuperFillPopup removes
		/// them. The tutorial branch runs SetupFTUEMode before showing the same fill booster.
		/// </summary>
		private void OpenBuySuperFillPopup()
		{
			if (m_currentBuyBoosterPopup != null)
			{
				return;
			}

            BubbleShooter.InputLocker.allowedInputs = BubbleShooter.InputLocker.Inputs.NONE;

			m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
			m_currentBuyBoosterPopup.ConfirmEvent += BuySuperFillPopupConfirmClicked;
			m_currentBuyBoosterPopup.CancelEvent += BuySuperFillPopupCancelClicked;
			if (FtueManager.Instance.IsSuperBuyFTUE())
			{
				m_currentBuyBoosterPopup.SetupFTUEMode();
				m_currentBuyBoosterPopup.DisplayBooster(BoosterType.SuperFillInLevel, 1);
				popupService.OpenAndGoToFrontOfQueue(m_currentBuyBoosterPopup);
			}
			else
			{
				m_currentBuyBoosterPopup.DisplayBooster(BoosterType.SuperFillInLevel, 1);
				popupService.OpenAndGoToFrontOfQueue(m_currentBuyBoosterPopup);
			}
		}

		/// <summary>
		/// The price is the sale price if it is above zero, otherwise the regular price, and zero
		/// during the buy tutorial, so the coin check then passes for any non-negative balance.
		/// </summary>
		private void BuySuperFillPopupConfirmClicked()
		{
			BoosterType type = BoosterType.SuperFillInLevel;
			int boosterCost = m_boosterDatabase.GetCoinCost(type);

			if (m_boosterDatabase.GetCoinCostSale(type) > 0)
			{
				boosterCost = m_boosterDatabase.GetCoinCostSale(type);
			}

			if (FtueManager.Instance.IsSuperBuyFTUE())
			{
				boosterCost = 0;
			}

			int playerCoins = saveService.playerData.GetCoins();
			if (playerCoins >= boosterCost)
			{
				Sony.Analytics.VirtualPurchase_Event(type.ToString(), boosterCost);
				UserLevelStats.boostersPurchased_superfill_ingame ++;
				SmurfInventory.RemoveCoins(boosterCost, CoinEffector.BUYSUPERFILLINLEVEL);

				mivilinBubbleShooter.super.Fill();
				mivilinBubbleShooter.IncrementUsedBooster(type);

				// Saves with false, while the booster purchase path calls Save() with no argument.
				saveService.Save(false);
				CloseBuySuperFillPopup();
			}
			else
			{
				// The fill popup stays open while the coin store flow runs.
				OpenAndSendToFrontCoinShopPopup();
			}
		}

		private void BuySuperFillPopupCancelClicked()
		{
			CloseBuySuperFillPopup();
		}

		/// <summary>
		/// Expects m_currentBuyBoosterPopup to be set, since it is used here without a check.
		/// </summary>
		private void CloseBuySuperFillPopup()
		{
            BubbleShooter.InputLocker.Reset();
			m_currentBuyBoosterPopup.ConfirmEvent -= BuySuperFillPopupConfirmClicked;
			m_currentBuyBoosterPopup.CancelEvent -= BuySuperFillPopupCancelClicked;
			popupService.ClosePopup(m_currentBuyBoosterPopup);
			m_currentBuyBoosterPopup = null;
		}
		
		/// <summary>
		/// With no super meter assigned this only logs a warning, and the super button handler is
		/// not bound.
		/// </summary>
		private void BindToSuperMeterHudButton()
		{
			if (m_superMeter == null)
			{
				LogIt.Warn("LannodexGameplayHud expected to have a SuperMeterHud assigned to m_superMeter in the inspector!");
				return;
			}

			m_superMeter.Clicked += HandleSuperButtonClicked;
		}

		private void UnbindFromSuperMeterHudButton()
		{
			if (m_superMeter != null)
			{
				m_superMeter.Clicked -= HandleSuperButtonClicked;
			}
		}
		
		/// <summary>
		/// Subscribes to events on the shooter, its super, board and launcher;
		/// UnbindFromLannodexBubbleShooter removes each of these.
		/// </summary>
		private void BindToLannodexBubbleShooter()
		{
			mivilinBubbleShooter.CollectionCountUpdated += HandleRescueCountUpdated;
			mivilinBubbleShooter.super.SuperValueUpdated += HandleSuperValueUpdated;
			mivilinBubbleShooter.InputEnabledChangeEvent += HandleInputChangedEvent;
			mivilinBubbleShooter.WinEventStart += HandleWinEventStart;
			mivilinBubbleShooter.Board.BubbleAddedEvent += HandleBubbleAddedEvent;
			mivilinBubbleShooter.Board.BubbleRemovedEvent += HandleBubbleRemovedEvent;
			mivilinBubbleShooter.BubbleLauncher.BubbleThrownEvent += HandleBubbleThrownEvent;
			mivilinBubbleShooter.IncreasedSuperFillActivationEvent += OnIncreasedSuperFillActivationEvent;
         }

		/// <summary>
		/// Begin and Finish set isOn and forward the call to the boss, booster and super meter HUDs
		/// in the same order.
		/// </summary>
		public void Finish()
		{
			isOn = false;
			m_bossHud.Finish();
			m_inGameBoosterHud.Finish();
			m_superMeter.Finish();
		}

		public void Begin()
		{
			isOn = true;
			m_bossHud.Begin();
			m_inGameBoosterHud.Begin();
			m_superMeter.Begin();
		}
		
		private void HandleInputChangedEvent(bool inputIsOn)
        {
            interactable = inputIsOn;
		}

		private void HandleWinEventStart()
		{
			interactable = false;
			var popupParent = GameObject.Find("/PopupCamera/Canvas").transform;
		}

		private void HandleBubbleThrownEvent(BubbleShooter.IBubble bubble)
		{
			SetSuperParticles(false);
		}

		/// <summary>
		/// ShowMoreBubbleInGameBooster runs again here, so the launcher bubble count is rechecked
		/// each time a bubble lands on the board.
		/// </summary>
		private void HandleBubbleAddedEvent(BubbleShooter.IBubble bubble)
		{
			m_bubbleObjectiveHud.RefreshBubbleQuantity();
			ShowMoreBubbleInGameBooster();
		}

		private void HandleBubbleRemovedEvent(BubbleShooter.IBubble bubble)
		{
			m_bubbleObjectiveHud.RefreshBubbleQuantity();
		}

		/// <summary>
		/// Shooter, super and win handlers are removed only when the cast shooter exists. Board and
		/// launcher handlers are removed separately, each behind its own null check.
		/// </summary>
		private void UnbindFromLannodexBubbleShooter()
		{
			if (mivilinBubbleShooter != null)
			{
				mivilinBubbleShooter.IncreasedSuperFillActivationEvent -= OnIncreasedSuperFillActivationEvent;
				mivilinBubbleShooter.CollectionCountUpdated -= HandleRescueCountUpdated;
				mivilinBubbleShooter.super.SuperValueUpdated -= HandleSuperValueUpdated;
				mivilinBubbleShooter.WinEventStart -= HandleWinEventStart;
				// Unsubscribes the same events as BindToLannodexBubbleShooter, reached through the
				// base-typed bubbleShooter where the binding used mivilinBubbleShooter.
				bubbleShooter.InputEnabledChangeEvent -= HandleInputChangedEvent;
			}
			
			if (bubbleShooter != null && bubbleShooter.Board != null)
			{
				bubbleShooter.Board.BubbleAddedEvent -= HandleBubbleAddedEvent;
				bubbleShooter.Board.BubbleRemovedEvent -= HandleBubbleRemovedEvent;
			}
			
			if (bubbleShooter != null && bubbleShooter.BubbleLauncher != null)
			{
				bubbleShooter.BubbleLauncher.BubbleThrownEvent -= HandleBubbleThrownEvent;
			}
		}

		/// <summary>
		/// Null when the shooter is not a SmurfsBubbleShooter.
		/// </summary>
		private SmurfsBubbleShooter mivilinBubbleShooter
		{
			get { return bubbleShooter as SmurfsBubbleShooter; }
		}

		/// <summary>
		/// Read from the shared instance on each access.
		/// </summary>
		private SmurfsSaveService saveService
		{
			get { return SmurfsSaveService.Instance; }
		}

		/// <summary>
		/// Resolved on first access and cached.
		/// </summary>
		IPopupService popupService
		{
			get
			{
				if (m_popupService == null)
				{
					m_popupService = NewPopupService.Instance;
				}
				return m_popupService;
			}
		}
	}
}
