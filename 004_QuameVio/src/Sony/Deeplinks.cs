/*
 * Turns deep-link strings into game actions: opening shops and popups, granting coins, boosters
 * and rewards, starting store purchases, logging in to Facebook, and firing in-app messaging
 * events. Process is the static entry point and sends each link to an instance handler through the
 * single instance registered by Init. Purchase links store the expected reward in PlayerPrefs
 * under a per-product key, then start a purchase whose callback, HandlePurchaseResult, credits the
 * rewards held in the static currentIapRewards. In the Collection scene, rewards are shown through
 * a reward-sequence popup whose done event may chain into an NPC placement sequence before the
 * caller's completion callback runs. A "showShop" link that arrives before the saved link has been
 * handled is stored and replayed later by ProcessSavedDeeplink.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using QuameVio.Lannodex;
using QuameVio.Purchasing;
using QuameVio.Popups;
using QuameVio;
using Facebook.Unity;
using Newtonsoft.Json;

namespace Sony
{
	public class Deeplinks : MonoBehaviour
	{
		/// <summary>
		/// Holds a deferred link for ProcessSavedDeeplink; Process sets it to "showShop" when the
		/// Collection scene is active but no saved link has been handled yet.
		/// </summary>
		public static string savedDeeplink = string.Empty;
		/// <summary>
		/// Becomes true once ProcessSavedDeeplink has finished; after that, "showShop" links in the
		/// Collection scene open the store at once instead of being saved.
		/// </summary>
		private static bool s_deeplinkProcessed = false;
		/// <summary>
		/// Set when a deep-link popup is opened; WaitForDeeplinkDismissal polls it each frame and
		/// only continues once other code sets it back to false.
		/// </summary>
		public static bool deeplinkPopupOpen = false;

		/// <summary>
		/// Target of every instance call made from the static methods; Init sets it once and later
		/// calls leave it unchanged.
		/// </summary>
		private static Deeplinks instance;
		/// <summary>
		/// Coin amount reported to store analytics for the purchase in progress; only
		/// HandleIapBasic assigns it.
		/// </summary>
		private static int currentIapCoinReward;
		/// <summary>
		/// Rewards for the pending purchase or grant, written by the Handle methods and read later
		/// by HandlePurchaseResult when the store reports back.
		/// </summary>
		private static RewardData currentIapRewards;
		/// <summary>
		/// Analytics origin for the current link: the last in-app message requestor if there is
		/// one, otherwise "Deeplink".
		/// </summary>
		private static string currentDeeplinkOrigin;
		private CollectionHudManager _colHud = null;
		/// <summary>
		/// Looks up the scene's collection HUD on first use and caches it. Unity's overloaded null
		/// check treats a destroyed object as null, so after a scene change the lookup runs again
		/// rather than returning a dead reference.
		/// </summary>
		private CollectionHudManager colHud
		{
			get {
				if (_colHud != null)
					return _colHud;
				
				_colHud = FindObjectOfType<CollectionHudManager>();
				return _colHud;
			}
		}

		private CollectionController _colCon = null;
		/// <summary>
		/// Same lazy find-and-cache pattern as colHud, which also repeats the lookup once the
		/// cached object has been destroyed.
		/// </summary>
		private CollectionController colCon
		{
			get {
				if (_colCon != null)
					return _colCon;
				
				_colCon = FindObjectOfType<CollectionController>();
				return _colCon;
			}
		}

		private SmurfsActualGame _game = null;
		/// <summary>
		/// Lazily finds the gameplay controller; it is null outside the gameplay scene, which is
		/// why callers check the scene name before using it.
		/// </summary>
		private SmurfsActualGame game
		{
			get
			{
				if (_game != null)
					return _game;

				_game = FindObjectOfType<SmurfsActualGame>();
				return _game;
			}
		}


		private SmurfInventory _inventory = null;
		/// <summary>
		/// Lazily finds the inventory component with the same caching rule as the other lookups.
		/// </summary>
		private SmurfInventory inventory
		{
			get
			{
				if (_inventory != null)
					return _inventory;

				_inventory = FindObjectOfType<SmurfInventory>();
				return _inventory;
			}
		}


		/// <summary>
		/// Prefix for the PlayerPrefs keys that hold pending rewards; the full key is this prefix,
		/// an underscore and the product id, e.g. "deepRewards_" followed by the product id.
		/// </summary>
		public const string PlayerPrefsRewardKey = "deepRewards";
		/// <summary>
		/// Coin reward parsed from a "connectFacebook-N" link; HandleFBConnectReward grants it
		/// after login succeeds.
		/// </summary>
		int fbConnectRewardAmount = 0;
		private IPopupService m_popupService = null;
		/// <summary>
		/// Reward set shown by the reward-sequence popup; OnPlaceNpcToPlacematSequenceDone appends
		/// the placed NPC to it before it is credited.
		/// </summary>
		private RewardData m_rewardData = null;
		private SmurfsSaveService m_saveService = null;
		/// <summary>
		/// Caller's continuation, run once the reward sequence, and the NPC placement if there is
		/// one, has completed.
		/// </summary>
		private Action m_rewardSequenceDoneCallback = null;
		/// <summary>
		/// Set by OpenRewardSequencePopup when any NPCUnlock entry is present; it decides whether
		/// OnRewardSequenceDone plays the placement sequence.
		/// </summary>
		private bool m_rewardingAnNpc = false;
		/// <summary>
		/// Id of the last NPCUnlock entry seen, which is the one the placement sequence animates.
		/// </summary>
		private string m_rewardedNpcId = string.Empty;

		/// <summary>
		/// Registers this component as the shared instance. Only the first call takes effect, so
		/// every static entry point works through that first component.
		/// </summary>
		public void Init()
		{
			if (instance == null)
				instance = this;
		}

		/// <summary>
		/// Replays a deferred link. With nothing saved or no instance, it marks links as processed
		/// and calls onComplete, but only when a callback was given. Otherwise it opens the
		/// deep-link coin shop and waits for the popup to close before it completes. The saved link
		/// is cleared straight away, so it is replayed only once.
		/// </summary>
		public static void ProcessSavedDeeplink(Action onComplete)
		{
			if (string.IsNullOrEmpty(savedDeeplink) || instance == null)
			{
				if (onComplete != null)
				{
					s_deeplinkProcessed = true;
					onComplete();
				}
				return;
			}

			// Must be set before the coroutine starts, or WaitForDeeplinkDismissal would exit at
			// once and complete while the shop is still open.
			deeplinkPopupOpen = true;

			if (deeplinkPopupOpen && instance != null)
			{
				instance.colHud.DeeplinkCoinShop();
				instance.StartCoroutine(instance.WaitForDeeplinkDismissal(onComplete));
			}
			savedDeeplink = null;
		}


		/// <summary>
		/// Routes a link by substring tests checked in order. "iap-{" must come before "iap-",
		/// because every JSON purchase link also contains "iap-". Links that match no prefix fall
		/// through to exact-name cases in the switch. Links that match nothing are ignored.
		/// </summary>
		public static void Process (string link)
		{
			if (link.Contains("iap-{"))
			{
				instance.HandleIap(link);
				return;
			}
			else if (link.Contains("iap-"))
			{
				instance.HandleIapBasic(link);
				return;
			}
			else if (link.Contains("grantRewards-{"))
			{
				instance.HandleGrantRewards(link);
				return;
			}
			else if (link.Contains("grantCoins-"))
			{
				instance.HandleGrantCoins(link);
				return;
			}
			else if (link.Contains("grantBooster-"))
			{
				instance.HandleGrantBooster(link);
				return;
			}
			else if (link.Contains("connectFacebook"))
			{
				instance.HandleConnectFacebook(link);
				return;
			}
			else if (link.Contains("event-"))
			{
				instance.HandleEvent(link);
				return;
			}
			else if (link.Contains("adBoosterReward-{"))
			{
				instance.HandleAdInGameBoosterReward(link);
				return;
			}
			else if (link.Contains("purchaseByCoins-{"))
			{
				instance.HandlePurchaseCoins(link);
				return;
			}
			else if (link.Contains("showShop-"))
			{
				instance.HandleShowStore(link);
				return;
			}

			switch (link)
			{
				case "emailSupport":
					instance.EmailSupport();
					break;

				case "showShop":
					// In Collection, the store opens only once the saved-link pass has finished.
					// An earlier link is parked in savedDeeplink so that ProcessSavedDeeplink
					// shows it later. In gameplay, the game's own coin store opens.
					Scene currentScene = SceneManager.GetActiveScene();
					if(currentScene.name == "Collection")
                	{
						if (s_deeplinkProcessed)
						{
							instance.HandleShowStore(link);
						}
						else
						{
							savedDeeplink = "showShop";
						}
					}
					else if(SceneManager.GetActiveScene().name == "SmurfsGameplay")
					{
						instance.game.OpenCoinStoreFromDeeplink();
					}

					break;
				case "showSettings":
					instance.colHud.OpenSettingsPopup();
					break;
				case "heartSend":
					instance.colHud.HandleLeaderboardButtonClicked();
					break;
				case "heartReceived":
					instance.colHud.OpenMailboxPopup();
					break;
				case "startLevel":
					instance.colHud.HandleGameplayRequested();
					break;
				case "heftysChallenge":
					instance.colHud.HandleHeftysChallengeGameplayRequested();
					break;
				// These names are accepted but perform no action.
				case "mission":
					break;
				case "missionBook":
					break;
				case "minimap":
					// The HUD component is looked up again for the call, so each case does two
					// scene searches.
					if (FindObjectOfType<LannodexMinimapEventHUD>() != null)
					{
						FindObjectOfType<LannodexMinimapEventHUD>().OnClick();
					}
					break;
				case "levelsChallenge":
					if (FindObjectOfType<SeasonalEventHUD>() != null)
					{
						FindObjectOfType<SeasonalEventHUD>().OnClick();
					}
					break;
				case "saleIAM":
					if (FindObjectOfType<IamSaleButton>() != null)
					{
						FindObjectOfType<IamSaleButton>().ShowIAM();
					}
					break;
				case "showAppReviewPage":
					Application.OpenURL("https://play.google.com/store/apps/details?id=com.telbetra.smurfslostvillage");
					break;
				case "showAppStore":
					Application.OpenURL("https://play.google.com/store/apps/details?id=com.telbetra.smurfslostvillage");
					break;
				case "showMoreGames":
					Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Games");
					break;
				case "requestPushPermission":
					break;
			}
		}

		/// <summary>
		/// Reads an optional coin amount after the first dash, e.g. "connectFacebook-50" gives 50,
		/// and subscribes the reward handler only when that amount is non-zero before starting
		/// login.
		/// </summary>
		private void HandleConnectFacebook(string link)
		{
			if(link.Contains("-"))
			{
				// TryParse writes through the out field, so a non-numeric suffix sets the amount
				// to 0 and no reward handler is subscribed.
				int.TryParse(link.Substring(link.IndexOf("-")+1), out instance.fbConnectRewardAmount);
			}

			if (instance.fbConnectRewardAmount != 0)
				FbService.instance.LoginSuccessEvent += instance.HandleFBConnectReward;

			string[] permissions = new string[]
			{
				"public_profile",
				"email",
				"user_friends"
			};
			FbService.instance.Login(permissions);
		}


		private void HandleEvent(string link)
		{
			// Everything after the first dash is the event name, so "event-foo" requests "foo".
			// With no dash, IndexOf returns -1 and the whole link is used.
			string eventName = link.Substring( link.IndexOf('-') + 1 );
			if( !string.IsNullOrEmpty(eventName) )
			{
				// you have to delay the swrve api because iam deeplink might have come in during the tutorial. Swrve cannot be triggered during tutorials
				StartCoroutine( DelayedFireSwrveEvent(eventName));
			}
		}

		private IEnumerator DelayedFireSwrveEvent(string eventName)
		{
			yield return new WaitForEndOfFrame();
			Sony.IAM.Request( eventName, null, null, null );
		}

		/// <summary>
		/// Expects JSON with boosterType, quantity and cost keys after the prefix. The booster type
		/// name is looked up in BoosterHelper.BoosterTypeDict, and a purchase-confirmation popup
		/// opens with those values.
		/// </summary>
		private void HandlePurchaseCoins(string link)
		{
			link = link.Replace("purchaseByCoins-", string.Empty);

			Hashtable purchaseDetails = MiniJSON.jsonDecode(link) as Hashtable;
			if (purchaseDetails == null)
				return;

			BoosterType boosterType = BoosterHelper.BoosterTypeDict[ purchaseDetails["boosterType"].ToString() ];
			int quantity = int.Parse( purchaseDetails["quantity"].ToString() );
			int cost = int.Parse( purchaseDetails["cost"].ToString() );

			colHud.OpenPurchaseBoosterPopup(boosterType, quantity, cost);
		}

		/// <summary>
		/// The same handler serves "showShop-…" links and the bare "showShop" case. Any link
		/// containing "Coins" or "SmurfberryConversion" opens the conversion popup, and anything
		/// else opens the normal shop.
		/// </summary>
		private void HandleShowStore(string link)
		{
			if( link.Contains("Coins") || link.Contains("SmurfberryConversion") )
				colHud.OpenCoinSmurfberryConversionPopup ();
			else
				colHud.OpenNormalShopPopup ();
		}

		/// <summary>
		/// Picks one booster at random, weighted by the JSON values (name to weight), and offers it
		/// as an ad reward. It runs only in the gameplay scene with a game controller present.
		/// </summary>
		private void HandleAdInGameBoosterReward (string link)
		{
			link = link.Replace ("adBoosterReward-", string.Empty);

			Hashtable jsonDecode = MiniJSON.jsonDecode (link) as Hashtable;
			if (jsonDecode == null)
				return;

			if (game == null || SceneManager.GetActiveScene ().name != "SmurfsGameplay")
				return;

			BoosterType rewardedBooster = BoosterType.None;

			var boosterWeights = new List<BoosterWeight> ();

			// Entries whose value is not a float or whose key is not a known booster name are
			// skipped, so a link with no valid entries returns without showing anything.
			foreach (System.Collections.DictionaryEntry boosterWeight in jsonDecode) 
			{
				float weight = 0.0f;
				if (!float.TryParse (boosterWeight.Value.ToString (), out weight))
					continue;
				
				var boosterName = boosterWeight.Key as string;
				if (!BoosterHelper.BoosterTypeDict.ContainsKey (boosterName))
					continue;

				boosterWeights.Add (new BoosterWeight (BoosterHelper.BoosterTypeDict [boosterName], weight));
			}

			if (boosterWeights.Count == 0)
				return;
			
			float totalWeight = 0.0f;
			for(int i = 0; i < boosterWeights.Count; i++)
				totalWeight += boosterWeights [i].weight;
			
			// Roulette selection: subtract each weight until the remainder falls inside one. For
			// example, weights 1 and 3 give a total of 4. A roll of 2.5 passes the first entry
			// (2.5 ≥ 1, remainder 1.5) and selects the second (1.5 < 3).
			float rand = UnityEngine.Random.Range (0.0f, totalWeight);
			for (int i = 0; i < boosterWeights.Count; i++) 
			{
				if (rand < boosterWeights [i].weight) 
				{
					rewardedBooster = boosterWeights [i].boosterType;
					break;
				}
				rand -= boosterWeights [i].weight;
			}

			if (rewardedBooster == BoosterType.None)
				return;

			deeplinkPopupOpen = true;
			game.OpenAdBoosterReward(rewardedBooster);
		}

		/// <summary>
		/// Format is "grantBooster-type-amount", with an optional third part that is opened as a
		/// URL. For example, "grantBooster-superFill-2" grants two SuperFill. The popup is chosen
		/// by active scene: the HUD in Collection, the game in gameplay.
		/// </summary>
		private void HandleGrantBooster(string link)
		{
			link = link.Replace("grantBooster-", string.Empty);
			string[] rewards = link.Split('-');

			BoosterType rewardedBooster;
			string typeString = rewards [0];
			// Only these five camel-case names are accepted; any other name logs a warning and
			// grants nothing.
			switch (typeString)
			{
				case "moreBubbles":
                	rewardedBooster = BoosterType.MoreBubbles;
                	break;
				case "queueExtend":
                	rewardedBooster = BoosterType.QueueExtend;
                	break;
				case "rainbowBubble":
                	rewardedBooster = BoosterType.RainbowBubble;
                	break;
				case "superFill":
                	rewardedBooster = BoosterType.SuperFill;
                	break;
				case "unlimitedHearts":
                	rewardedBooster = BoosterType.UnlimitedHearts;
                	break;
				default:
					GarriVan.Warning(instance, "Cannot parse IAM reward type.");
					return;
			}

			int rewardAmount = 1;
			// If parsing fails, TryParse overwrites the out value with 0, so the starting value of
			// 1 does not survive.
			if (! int.TryParse (rewards[1], out rewardAmount))
            	GarriVan.Warning (instance, "Cannot parse IAM reward amount.");


			Scene currentScene = SceneManager.GetActiveScene();
			if(currentScene.name == "Collection")
			{
				colHud.OpenBoosterGrantedPopup(rewardedBooster, rewardAmount);
			}
			else if(SceneManager.GetActiveScene().name == "SmurfsGameplay")
			{
				game.OpenBoosterGrantedPopup(rewardedBooster, rewardAmount);
			}

			// Splitting on '-' means only a third part with no dashes of its own gives exactly
			// three pieces and is opened.
			if(rewards.Length == 3)
			{
				Application.OpenURL(rewards[2]);
			}
		}

		/// <summary>
		/// Adds coins directly and saves immediately, then shows a success popup in the current
		/// scene. For example, "grantCoins-100" grants 100 coins with the gift effector. A second
		/// part is opened as a URL only when the split yields exactly two pieces.
		/// </summary>
		private void HandleGrantCoins(string link)
		{
			link = link.Replace("grantCoins-", string.Empty);
			string[] rewards = link.Split('-');

			int rewardAmount = 0;
			if (int.TryParse(rewards [0], out rewardAmount))
			{
				SmurfInventory.AddCoins(rewardAmount, CoinEffector.GIFTIAM);
				SmurfsSaveService.Instance.Save(true);

				if(SceneManager.GetActiveScene().name == "Collection")
				{
					colHud.OpenPurchaseSuccessPopup(BoosterType.CoinsSingle, rewardAmount);
				}
				else if(SceneManager.GetActiveScene().name == "SmurfsGameplay")
				{
					game.OpenBoosterGrantedPopup(BoosterType.CoinsSingle, rewardAmount);
				}
			}
			else
			{
				GarriVan.Warning (instance, "Cannot parse IAM reward amount.");
			}

			if(rewards.Length == 2)
			{
				Application.OpenURL(rewards[1]);
			}
		}

		/// <summary>
		/// Parses a JSON reward set from the first dash-separated part, and opens the
		/// reward-sequence popup only in the Collection scene. No done callback is passed, so
		/// crediting happens inside the sequence handlers.
		/// </summary>
		private void HandleGrantRewards(string link)
		{
			link = link.Replace("grantRewards-", string.Empty);
			string[] rewards = link.Split('-');
			Hashtable jsonDecode = MiniJSON.jsonDecode(rewards[0]) as Hashtable;
			if (jsonDecode == null)
			{
				GarriVan.Error(instance, "Unable to decode rewards JSON.");
				return;
			}

			// Recorded here for use by the purchase analytics events.
			currentDeeplinkOrigin = Sony.IAM.lastRequestor != null ? Sony.IAM.lastRequestor : "Deeplink";
			currentIapRewards = ParseMessageRewards(rewards[0]);

			Scene currentScene = SceneManager.GetActiveScene();
			if (currentScene.name == "Collection")
			{
				m_rewardData = currentIapRewards;
				OpenRewardSequencePopup(null);
				if (rewards.Length == 2)
				{
					Application.OpenURL(rewards[1]);
				}
			}
		}

		/// <summary>
		/// Format is "iap-sku-coins". It builds the product id from the sku, records the coin
		/// amount both as the pending reward and in PlayerPrefs, shows the loading indicator, and
		/// starts the purchase. HandlePurchaseResult handles the outcome.
		/// </summary>
		private void HandleIapBasic(string link)
		{
			string iamOforgin = Sony.IAM.lastRequestor != null ? Sony.IAM.lastRequestor : "Deeplink";
			link = link.Replace("iap-", string.Empty);
			string[] purchaseDetails = link.Split('-');

			int itemCost = 0;
			if (int.TryParse(((object)purchaseDetails[1]).ToString(), out itemCost))
			{
				var productId = string.Format(CoinStorePopupV2.SKU_FORMAT, purchaseDetails[0]);
				currentIapRewards = new RewardData();
				currentIapRewards.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, System.Convert.ToInt32(purchaseDetails[1])));
				// The int overload is used, so GetRewardData later reads this back as a single
				// coin reward.
				SaveRewardAmount(productId, itemCost);
				currentIapCoinReward = itemCost;
				NewPopupService.Instance.LoadingIndicatorVisible = true;
				IPurchaseService purchaseService = PurchaseService.Instance;
				purchaseService.PurchaseProduct(productId, HandlePurchaseResult);
				Analytics.Store_Event(StoreEffectorEnum.ATTEMPT, productId, itemCost, iamOforgin);
			}
			else
			{
				GarriVan.Warning(instance, "Cannot parse IAM reward amount.");
			}
		}

		/// <summary>
		/// Takes a JSON payload that needs a "sku" key and may carry reward keys and an optional
		/// "coins" value used only for analytics. It aborts if the sku is empty or no rewards
		/// parse. Otherwise it stores the raw JSON for the product and starts the purchase.
		/// </summary>
		private void HandleIap(string link)
		{
			link = link.Replace("iap-", string.Empty);

			Hashtable jsonDecode = MiniJSON.jsonDecode(link) as Hashtable;
			if( jsonDecode == null )
			{
				GarriVan.Error( instance, "Unable to decode rewards JSON." );
				return;
			}

			if( !jsonDecode.ContainsKey("sku") )
			{
				GarriVan.Error( instance, "Sku not supplied. Aborting sale deeplink." );
				return;
			}

			currentDeeplinkOrigin = Sony.IAM.lastRequestor != null ? Sony.IAM.lastRequestor : "Deeplink";
			string sku = jsonDecode[ "sku" ].ToString();

			currentIapRewards = ParseMessageRewards (link);
			int itemCost = !jsonDecode.ContainsKey ("coins") ? 0 : Convert.ToInt32 (jsonDecode["coins"]);

			string productId = string.Format(CoinStorePopupV2.SKU_FORMAT, sku);

			if (string.IsNullOrEmpty (sku)) {
				GarriVan.Error (instance, "Deeplink purchase SKU is null.");
				return;
			}

			if (currentIapRewards.boosters.Count == 0) {
				GarriVan.Error (instance, "Deeplink rewards could not be parsed.");
				return;
			}


			// The string overload stores the whole JSON, so GetRewardData can rebuild the full
			// multi-item reward with ParseMessageRewards.
			SaveRewardAmount (productId, link);
			NewPopupService.Instance.LoadingIndicatorVisible = true;
			IPurchaseService purchaseService = PurchaseService.Instance;
			purchaseService.PurchaseProduct (productId, HandlePurchaseResult);
			Analytics.Store_Event (StoreEffectorEnum.ATTEMPT, productId, itemCost, currentDeeplinkOrigin);
		}

		/// <summary>
		/// Store callback for both purchase handlers. On success in Collection, crediting, clearing
		/// the stored reward, saving and calling fulfill all wait until the reward sequence
		/// finishes. In other scenes the success popup opens, and crediting, clearing, saving and
		/// fulfill happen at once. On failure the stored reward is cleared and a failure popup
		/// opens in whichever scene is active.
		/// </summary>
		void HandlePurchaseResult(string sku, Product p, bool wasSuccessful, Action fulfill)
		{
			NewPopupService.Instance.LoadingIndicatorVisible = false;
			// These are looked up again rather than taken from the cached properties, so the
			// result reflects whatever scene is active when the store responds.
			CollectionHudManager colHud = FindObjectOfType<CollectionHudManager>();
            SmurfsActualGame game = FindObjectOfType<SmurfsActualGame>();
			SmurfInventory inventory = FindObjectOfType<SmurfInventory>();


			if (wasSuccessful && p != null)
			{
				Analytics.Store_Event (StoreEffectorEnum.PURCHASE, p.definition.id, currentIapCoinReward, currentDeeplinkOrigin);

				if (inventory == null)
					GarriVan.Error(instance, "Null inventory");
                else
				{
					Scene currentScene = SceneManager.GetActiveScene();
					if(currentScene.name == "Collection")
					{
						m_rewardData = currentIapRewards;
						OpenRewardSequencePopup(() =>
						{
							ClearRewardAmount (sku);
							SmurfsSaveService.Instance.Save (true);
							if (fulfill == null)
								GarriVan.Error(instance, "Null fulfill");
							else
								fulfill();
						});
					}
					else
					{
						MultiPurchaseSuccessPopupView multiPurchaseSuccessPopupView = NewPopupService.Instance.GetPopup<MultiPurchaseSuccessPopupView>("MultiPurchaseSuccessPopup");
						if (multiPurchaseSuccessPopupView != null)
						{
							IMultiPurchaseSuccessPopupViewModel viewModel = new MultiPurchaseSuccessPopupViewModel(currentIapRewards);
							multiPurchaseSuccessPopupView.ViewModel = viewModel;
							multiPurchaseSuccessPopupView.CloseEvent += MultiPurchaseSuccessPopupViewOnCloseEvent;
							NewPopupService.Instance.OpenAndGoToFrontOfQueue(multiPurchaseSuccessPopupView);
						}
						RewardSystemService.Instance.UpdateRewardDataInInventory(currentIapRewards, RewardSequenceType.IAP);
						ClearRewardAmount (sku);

						SmurfsSaveService saveService = SmurfsSaveService.Instance;
						if (saveService == null)
							GarriVan.Error(instance, "Null SaveService");
						else
						{
							SmurfsSaveService.Instance.Save (true);

							// fulfill runs only after the save succeeds, so the purchase is
							// completed only once the rewards have been written.
							if (fulfill == null)
								GarriVan.Error(instance, "Null fulfill");
							else
								fulfill ();
						}
					}
				}

				Advertising.UpdateInterstitialGracePeriod (p.definition.id);
			}
			else
			{
				string skuOrProductId = sku;
				if(p != null)
				{
					skuOrProductId = p.definition.id;
				}

				Analytics.Store_Event (StoreEffectorEnum.FAIL, skuOrProductId, currentIapCoinReward, currentDeeplinkOrigin);
				ClearRewardAmount (sku);

				Scene currentScene = SceneManager.GetActiveScene();
				if (currentScene.name == "Collection" && colHud != null)
				{
					colHud.OpenPurchaseFailedPopup();
				}
				else if(SceneManager.GetActiveScene().name == "SmurfsGameplay" && game != null)
				{
					game.OpenPurchaseFailedPopup();
				}
			}
		}

		/// <summary>
		/// Static so that the same delegate can be removed from the popup's close event; it fetches
		/// the popup again by name to unsubscribe and close it.
		/// </summary>
		private static void MultiPurchaseSuccessPopupViewOnCloseEvent()
		{
			MultiPurchaseSuccessPopupView multiPurchaseSuccessPopupView = NewPopupService.Instance.GetPopup<MultiPurchaseSuccessPopupView>("MultiPurchaseSuccessPopup");
			multiPurchaseSuccessPopupView.CloseEvent -= MultiPurchaseSuccessPopupViewOnCloseEvent;
			NewPopupService.Instance.ClosePopup(multiPurchaseSuccessPopupView);
		}

		/// <summary>
		/// Removes the pending reward for a product, whether it was stored as an int or as a JSON
		/// string, since both share one key.
		/// </summary>
		public static void ClearRewardAmount(string productId)
		{
			PlayerPrefs.DeleteKey(PlayerPrefsRewardKey + "_" + productId);
		}

		private static void SaveRewardAmount(string productId, int rewardAmount)
		{
			PlayerPrefs.SetInt(PlayerPrefsRewardKey + "_" + productId, rewardAmount); 
		}

		private static void SaveRewardAmount(string productId, string rewardJson)
		{
			PlayerPrefs.SetString(PlayerPrefsRewardKey + "_" + productId, rewardJson); 
		}

		/// <summary>
		/// Reads and consumes a pending reward. An int entry, found when the value read is not the
		/// -1 default, becomes a single coin reward. Otherwise a stored JSON string is parsed. An
		/// empty RewardData is returned when neither exists. A found entry is deleted, so a second
		/// call for the same product returns empty.
		/// </summary>
		public static RewardData GetRewardData(string productId)
		{
			int rewardAmount = PlayerPrefs.GetInt(PlayerPrefsRewardKey + "_" + productId, -1);

			if (rewardAmount == -1)
			{
				// Checking if there is a multiple item reward


				string rewardJson = PlayerPrefs.GetString(PlayerPrefsRewardKey + "_" + productId, string.Empty);
				if (!string.IsNullOrEmpty(rewardJson))
				{
					PlayerPrefs.DeleteKey(PlayerPrefsRewardKey + "_" + productId);
					return ParseMessageRewards(rewardJson);
				}

				return new RewardData();
			}

			PlayerPrefs.DeleteKey(PlayerPrefsRewardKey + "_" + productId);

			RewardData rewardData = new RewardData();
			rewardData.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, rewardAmount, string.Empty));
			return rewardData;
		}

		/// <summary>
		/// Grants the coin amount from the connect link once login succeeds, saves, and then
		/// unsubscribes itself so later logins do not pay out again.
		/// </summary>
		void HandleFBConnectReward()
		{
			CollectionHudManager colHud = FindObjectOfType<CollectionHudManager>();
			colHud.OpenPurchaseSuccessPopup(BoosterType.CoinsSingle, fbConnectRewardAmount);
			SmurfInventory.AddCoins(fbConnectRewardAmount, CoinEffector.GIFTFBCONNECT);
			SmurfsSaveService.Instance.Save(true);
			FbService.instance.LoginSuccessEvent -= HandleFBConnectReward;
		}

		/// <summary>
		/// Polls once per frame until deeplinkPopupOpen is cleared, then marks saved links as
		/// processed and runs the caller's continuation.
		/// </summary>
		private IEnumerator WaitForDeeplinkDismissal(Action onComplete)
		{
			while (deeplinkPopupOpen != false)
			{
				yield return null;
			}
			s_deeplinkProcessed = true;
			if (onComplete != null)
				onComplete();
		}

		private void EmailSupport()
		{
			SmurfsSaveService smurfsSaveService = SmurfsSaveService.Instance;

			string subject = WWW.EscapeURL("Smurfs");
			subject = subject.Replace("+", "%20");

			string fbId = string.Empty;
			if (FB.IsLoggedIn)
			{
				if (AccessToken.CurrentAccessToken != null)
				{
					fbId = AccessToken.CurrentAccessToken.UserId + " (Logged In)";
				}
				else
				{
					fbId = "(Not Available)";
				}
			}
			else
			{
				fbId = "(Not Logged In)";
			}
				
			string emailBody = "Add any additional details of the issue here\n\n"
				+ "Device ID: " + SystemInfo.deviceUniqueIdentifier + "\n"
				+ "User ID: " + smurfsSaveService.playerData.playerId + "\n"
				+ "Facebook ID: " + fbId + "\n"
				+ "Device Version: " + SystemInfo.deviceModel + "\n"
				+ "Client Version: " + CurrentBundleVersion.version + "\n"
				+ "OS: " + SystemInfo.operatingSystem;
			emailBody = WWW.EscapeURL(emailBody);
			emailBody = emailBody.Replace("+", "%20");

			string recipient = "gamesupport@studio.example";
			string mailTo = "mailto:" + recipient + "?subject=" + subject + "&body=" + emailBody;
			Application.OpenURL(mailTo);
		}

		/// <summary>
		/// Maps known JSON keys to booster entries in a fixed order, and a null decode yields an
		/// empty RewardData. For example, {"coins":500,"npcUnlock":"a, b,"} gives CoinsSingle 500
		/// followed by NPCUnlock "a" and NPCUnlock "b".
		/// </summary>
		public static RewardData ParseMessageRewards(string payloadString)
		{
			Hashtable jsonDecode = MiniJSON.jsonDecode(payloadString) as Hashtable;
			RewardData rewardData = new RewardData();
			if (jsonDecode == null)
				return rewardData;

			if (jsonDecode.ContainsKey("coins"))
				rewardData.boosters.Add (new BoosterTouple(BoosterType.CoinsSingle, System.Convert.ToInt32(jsonDecode["coins"])));
			
			if (jsonDecode.ContainsKey("smurfberries"))
				rewardData.boosters.Add (new BoosterTouple(BoosterType.SmurfberrySingle, System.Convert.ToInt32(jsonDecode["smurfberries"])));

            if (jsonDecode.ContainsKey("hearts"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.ExtraHearts, System.Convert.ToInt32(jsonDecode["hearts"])));

            if (jsonDecode.ContainsKey("unlimitedHearts"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.UnlimitedHearts, System.Convert.ToInt32(jsonDecode["unlimitedHearts"])));

            if (jsonDecode.ContainsKey("superFill"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.SuperFill, System.Convert.ToInt32(jsonDecode["superFill"])));

            if (jsonDecode.ContainsKey("rainbowBubble"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.RainbowBubble, System.Convert.ToInt32(jsonDecode["rainbowBubble"])));

            if (jsonDecode.ContainsKey("moreBubbles"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.MoreBubbles, System.Convert.ToInt32(jsonDecode["moreBubbles"])));

            if (jsonDecode.ContainsKey("colorClear"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.ColorClear, System.Convert.ToInt32(jsonDecode["colorClear"])));

            if (jsonDecode.ContainsKey("horizontalZap"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.HorizontalZap, System.Convert.ToInt32(jsonDecode["horizontalZap"])));

            if (jsonDecode.ContainsKey("verticalZap"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.VerticalZap, System.Convert.ToInt32(jsonDecode["verticalZap"])));

            if (jsonDecode.ContainsKey("starShower"))
                rewardData.boosters.Add(new BoosterTouple(BoosterType.StarShower, System.Convert.ToInt32(jsonDecode["starShower"])));

            string npcRewardKey = null;
			// "NPCUnlock" wins when both spellings are present, and only one key is read.
			if (jsonDecode.ContainsKey("NPCUnlock"))
			{
				npcRewardKey = "NPCUnlock";
			}
            else if (jsonDecode.ContainsKey("npcUnlock"))
			{
				npcRewardKey = "npcUnlock";
			}

			if (!string.IsNullOrEmpty(npcRewardKey))
			{
				string npcIdCSV = jsonDecode[npcRewardKey] as string;
				if (!string.IsNullOrEmpty(npcIdCSV))
				{
					string[] idStrings = npcIdCSV.Split(',');
					List<string> npcIdStrings = new List<string>(idStrings);

					// Walking backwards lets RemoveAt drop blank ids without shifting elements
					// that are still to be visited.
					for (int i = npcIdStrings.Count - 1; i >= 0; i--)
					{
						npcIdStrings[i] = npcIdStrings[i].Trim();
						if (string.IsNullOrEmpty(npcIdStrings[i]))
						{
							npcIdStrings.RemoveAt(i);
						}
					}

					foreach (string npcId in npcIdStrings)
					{
						rewardData.boosters.Add(new BoosterTouple(BoosterType.NPCUnlock, 0, npcId) );
					}
				}
			}

			return rewardData;
		}

		/// <summary>
		/// Resets the popup, adds every non-NPC reward with a rolled quantity above zero, and
		/// registers each NPC reward. It then subscribes to the done event and brings the popup to
		/// the front. The done callback is kept for OnRewardSequenceDone or the NPC placement to
		/// call.
		/// </summary>
		void OpenRewardSequencePopup(Action doneCallback)
		{
			m_popupService = NewPopupService.Instance;
			m_saveService = SmurfsSaveService.Instance;
			m_rewardSequenceDoneCallback = doneCallback;
			m_rewardingAnNpc = false;


			RewardSequencePopup rewardSequencePopup =
				m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
			
			rewardSequencePopup.chestType = ChestType.None;
            rewardSequencePopup.rewardSequenceType = RewardSequenceType.IAP;
			rewardSequencePopup.ClearRewards();
			
			int npcRewardCount = 0;
			
			foreach (var booster in m_rewardData.boosters)
			{
				if (booster.booster != BoosterType.NPCUnlock)
				{
					var qty = booster.GetRolledQuantity ();

					if (qty > 0) {
						rewardSequencePopup.SetBoosterReward (booster.booster, qty);
					} else {
						Debug.LogWarning ("Quantity is 0.");
					}
				}
				else if (booster.booster == BoosterType.NPCUnlock)
				{
					m_rewardingAnNpc = true;
					// Overwritten on each NPC entry, so with several NPCs only the last one is
					// animated and placed.
					m_rewardedNpcId = booster.NPCID;
					rewardSequencePopup.SetNpcReward(booster.NPCID);
					npcRewardCount += 1;
				}
			}

			// CloseRewardSequencePopup removes this subscription, so each open adds exactly one
			// handler.
			rewardSequencePopup.DoneEvent += OnRewardSequenceDone;
			m_popupService.OpenAndGoToFrontOfQueue(rewardSequencePopup);
		}

		/// <summary>
		/// Closes the popup and adds NPC rewards to the inventory. Without an NPC, it credits the
		/// remaining rewards, saves and runs the callback. With an NPC, crediting and the callback
		/// move to OnPlaceNpcToPlacematSequenceDone.
		/// </summary>
		void OnRewardSequenceDone()
		{
			CloseRewardSequencePopup();
			RewardSequencePopup rewardSequencePopup =
				m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");

			// Add the npc rewards to player inventory. Skip the last one because rewardSequencePopup will do that during its placement animation
			for (int i = 0; i < rewardSequencePopup.npcRewards.Count; i++)
			{
				if (i == rewardSequencePopup.npcRewards.Count - 1)
					break;
		
				string npcId = rewardSequencePopup.npcRewards[i];
				m_saveService.playerData.AddNpcToInventory(npcId, SmurfDatabase.Instance, false);
			}

			if (m_rewardingAnNpc)
			{
				PlayNpcPlacementSequence();
			}
			else
			{
                RewardSystemService.Instance.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.IAP);
                m_saveService.Save(true);
				if (m_rewardSequenceDoneCallback != null)
					m_rewardSequenceDoneCallback();
			}
		}

		void CloseRewardSequencePopup()
		{
			RewardSequencePopup rewardSequencePopup =
				m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");

			rewardSequencePopup.DoneEvent -= OnRewardSequenceDone;
			m_popupService.ClosePopup(rewardSequencePopup);
		}

		/// <summary>
		/// Looks up the placeable data and NPC type for the last rewarded NPC and starts the HUD
		/// placement sequence with the popup's animation controller. It subscribes first, so the
		/// done handler is attached before the sequence can finish.
		/// </summary>
		void PlayNpcPlacementSequence()
		{
			RewardSequencePopup rewardSequencePopup =
				m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");

			BasePlaceableData playablePlaceableIcon = null;
			SmurfDatabase.Instance.TryGetBasePlaceableData(m_rewardedNpcId, out playablePlaceableIcon);
			NpcType npcType = SmurfDatabase.Instance.GetNpcType(m_rewardedNpcId);

            colHud.placeNpcToPlacematSequence.SequenceDoneEvent += OnPlaceNpcToPlacematSequenceDone;
            colHud.placeNpcToPlacematSequence.StartSequence(colHud.PlacematViewModel, colHud.panesController, colHud, playablePlaceableIcon, npcType, rewardSequencePopup.npcAnimationController);
		}

		/// <summary>
		/// Unsubscribes, appends the placed NPC to the reward data so that it is credited along
		/// with the other rewards, resets the NPC state, runs the caller's callback, and refreshes
		/// the HUD badges.
		/// </summary>
		void OnPlaceNpcToPlacematSequenceDone()
		{
            colHud.placeNpcToPlacematSequence.SequenceDoneEvent -= OnPlaceNpcToPlacematSequenceDone;

			BoosterTouple npcRewardData = new BoosterTouple();
			npcRewardData.NPCID = m_rewardedNpcId;
			npcRewardData.booster = BoosterType.NPCUnlock;
			m_rewardData.boosters.Add(npcRewardData);
			RewardSystemService.Instance.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.IAP);

			m_rewardingAnNpc = false;
			m_rewardedNpcId = string.Empty;

			if (m_rewardSequenceDoneCallback != null)
				m_rewardSequenceDoneCallback();

			colHud.panesController.InitBadges();
		}
	}
}
