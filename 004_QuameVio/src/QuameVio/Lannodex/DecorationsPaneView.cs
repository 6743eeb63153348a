/*
 * Runs a decoration store pane. It sorts every decoration from the database into per-location
 * lists of DecorationItemData, using the saved placemat NPCs to decide stored, unlocked, seen and
 * price state. For the chosen theme page it then puts one location group view into the scroll
 * content. SetData must run first; it fills the lists and calls RefreshView, which picks the theme
 * page, and the theme scroll's page-change callback rebuilds the views and marks unlocked items
 * seen. Buying goes through the detail view, whose handlers BuyButton subscribes and each handler
 * removes again; a purchase appends an INVENTORY entry to the placemat model and raises
 * NpcPlaceAction. A focus decoration set by ForceItemPurchase either opens the detail view on its
 * own or drives the FTUE flow, which uses a copy of the item view over a scrim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json.Utilities;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.UI;


namespace QuameVio.Lannodex
{
	public class DecorationsPaneView : MonoBehaviour
	{
		/// <summary>
		/// One row per decoration, built in CreateUnlockedDecorationsList. npcItemPrice already
		/// holds any price override and the scaling by earlier purchases, so views can show it as
		/// it is.
		/// </summary>
		public class DecorationItemData
		{
			public string decorationId = string.Empty;
			public bool isUnlocked;
			public bool isStored;
			public int quantityStored;
			public DecorationData decorationData;
			public bool isBuyable;
			public int npcItemPrice;
			public bool isSeenByPlayer;
			public int unlockLevel;
			public bool isMysteryItem;
			public bool isAvailable = true;
			public int sortingIndex;
		}


		[SerializeField]
		private CanvasGroup m_decorationsPaneCG;

		[SerializeField]
		private RectTransform m_scrollParent;

		[SerializeField]
		private ScrollRect scrollRect;

		[SerializeField]
		private ContentSizeFitter m_contentSizeFitter;

		[SerializeField]
		private Button m_infoButton;

		/// <summary>
		/// Page order of the theme scroll: SetDisplayRoutine looks up a theme's index here, and
		/// ScrollPageChange maps a page index back to a theme id.
		/// </summary>
		[SerializeField]
		private string[] m_themeIds;

		[SerializeField]
		private DecorationDetailView m_decorationDetailView;

		[SerializeField]
		private NpcItemView m_npcItemView;

		[SerializeField]
		private DecorationItemsLocationGroupView m_decorationItemsLocationGroupView;

		[SerializeField]
		private Transform m_fakePinkHouseParent;

		[SerializeField]
		private Transform m_fakePinkHousePurchaseParent;

		[SerializeField]
		private Button m_fakePurchaseButtonParent;

		[SerializeField]
		private AudioClip m_purchaseSFX;

		[SerializeField]
		private GameObject m_ftueScrimObject;

		[SerializeField]
		private PageButtonHorizontalScroll m_themeScroll;

		[SerializeField]
		private Text m_themeTitle;

		[SerializeField]
		private Transform m_objectPoolParent;

		/// <summary>
		/// Pool of item views handed out by GetOrInstantiateItemView and refilled by PoolItemView.
		/// It is created in Start, and HidePane destroys its contents.
		/// </summary>
		private NpcItemView m_lastRecentlyUnlockedSmurf;

		/// <summary>
		/// Copy of the focused item view used only in the FTUE flow. It is created in
		/// CreateDecorationViews and destroyed in RemoveAllItemLocationGroups.
		/// </summary>
		private NpcItemView m_fakeItemViewFtue;

		private DecorationItemsLocationGroupView m_itemLocationGroupView;

		private DecorationItemData m_decorationItemDataFtue;

		private List<DecorationItemsLocationGroupView> m_decorationItemsLocationGroups;

		private bool m_isLoadingDecorations;

		/// <summary>
		/// Decoration id set by ForceItemPurchase. While it is non-empty it picks the opening theme
		/// and makes the pane open that item's detail view.
		/// </summary>
		private string m_focusDecoration;

		private bool m_isFtue;

		private List<string> m_unlockedDecorationsList;

		private IPlacematViewModel m_placematViewModel;

		private SmurfDatabase m_smurfDb;

		private PlayMakerFSM m_collectionFsm;

		private Queue<NpcItemView> m_objectPool;

		private string m_currentTabLocationTheme = string.Empty;

		/// <summary>
		/// Location id to decorations whose unlock location is that id. InitializeData gives every
		/// location an empty list before CreateUnlockedDecorationsList fills them.
		/// </summary>
		private Dictionary<string, List<DecorationItemData>> m_allDecorations = new Dictionary<string, List<DecorationItemData>>();

		/// <summary>
		/// Theme id to the last unlocked but unseen decoration in library order. A later match in
		/// the same theme overwrites an earlier one.
		/// </summary>
		private Dictionary<string, string> m_recentlyUnlockedIdBasedOnTheme = new Dictionary<string, string>();

		private Dictionary<string, int> m_unseenNpcCount = new Dictionary<string, int>();

		private List<string> m_unlockedLocations = new List<string>();

		/// <summary>
		/// Reads the save service every time, so it always reflects the current save data rather
		/// than a cached copy.
		/// </summary>
		private PlacematPlayerData Model
		{
			get
			{
				return SmurfsSaveService.Instance.playerData.placematPositions;
			}
		}

		public event Action<Vector3, string> NpcPlaceAction;

		public event Action<Vector3> NotEnoughSmurfberriesEvent;

		public event Action TabClickedEvent;

		public event Action PaneLoadedEvent;

		/// <summary>
		/// The pool is made before the first yield, so it exists from the first frame. The object
		/// is deactivated one frame later, and only then are the page and FTUE button listeners
		/// attached; OnDestroy removes both.
		/// </summary>
		private IEnumerator Start()
		{
			m_objectPool = new Queue<NpcItemView>();
			m_ftueScrimObject.SetActive(false);
			yield return null;
			gameObject.SetActive(false);
			m_themeScroll.OnPageScrollChanged += ScrollPageChange;
			m_fakePurchaseButtonParent.onClick.AddListener(FakePurchaseButtonPressed);
		}

		private void OnDestroy()
		{
			m_themeScroll.OnPageScrollChanged -= ScrollPageChange;
			m_fakePurchaseButtonParent.onClick.RemoveListener(FakePurchaseButtonPressed);
		}

		/// <summary>
		/// Tears down everything SetDisplayRoutine and BuyButton set up. The detail-view handlers
		/// are removed only while that view is active, because BuyButton subscribes them and
		/// activates it in the same call. Pooled views are destroyed here, not just dequeued, so
		/// the pool starts empty the next time the pane opens.
		/// </summary>
		public void HidePane()
		{
			RemoveAllItemLocationGroups();
			m_decorationsPaneCG.alpha = 0f;
			if (m_infoButton)
			{
				m_infoButton.onClick.RemoveListener(InfoButtonClicked);
			}

			m_decorationDetailView.CancelEvent -= OnDecorationDetailViewCancelClicked;
			if (m_decorationDetailView.gameObject.activeSelf)
			{
				m_decorationDetailView.BuyButtonAction -= BuyFromDetailView;
				m_decorationDetailView.CancelButtonAction -= CancelFromDetailView;
				m_decorationDetailView.ShowNotEnoughCurrencyAction -= ShowNotEnoughCurrency;
				m_decorationDetailView.HideView();
			}
			
			if (m_objectPool != null)
			{
				foreach (NpcItemView obj in m_objectPool)
				{
					Destroy(obj.gameObject);
				}
				
				m_objectPool.Clear();
			}
			
			m_themeScroll.enabled = true;
		}

		private void OnDecorationDetailViewCancelClicked()
		{
			m_themeScroll.enabled = true;
		}

		/// <summary>
		/// Runs the callback given to SetupPurchaseFTUE2 and then completes the FTUE purchase.
		/// </summary>
		private void FakePurchaseButtonPressed()
		{
			if (m_fakePurchaseButtonEvent != null)
			{
				m_fakePurchaseButtonEvent();
			}
			
			ClearPurchaseFTUE2();
		}
		
		private Action m_fakePurchaseButtonEvent;

		/// <summary>
		/// Does nothing unless CreateDecorationViews has already built the FTUE copy, which happens
		/// only when m_isFtue is set and a focus decoration exists.
		/// </summary>
		public void SetupPurchaseFTUE1(Action onClick)
		{
			if (m_fakeItemViewFtue != null)
			{
				m_ftueScrimObject.SetActive(true);
				m_fakeItemViewFtue.AddButtonEvent(onClick);
				StartCoroutine(DelaySetupPurchaseFtue1());
			}
		}

		/// <summary>
		/// Scrolls with animation to the focus item, then polls once per frame until the group
		/// returns a view for it, and places the copy at that view's world position. Moving it to
		/// the last sibling one frame later makes it draw above the other children of its parent.
		/// </summary>
		private IEnumerator DelaySetupPurchaseFtue1()
		{
			yield return StartCoroutine(StartCenterItem(m_itemLocationGroupView.GetFocusItemRect(), false));
			NpcItemView itemView = null;
			while (itemView == null)
			{
				itemView = m_itemLocationGroupView.GetFocusItemView();
				yield return null;
			}
			
			m_fakePinkHouseParent.gameObject.SetActive(true);
			m_fakePinkHouseParent.transform.position = itemView.transform.position;
			m_fakeItemViewFtue.AddButtonEvent(ClearPurchaseFTUE1);
			yield return null;
			m_fakePinkHouseParent.transform.SetAsLastSibling();
		}

		public void ClearPurchaseFTUE1()
		{
			m_fakePinkHouseParent.gameObject.SetActive(false);
			m_fakeItemViewFtue.RemoveButtonEvent(ClearPurchaseFTUE1);
		}

		/// <summary>
		/// The second FTUE step only changes the price label to the localized "Free" text and shows
		/// the purchase overlay. The purchase itself happens in ClearPurchaseFTUE2.
		/// </summary>
		public void SetupPurchaseFTUE2(Action onClick)
		{
			m_ftueScrimObject.SetActive(false);
			m_decorationDetailView.ForcePriceForFTUE(Localization.GetText("Free", null));
			m_fakePinkHousePurchaseParent.gameObject.SetActive(true);
			m_fakePurchaseButtonEvent = onClick;
		}

		/// <summary>
		/// Buys the FTUE item through the same BuyFromDetailView path as a normal purchase, so it
		/// also unsubscribes the detail-view handlers, saves and plays the sound. Then it hides the
		/// overlay and the detail view.
		/// </summary>
		public void ClearPurchaseFTUE2()
		{
			m_fakePurchaseButtonEvent = null;
			BuyFromDetailView(m_decorationItemDataFtue, m_fakeItemViewFtue);
			m_fakePinkHousePurchaseParent.gameObject.SetActive(false);
			m_decorationDetailView.gameObject.SetActive(false);
		}

		public void ClearForcedItemPurchase()
		{
			m_focusDecoration = string.Empty;
			m_isFtue = false;
		}

		public void ForceItemPurchase(string decorId, bool isFtue)
		{
			m_focusDecoration = decorId;
			m_isFtue = isFtue;
		}

		/// <summary>
		/// StopAllCoroutines runs first, so a CreateDecorationViews or centering coroutine still
		/// running cannot touch groups or the FTUE copy after they are destroyed. It also stops
		/// SetDisplayRoutine if that is still running.
		/// </summary>
		private void RemoveAllItemLocationGroups()
		{
			StopAllCoroutines();
			
			if (m_decorationItemsLocationGroups != null && m_decorationItemsLocationGroups.Count > 0)
			{
				for (int i = 0; i < m_decorationItemsLocationGroups.Count; i++)
				{
					m_decorationItemsLocationGroups[i].RemoveAllDecorations();
					Destroy(m_decorationItemsLocationGroups[i].gameObject);
				}

				m_decorationItemsLocationGroups.Clear();
			}

			if (m_fakeItemViewFtue != null)
			{
				m_fakeItemViewFtue.BuyButtonClickedEvent -= BuyButton;
				m_fakeItemViewFtue.PlaceClickedEvent -= PlaceDecoration;
				Destroy(m_fakeItemViewFtue.gameObject);
				m_fakeItemViewFtue = null;
			}
		}

		
		/// <summary>
		/// The current location's theme is used unless a focus decoration is set. In that case the
		/// first list containing it, in dictionary order, gives the theme. Page numbers are the
		/// theme index plus one: a theme at index 2 gives page 3, and a theme missing from
		/// m_themeIds gives IndexOf -1 and so page 0.
		/// </summary>
		private IEnumerator SetDisplayRoutine()
		{
			m_themeScroll.enabled = true;
			if (m_infoButton)
			{
				m_infoButton.onClick.AddListener(InfoButtonClicked);
			}

			m_decorationDetailView.CancelEvent += OnDecorationDetailViewCancelClicked;
			m_decorationsPaneCG.alpha = 1f;
			m_currentTabLocationTheme = GetCurrentLocationTheme();
			if (!string.IsNullOrEmpty(m_focusDecoration))
			{
				foreach (KeyValuePair<string, List<DecorationItemData>> pair in m_allDecorations)
				{
					DecorationItemData item = pair.Value.Find(x => x.decorationId == m_focusDecoration);
					if (item != null)
					{
						m_currentTabLocationTheme = item.decorationData.npcThemeType;
						break;
					}
				}
			}
			
			int themeIndex = Array.IndexOf(m_themeIds, m_currentTabLocationTheme);
			yield return null;
			m_themeScroll.SetPage(themeIndex + 1, true);
			yield return null;
		}

		/// <summary>
		/// The old groups are removed, which also stops running coroutines, before the new creation
		/// coroutine starts. Then the scroll jumps to the top and every unlocked decoration of the
		/// theme is marked seen.
		/// </summary>
		private void ScrollPageChange(int pageIndex)
		{
			m_currentTabLocationTheme = m_themeIds[pageIndex];
			CollectionThemeData? themeData = CollectionLocationDatabase.Instance.GetThemeData(m_currentTabLocationTheme);
			m_themeTitle.text = Localization.GetText(themeData.Value.NameLocalizationId, null);
			RemoveAllItemLocationGroups();
			StartCoroutine(CreateDecorationViews());
			scrollRect.verticalNormalizedPosition = 1f;
			HandleTabClickedEvent(m_currentTabLocationTheme);
		}

		/// <summary>
		/// Clearing the y offset and the velocity stops momentum from the previous page carrying
		/// into the new content.
		/// </summary>
		private IEnumerator CreateDecorationViews()
		{
			Vector2 contentAnchoredPosition = scrollRect.content.anchoredPosition;
			contentAnchoredPosition.y = 0f;
			scrollRect.content.anchoredPosition = contentAnchoredPosition;
			scrollRect.velocity = Vector2.zero;
			ActiveScrollView();
			HashSet<string> locationsInTheme = new HashSet<string>(CollectionLocationDatabase.Instance.GetLocationInTheme(m_currentTabLocationTheme));
			m_decorationItemsLocationGroups = new List<DecorationItemsLocationGroupView>();
			DecorationItemsLocationGroupView viewWithFocusItem = null;
			DecorationItemsLocationGroupView decorItemsLocationGroupInstance;
			// Only one group is created for the whole theme. It receives the theme, the focus
			// decoration and the FTUE flag, and resolves its own locations and items.
			decorItemsLocationGroupInstance = Instantiate(m_decorationItemsLocationGroupView, Vector3.zero, Quaternion.identity, m_scrollParent);
			decorItemsLocationGroupInstance.transform.localPosition = Vector3.zero;
			decorItemsLocationGroupInstance.SetData(this, m_collectionFsm, scrollRect, m_currentTabLocationTheme, m_focusDecoration, m_isFtue);
			m_decorationItemsLocationGroups.Add(decorItemsLocationGroupInstance);
			// Turning the size fitter off for one frame and back on forces the content to resize
			// around the new group, so rects and normalized positions read after this are up to
			// date.
			if (m_contentSizeFitter)
			{
				m_contentSizeFitter.enabled = false;
				yield return null;
				m_contentSizeFitter.enabled = true;
			}

			yield return null;
			// If more than one group reports a focus item, every earlier one loses its
			// recently-unlocked flag and its theme entry, so only the last one is focused.
			foreach (DecorationItemsLocationGroupView decorationItemsLocationGroupView in m_decorationItemsLocationGroups)
			{
				decorationItemsLocationGroupView.UpdateItems(scrollRect.normalizedPosition);
				if (decorationItemsLocationGroupView.HasFocusItem())
				{
					if (viewWithFocusItem != null)
					{
						ClearRecentlyUnlockedId(viewWithFocusItem.GetFocusItemData().decorationData.npcThemeType);
						viewWithFocusItem.RemoveRecentlyUnlockedFlag();
					}
					
					viewWithFocusItem = decorationItemsLocationGroupView;
				}
			}
			
			// Without a focus item the pane is ready at once, and scrolling stays enabled.
			if (viewWithFocusItem == null)
			{
				PaneLoaded();
				yield break;
			}
			
			// Vertical scrolling stays off while the focus item is being centered or prepared, so
			// the user cannot drag it away.
			DeactivateScrollView();
			// In the FTUE path the copy gets the focus item's size and data and is parked at x =
			// -10000, off screen. DelaySetupPurchaseFtue1 later moves it over the real item, and
			// the scrim is shown behind it.
			if (m_isFtue && !string.IsNullOrEmpty(m_focusDecoration))
			{
				Rect currentRect = viewWithFocusItem.GetFocusItemRect();
				m_itemLocationGroupView = viewWithFocusItem;
				m_decorationItemDataFtue = viewWithFocusItem.GetFocusItemData();
				m_fakeItemViewFtue = Instantiate(m_npcItemView, Vector3.zero, Quaternion.identity, m_fakePinkHouseParent);
				(m_fakeItemViewFtue.transform as RectTransform).sizeDelta = currentRect.size;
				m_fakeItemViewFtue.SetFtuiItem();
				m_fakeItemViewFtue.transform.localPosition = Vector3.zero;
				m_fakePinkHouseParent.gameObject.SetActive(true);
				m_fakeItemViewFtue.BuyButtonClickedEvent += BuyButton;
				m_fakeItemViewFtue.PlaceClickedEvent += PlaceDecoration;
				m_fakeItemViewFtue.SetData(m_decorationItemDataFtue, NpcType.DECORATION, m_collectionFsm, false, true, true, false, true, SmurfsRequestService.Instance.IsDecorRequestNotFulfilled(m_focusDecoration));
				m_fakePinkHouseParent.transform.position = Vector3.left * 10000f;
				(m_fakePinkHouseParent.transform as RectTransform).sizeDelta = currentRect.size;
				m_ftueScrimObject.SetActive(true);
				yield return new WaitForEndOfFrame();
			}
			else
			{
				// Centering is instant only when a focus decoration is set; a newly unlocked item
				// gets the animated scroll.
				yield return StartCoroutine(StartCenterItem(viewWithFocusItem.GetFocusItemRect(), !string.IsNullOrEmpty(m_focusDecoration)));
				NpcItemView itemView = null;
				while (itemView == null)
				{
					itemView = viewWithFocusItem.GetFocusItemView();
					yield return null;
				}
				
				// A forced item opens its detail view once. The focus id is cleared first, so a
				// later page change does not open it again.
				if (!string.IsNullOrEmpty(m_focusDecoration))
				{
					m_focusDecoration = string.Empty;
					BuyButton(itemView, viewWithFocusItem.GetFocusItemData());
				}
				else
				{
					// Without a forced item, the focus item is treated as newly unlocked: its
					// unlock sequence plays, its flag and theme entry are cleared, and the 0.8 s
					// wait lets the sequence run before scrolling is turned back on.
					itemView.ShowUnlockSequence();
					ClearRecentlyUnlockedId(viewWithFocusItem.GetFocusItemData().decorationData.npcThemeType);
					viewWithFocusItem.RemoveRecentlyUnlockedFlag();
					yield return new WaitForSeconds(0.8f);
				}
				ActiveScrollView();
			}

			PaneLoaded();
		}

		/// <summary>
		/// Converts the item's rect to a vertical normalized position, offset so the item sits
		/// about a third of the way down the viewport. Example: rect.y = -900, viewport height 600,
		/// content height 2100 gives 1 + (-900 + 200) / 1500 ≈ 0.533. The result is clamped to [0,
		/// 1].
		/// </summary>
		private IEnumerator StartCenterItem(Rect currentRect, bool isInstant)
		{
			Vector2 initScroll = Vector2.zero;
			initScroll.y = 1f + ((currentRect.y + scrollRect.viewport.rect.height / 3f) / (scrollRect.content.rect.height - scrollRect.viewport.rect.height));
			// The instant path waits one frame so layout is settled before the position is set.
			// The animated path starts at the top, waits 0.5 s, tweens for 0.25 s, and waits 0.35
			// s so the tween has finished before the caller continues.
			if (isInstant)
			{
				yield return null;
				scrollRect.verticalNormalizedPosition = Mathf.Clamp(initScroll.y, 0f, 1f);
			}
			else
			{
				scrollRect.verticalNormalizedPosition = 1f;
				yield return new WaitForSeconds(0.5f);
				scrollRect.DOVerticalNormalizedPos(Mathf.Clamp(initScroll.y, 0f, 1f), 0.25f, false);
				yield return new WaitForSeconds(0.35f);
			}
		}

		/// <summary>
		/// All three detail-view handlers are removed, so the next BuyButton call subscribes them
		/// once rather than stacking them. The purchase is saved at once with Save(true).
		/// </summary>
		private void BuyFromDetailView(DecorationItemData decorationItemData, NpcItemView npcItemView)
		{
			m_decorationDetailView.BuyButtonAction -= BuyFromDetailView;
			m_decorationDetailView.CancelButtonAction -= CancelFromDetailView;
			m_decorationDetailView.ShowNotEnoughCurrencyAction -= ShowNotEnoughCurrency;
			if (m_infoButton)
			{
				m_infoButton.gameObject.SetActive(true);
			}

			BuyDecoration(decorationItemData, npcItemView.tooltipRoot.position);
			SmurfsSaveService.Instance.Save(true);
			if (m_purchaseSFX)
			{
				AudioManager.instance.PlaySoundEffect(m_purchaseSFX);
			}
		}

		private void CancelFromDetailView()
		{
			m_decorationDetailView.BuyButtonAction -= BuyFromDetailView;
			m_decorationDetailView.CancelButtonAction -= CancelFromDetailView;
			m_decorationDetailView.ShowNotEnoughCurrencyAction -= ShowNotEnoughCurrency;
			if (m_infoButton)
			{
				m_infoButton.gameObject.SetActive(true);
			}
		}

		
		/// <summary>
		/// Subscribes the detail-view handlers, which one of BuyFromDetailView,
		/// CancelFromDetailView or HidePane removes again. It also disables the theme scroll so a
		/// page change cannot rebuild the views under the open detail view; the detail view's
		/// cancel event or HidePane turns it back on.
		/// </summary>
		public void BuyButton(NpcItemView npcItemView, DecorationItemData decorationItemData)
		{
			m_decorationDetailView.BuyButtonAction += BuyFromDetailView;
			m_decorationDetailView.CancelButtonAction += CancelFromDetailView;
			m_decorationDetailView.ShowNotEnoughCurrencyAction += ShowNotEnoughCurrency;
			m_decorationDetailView.SetData(decorationItemData, npcItemView);
			m_decorationDetailView.gameObject.SetActive(true);
			m_themeScroll.enabled = false;
			if (m_infoButton)
			{
				m_infoButton.gameObject.SetActive(false);
			}
		}

		private IEnumerator DelayScrollActivation()
		{
			yield return new WaitForSeconds(0.8f);
			ActiveScrollView();
		}

		private void ActiveScrollView()
		{
			if (scrollRect != null)
			{
				scrollRect.vertical = true;
			}
		}

		private void DeactivateScrollView()
		{
			if (scrollRect != null)
			{
				scrollRect.vertical = false;
			}
		}

		/// <summary>
		/// Reuses pooled views in first-in, first-out order, reactivating and reparenting each one.
		/// A new view is instantiated only when the pool is empty.
		/// </summary>
		public NpcItemView GetOrInstantiateItemView(Transform parent)
		{
			NpcItemView result = null;
			if (m_objectPool.Count > 0)
			{
				result = m_objectPool.Dequeue();
				result.gameObject.SetActive(true);
				result.transform.SetParent(parent);
			}
			else
			{
				result = Instantiate(m_npcItemView, Vector3.zero, Quaternion.identity, parent);
			}
			return result;
		}

		/// <summary>
		/// Parks the view inactive under the pool parent so it stays out of the layout until it is
		/// reused.
		/// </summary>
		public void PoolItemView(NpcItemView itemView)
		{
			itemView.transform.SetParent(m_objectPoolParent);
			itemView.gameObject.SetActive(false);
			m_objectPool.Enqueue(itemView);
		}

		public void RefreshView()
		{
			StartCoroutine(SetDisplayRoutine());
		}

		/// <summary>
		/// The order matters: InitializeData creates the location keys and theme counters that
		/// CreateUnlockedDecorationsList writes into, and RefreshView then needs the filled lists
		/// to find the focus decoration's theme.
		/// </summary>
		public void SetData(SmurfDatabase smurfDatabase, IPlacematViewModel placematViewModel, PlayMakerFSM playMakerFsm)
		{
			m_smurfDb = smurfDatabase;
			m_placematViewModel = placematViewModel;
			m_collectionFsm = playMakerFsm;
			InitializeData();
			CreateUnlockedDecorationsList();
			RefreshView();
		}

		
		/// <summary>
		/// Every theme's unseen count starts at zero so that CreateUnlockedDecorationsList can
		/// increment it through the indexer. Every location gets an empty list, whether or not it
		/// is unlocked.
		/// </summary>
		private void InitializeData()
		{
			m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
			m_unseenNpcCount = new Dictionary<string, int>();
			m_unlockedLocations = new List<string>();
			CollectionLocationData[] allLocations = CollectionLocationDatabase.Instance.GetAllLocations();
			string[] themes = CollectionLocationDatabase.Instance.GetThemes();
			foreach (string t in themes)
			{
				m_unseenNpcCount[t] = 0;
			}

			for (int j = 0; j < allLocations.Length; j++)
			{
				m_allDecorations[allLocations[j].Id] = new List<DecorationItemData>();
				CollectionLocationData? locationData = CollectionLocationDatabase.Instance.GetLocationData(allLocations[j].Id);
				if (locationData.HasValue && CollectionLocationDatabase.IsUnlocked(locationData.Value, SmurfsSaveService.Instance.playerData))
				{
					m_unlockedLocations.Add(allLocations[j].Id);
				}
			}
		}

		private void CreateUnlockedDecorationsList()
		{
			m_unlockedDecorationsList = new List<string>();
			m_recentlyUnlockedIdBasedOnTheme = new Dictionary<string, string>();
			SmurfsSaveService saveService = SmurfsSaveService.Instance;
			// The level passed is two above highestLevelCompletedIndex; for example, index 4 gives
			// 6.
			List<string> allDecoration = m_smurfDb.GetBuyableDecorationIds(CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(saveService.playerData), saveService.playerData.highestLevelCompletedIndex + 2, false);
			List<DecorationData> decorationLibrary = new List<DecorationData>(m_smurfDb.GetAllDecorations());
			HashSet<string> bakeryNpcSet = new HashSet<string>();
			// Ids of every decoration entry in the save, placed or stored.
			foreach (NpcPlacematData npc in saveService.playerData.placematPositions.npcs)
			{
				if (!bakeryNpcSet.Contains(npc.npcId))
				{
					bakeryNpcSet.Add(npc.npcId);
				}
			}

			for (int i = 0; i < decorationLibrary.Count; i++)
			{
				string npcId = decorationLibrary[i].id;
				var decorationData = decorationLibrary[i];
				bool isBuyable = allDecoration.Contains(npcId) && decorationLibrary[i].isAvailable;
				bool isSeenByPlayer = true;
				bool isUnlocked = false;
				int unlockLevel = decorationLibrary[i].levelUnlock;
				int sortingIndex = decorationLibrary[i].sortingIndex;
				bool isMysteryItem = decorationLibrary[i].isMysteryItem;
				bool isAvailable = decorationLibrary[i].isAvailable;
				string unlockString = decorationData.npcUnlockLocation;
				// A decoration with no unlock location falls back to "villageLocation".
				// Decorations whose location has no key from InitializeData are skipped entirely.
				if (string.IsNullOrEmpty(unlockString))
				{
					unlockString = "villageLocation";
				}
				
				bool isStored = false;
				int quantityStored = 0;
				
				if (m_allDecorations.ContainsKey(unlockString))
				{
					for (int j = 0; j < Model.npcs.Length; j++)
					{
						if (Model.npcs[j].npcId == npcId)
						{
							// Only INVENTORY entries whose unique id differs from the decoration
							// id are counted as stored copies, which matches the ids built in
							// AddNpcToModel.
							if (Model.npcs[j].location == "INVENTORY" && Model.npcs[j].npcId != Model.npcs[j].uniqueNpcId)
							{
								isStored = true;
								quantityStored += 1;
							}
						}
					}
					
					// A decoration counts as unlocked if it is buyable or has a stored copy.
					// Unlocked ones missing from decorationsSeenInventory raise their theme's
					// unseen count and become that theme's recently unlocked id.
					isUnlocked = (bakeryNpcSet.Contains(npcId) && isStored) || isBuyable; 
					if (isUnlocked)
					{
						if (!SmurfsSaveService.Instance.playerData.decorationsSeenInventory.Contains(npcId))
						{
							m_unseenNpcCount[decorationLibrary[i].npcThemeType] = m_unseenNpcCount[decorationLibrary[i].npcThemeType] + 1;
							m_recentlyUnlockedIdBasedOnTheme[decorationLibrary[i].npcThemeType] = npcId;
							isSeenByPlayer = false;
						}
						
						m_unlockedDecorationsList.Add(npcId);
					}
					
					// The base price is replaced by NpcItemPriceABTesting's price when that
					// returns one, then scaled by the number of earlier purchases, with a separate
					// constant for one, two, and three or more. Example: price 200 and two
					// purchases, with a constant of 150, give (int)(200 × 1.5) = 300; the int cast
					// truncates fractions.
					int npcItemPrice = decorationData.price;
					int? npcPrice = NpcItemPriceABTesting.Instance.GetNpcPrice(npcId);
					
					if (npcPrice != null)
					{
						npcItemPrice = npcPrice.Value;
					}

					int purchaseCountForDecoration = GetPurchaseCountForDecoration(npcId);
					if (purchaseCountForDecoration == 1)
					{
						npcItemPrice = (int)((float)npcItemPrice * ((float)GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_1") / 100f));
					}
					else if (purchaseCountForDecoration == 2)
					{
						npcItemPrice = (int)((float)npcItemPrice * ((float)GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_2") / 100f));
					}
					else if (purchaseCountForDecoration >= 3)
					{
						npcItemPrice = (int)((float)npcItemPrice * ((float)GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_3") / 100f));
					}

					DecorationItemData decorationItemData = new DecorationItemData
					{
						decorationId = npcId,
						isUnlocked = isUnlocked,
						isStored = isStored,
						quantityStored = quantityStored,
						decorationData = decorationData,
						isBuyable = isBuyable,
						npcItemPrice = npcItemPrice,
						isSeenByPlayer = isSeenByPlayer,
						unlockLevel = unlockLevel,
						isMysteryItem = isMysteryItem,
						isAvailable = isAvailable,
						sortingIndex = sortingIndex
					};
					m_allDecorations[unlockString].Add(decorationItemData);
				}
			}
		}

		/// <summary>
		/// Counts save entries for this decoration marked as purchased, wherever they are, placed
		/// or stored.
		/// </summary>
		private int GetPurchaseCountForDecoration(string npcId)
		{
			NpcPlacematData[] npcs = SmurfsSaveService.Instance.playerData.placematPositions.npcs;
			int num = 0;
			foreach (NpcPlacematData npcPlacematData in npcs)
			{
				if (npcPlacematData.npcId == npcId && npcPlacematData.wasPurchased)
				{
					num++;
				}
			}
			return num;
		}

		public void PlaceDecoration(Vector3 position, string npcId)
		{
			if (this.NpcPlaceAction != null)
			{
				this.NpcPlaceAction(position, npcId);
			}
		}

		public void ShowNotEnoughCurrency(Vector3 position)
		{
			if (this.NotEnoughSmurfberriesEvent != null)
			{
				this.NotEnoughSmurfberriesEvent(position);
			}
		}

		public void PaneLoaded()
		{
			if (this.PaneLoadedEvent != null)
			{
				this.PaneLoadedEvent();
			}
		}

		public int GetUnseenNpcCountForTheme(string themeId)
		{
			int result = 0;
			m_unseenNpcCount.TryGetValue(themeId, out result);
			return result;
		}

		public string GetRecentlyUnlockedId(string themeId)
		{
			string result = string.Empty;
			if (m_recentlyUnlockedIdBasedOnTheme.TryGetValue(themeId, out result))
			{
				return result;
			}
			return string.Empty;
		}

		public void ClearRecentlyUnlockedId(string themeId)
		{
			if (m_recentlyUnlockedIdBasedOnTheme.ContainsKey(themeId))
			{
				m_recentlyUnlockedIdBasedOnTheme.Remove(themeId);
			}
		}

		/// <summary>
		/// The id is added to unlockedNPCs, and analytics is updated, only on the first purchase;
		/// every purchase adds a model entry and raises NpcPlaceAction at the given position.
		/// </summary>
		public void BuyDecoration(DecorationItemData itemData, Vector3 position)
		{
			if (!SmurfsSaveService.Instance.playerData.unlockedNPCs.Contains(itemData.decorationId))
			{
				SmurfsSaveService.Instance.playerData.unlockedNPCs.Add(itemData.decorationId);
				Sony.Analytics.UpdatePlayerInventory();
			}

			AddNpcToModel(itemData);
			PlaceDecoration(position, itemData.decorationId);
		}
		
		/// <summary>
		/// Copies the array into a new one that is one element longer, because arrays cannot grow,
		/// and writes the new entry last. A null array yields a one-element array.
		/// </summary>
		private void AddNpcToModel(DecorationItemData itemData)
		{
			NpcPlacematData[] npcs = m_placematViewModel.Model.Npcs;
			NpcPlacematData[] array;
			if (npcs == null)
			{
				array = new NpcPlacematData[1];
			}
			else
			{
				array = new NpcPlacematData[npcs.Length + 1];
				npcs.CopyTo(array, 0);
			}

			DecorationData gameData;
			m_smurfDb.TryGetDecorationData(itemData.decorationId, out gameData);
			string location = "INVENTORY";
			// The unique id is the decoration id plus the first 10 characters of a GUID string,
			// for example "3f2a9c1b-4". Because it differs from the plain id,
			// CreateUnlockedDecorationsList counts the entry as a stored copy.
			string uniqueId = gameData.id + System.Guid.NewGuid().ToString().Substring(0, 10);
			array[array.Length - 1] = new NpcPlacematData(uniqueId, gameData.id, location, new int2(0), true);
			npcs = array;
			m_placematViewModel.Model.Npcs = npcs;
		}

		/// <summary>
		/// Removing the handler before adding it keeps a single subscription even after repeated
		/// clicks. Closing this popup opens the place popup through
		/// FtueStoreSmurfPopUpOnCloseEvent.
		/// </summary>
		public void InfoButtonClicked()
		{
			FtueStoreSmurfPopUp popup = NewPopupService.Instance.GetPopup<FtueStoreSmurfPopUp>("FtueStoreSmurfPopUp");
			if (popup != null)
			{
				popup.CloseEvent -= FtueStoreSmurfPopUpOnCloseEvent;
				popup.CloseEvent += FtueStoreSmurfPopUpOnCloseEvent;
				NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
			}
		}

		/// <summary>
		/// Returns null for an unknown location id, not an empty list.
		/// </summary>
		public List<DecorationItemData> GetDecorationsForLocation(string locationId)
		{
			List<DecorationItemData> result;
			if (m_allDecorations.TryGetValue(locationId, out result))
			{
				return result;
			}
			
			return null;
		}

		/// <summary>
		/// Marks every unlocked decoration in the theme's locations as seen; AddDistinct adds each
		/// id only if it is absent. The save uses Save(false), unlike the purchase save.
		/// </summary>
		public void HandleTabClickedEvent(string themeId)
		{
			List<DecorationItemData> list = new List<DecorationItemData>();
			string[] locationsInTheme = CollectionLocationDatabase.Instance.GetLocationInTheme(themeId);
			foreach (string locationId in locationsInTheme)
			{
				list.AddRange(GetDecorationsForLocation(locationId));
			}
			
			for (int j = 0; j < list.Count; j++)
			{
				if (list[j].isUnlocked)
				{
					SmurfsSaveService.Instance.playerData.decorationsSeenInventory.AddDistinct(list[j].decorationId);
				}
			}
			
			SmurfsSaveService.Instance.Save(false);
			if (this.TabClickedEvent != null)
			{
				this.TabClickedEvent();
			}
		}

		public bool IsLocationUnlocked(string locationId)
		{
			return m_unlockedLocations.Contains(locationId);
		}

		public string GetCurrentLocationTheme()
		{
			string currentCollectionLocationId = SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
			return CollectionLocationDatabase.Instance.GetThemeByLocationId(currentCollectionLocationId);
		}

		public string GetCurrentLocation()
		{
			return SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
		}

		[Obsolete("You should not use this function to check if the store is shown")]
		public bool IsStoreFTUEShown()
		{
			return SmurfsSaveService.Instance.playerData.smurfberryDecorationsFTUEShown;
		}

		/// <summary>
		/// Unsubscribes and closes the store popup, then opens the place popup as the next FTUE
		/// step.
		/// </summary>
		private void FtueStoreSmurfPopUpOnCloseEvent()
		{
			FtueStoreSmurfPopUp popup = NewPopupService.Instance.GetPopup<FtueStoreSmurfPopUp>("FtueStoreSmurfPopUp");
			if (popup != null)
			{
				popup.CloseEvent -= FtueStoreSmurfPopUpOnCloseEvent;
				NewPopupService.Instance.ClosePopup(popup);
			}

			OpenFtuePlacePopup();
		}

		/// <summary>
		/// As with the store popup, the handler is removed before it is added so it is subscribed
		/// only once.
		/// </summary>
		private void OpenFtuePlacePopup()
		{
			FtuePlaceSmurfPopup popup = NewPopupService.Instance.GetPopup<FtuePlaceSmurfPopup>("FtuePlaceSmurfPopUp");
			if (popup != null)
			{
				popup.CloseEvent -= FtuePlaceSmurfPopupOnCloseEvent;
				popup.CloseEvent += FtuePlaceSmurfPopupOnCloseEvent;
				NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
			}
		}

		private void FtuePlaceSmurfPopupOnCloseEvent()
		{
			FtuePlaceSmurfPopup popup = NewPopupService.Instance.GetPopup<FtuePlaceSmurfPopup>("FtuePlaceSmurfPopUp");
			if (popup != null)
			{
				popup.CloseEvent -= FtuePlaceSmurfPopupOnCloseEvent;
				NewPopupService.Instance.ClosePopup(popup);
			}
		}

		[Serializable]
		private struct LocationDecorationUIObject
		{
			public string locationId;

			public GameObject activeTabObject;

			public Button tabButton;

			public GameObject badgeObject;

			public Text badgeNumberText;

			public Animator lockAnimator;

			public RectTransform rectTransform;
		}
	}
}
