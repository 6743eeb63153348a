/*
 * Shows collectible locations grouped by theme, one theme per scroll page, as a grid of item views
 * built from the location database. SetData stores the FSM and FTUE flag, makes a fresh view
 * dictionary and starts the display coroutine, which reveals the pane and scrolls to the theme of
 * the player's current location. Each theme page change destroys the old views and starts a
 * coroutine that builds the new ones, sets the unseen badge and wires the FTUE button. View clicks
 * mark the location seen and are forwarded through LocationClickedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Utilities;

namespace QuameVio.Lannodex
{
    public class LocationsPaneView : MonoBehaviour
	{
		//Fields set in the Unity Inspector pane
        [SerializeField] private CanvasGroup m_actualLocationsPaneCanvasGroup;
		[SerializeField] private LocationItemView m_LocationItemViewPrefab;
		[SerializeField] private GridLayoutGroup m_listItemParent;
        [SerializeField] private GameObject m_badgeObject;
        [SerializeField] private ContentSizeFitter m_contentSizeFitter;
        [SerializeField] private GameObject m_ftueScreenLocation;
        [SerializeField] private Button m_ftueButton;

        [SerializeField] private PageButtonHorizontalScroll m_themeScroll;
        [SerializeField] private Text m_themeTitle;
        [SerializeField] private string[] m_themeIds;

        [Header("Carousel FTUE")]
        [SerializeField] private GameObject m_ftueCarouselOverlay;
        [SerializeField] private Button m_ftueCarouselButton;
        [SerializeField] private PageButtonHorizontalScrollCarousel m_ftueCarouselController;

        //Fields that are not set in the Unity editor

        //Keep all 'locked and unlocked' locations in here
        private Dictionary<string, LocationItemView> m_locationItemViews;
		private PlayMakerFSM m_collectionFSM;
		private bool m_shouldShowFTUELocation;
        private string m_currentThemeId;
        //Events

        public event Action LocationClickedEvent;

		/// <summary>
		/// Hides its own GameObject on first Start; the page-change subscription made here is
		/// removed again in OnDestroy.
		/// </summary>
		private void Start()
		{
            gameObject.SetActive(false);
            m_themeScroll.OnPageScrollChanged += ScrollPageChange;
        }

        private void OnDestroy()
        {
            m_themeScroll.OnPageScrollChanged -= ScrollPageChange;
        }

        /// <summary>
        /// pageIndex indexes m_themeIds directly: with ids {a, b, c}, page 1 selects b. Old views
        /// are always removed, but new ones are built only when the database has data for that
        /// theme.
        /// </summary>
        private void ScrollPageChange(int pageIndex)
        {
            m_currentThemeId = m_themeIds[pageIndex];
            CollectionThemeData? themeData = CollectionLocationDatabase.Instance.GetThemeData(m_currentThemeId);
            RemoveAllLocationItem();

            if (themeData != null)
            {
                m_themeTitle.text = Localization.GetText(themeData.Value.NameLocalizationId);
                StartCoroutine(CreateLocationViews());
            }
	    }

        /// <summary>
        /// Stops running coroutines first so that a build begun for an earlier page cannot add
        /// views after the clear, and removes handlers so destroyed views no longer reach
        /// LocationClicked. Nothing happens before SetData, while the dictionary is still null.
        /// </summary>
        private void RemoveAllLocationItem()
        {
            StopAllCoroutines();
            if (m_locationItemViews != null && m_locationItemViews.Count > 0)
            {
                foreach (KeyValuePair<string, LocationItemView> locationItemViews in m_locationItemViews)
                {
                    locationItemViews.Value.LocationClickedEvent -= LocationClicked;
                    Destroy(locationItemViews.Value.gameObject);
                }

                m_locationItemViews.Clear();
            }
        }

        public void HidePane()
        {
	        m_actualLocationsPaneCanvasGroup.alpha = 0;

	        // The count is read once, and Unity's Destroy takes effect only at the end of the
	        // frame, so GetChild(k) still finds every original child.
	        for (int i = m_listItemParent.transform.childCount, k = 0; k < i; k++)
			{
				Destroy(m_listItemParent.transform.GetChild(k).gameObject);
			}

	        if (m_ftueButton)
	        {
		        m_ftueButton.onClick.RemoveListener(FtueButtonClicked);
            }
        }

        /// <summary>
        /// Each call adds the force-next-page listener, so it should be paired with
        /// EndCarouselFTUE, which removes it.
        /// </summary>
        public void StartCarouselFTUE()
        {
            m_ftueCarouselOverlay.SetActive(true);
            m_ftueCarouselButton.onClick.AddListener(m_ftueCarouselController.FTUE_ForceNextPage);
        }

        public void EndCarouselFTUE()
        {
            m_ftueCarouselOverlay.SetActive(false);
            m_ftueCarouselButton.onClick.RemoveListener(m_ftueCarouselController.FTUE_ForceNextPage);
        }

        //Coroutines-----

        private IEnumerator SetDisplayRoutine()
        {
            m_actualLocationsPaneCanvasGroup.alpha = 1;

            //store the current location theme id
            m_currentThemeId = GetCurrentLocationTheme();
            yield return null;
            // IndexOf gives -1 for a theme id not in m_themeIds, so SetPage then receives 0; the
            // second id gives 2.
            int themeIndex = Array.IndexOf(m_themeIds, m_currentThemeId);
            m_themeScroll.SetPage(themeIndex + 1, true);
           
            yield return null;


        }

        //Creates 'Locked' or 'Unlocked' locations if the Id is not in the dictionary yet
        private IEnumerator CreateLocationViews()
        {
            yield return null;
                        
            bool shouldBadge = false;
            //Get the list of current locations
            CollectionLocationData[] collectionLocationData = CollectionLocationDatabase.Instance.GetLocationsDataInTheme(m_currentThemeId);

            // Lowest required level first: for levels 5 and 2 the comparison returns 3, so the
            // level-2 location comes first.
            Array.Sort(collectionLocationData, (x, y) => x.RequiredLevelNumber - y.RequiredLevelNumber);

			for (int i = 0; i < collectionLocationData.Length; i++) 
			{
				string locationId = collectionLocationData[i].Id;

                // An existing view for the id is reused; a new one is created under the grid,
                // stored and subscribed once.
                if (!m_locationItemViews.TryGetValue(locationId, out LocationItemView instance))
				{
					instance = Instantiate(m_LocationItemViewPrefab, m_listItemParent.transform);
					m_locationItemViews[locationId] = instance;
					instance.LocationClickedEvent += LocationClicked;
				}

				instance.SetData(collectionLocationData[i], m_collectionFSM, false);

                // A single unlocked, unseen location turns the badge on; locked locations never
                // do.
                if (!instance.IsLocationSeen && !instance.LocationIsLocked)
                {
                    shouldBadge = true;
                }
            }

            m_badgeObject.SetActive(shouldBadge);

            yield return new WaitForEndOfFrame();

            // Disabling the fitter for one frame and enabling it again makes it recompute the
            // content size for the newly added children.
            if (m_contentSizeFitter)
            {
                m_contentSizeFitter.enabled = false;
                yield return null;
                m_contentSizeFitter.enabled = true;
            }

            yield return new WaitForEndOfFrame();

            m_ftueScreenLocation.SetActive(m_shouldShowFTUELocation);
            if (m_ftueButton)
            {
                // AddListener runs every time the coroutine finishes, so the previous listener is
                // removed first to keep a single one between rebuilds.
                m_ftueButton.onClick.RemoveListener(FtueButtonClicked);
                m_ftueButton.onClick.AddListener(FtueButtonClicked);
            }
        }


	    //Public Methods
        public void RefreshView()
        {
			// Views are rebuilt only through ScrollPageChange, not directly by this coroutine.
			StartCoroutine(SetDisplayRoutine());

        }
        private void LocationClicked(string locationId)
		{
			SaveLocationSeen(locationId);
            HandleLocationClicked();
        }

        public string GetCurrentLocationTheme()
        {
	        return CollectionLocationDatabase.Instance.GetThemeByLocationId(SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId);
        }


        /// <summary>
        /// Must run before a page change reaches CreateLocationViews, which uses the dictionary
        /// made here.
        /// </summary>
        public void SetData(PlayMakerFSM _collectionFsm, bool _shouldShowFtueLocation)
		{
			m_collectionFSM = _collectionFsm;
			m_locationItemViews = new Dictionary<string, LocationItemView>();
			m_shouldShowFTUELocation = _shouldShowFtueLocation;

			RefreshView();
		}

		public CollectionLocationData[] GetAllLocations()
		{
            return CollectionLocationDatabase.Instance.GetAllLocations();
        }

		public void HandleLocationClicked()
		{
            if (LocationClickedEvent != null)
            {
                LocationClickedEvent();
            }
        }

        public void FtueButtonClicked()
		{
			// The dictionary indexer throws KeyNotFoundException when the current theme made no
			// gymLocation view.
			m_locationItemViews["gymLocation"].GoToLocation();
		}

        public void SaveLocationSeen(string locationId)
        {
			// AddDistinct skips ids already stored, so repeated clicks save a location only once.
			SmurfsSaveService.Instance.playerData.locationsSeenInventory.AddDistinct(locationId);
        }
    }
}
