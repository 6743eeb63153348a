/*
 * Displays one collection location as a button and switches the collection to it when tapped.
 * SetData caches values from the location data and the save data, then starts a coroutine. That
 * coroutine loads the thumbnail asynchronously and only then sets the name, interactivity, unlock
 * text, badge and animator state. Each display step refuses to run until SetData has been called.
 * Building the view also records a newly unlocked location as seen for the first time. A tap on an
 * unlocked, non-coming-soon item saves the new current location and sends the background-change
 * event to the state machine passed to SetData.
 */
using System;
using System.Collections;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LocationItemView : MonoBehaviour
    {
        public event Action<string> LocationClickedEvent;
        public bool IsLocationSeen
        {
            get { return SmurfsSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id); }
        }

        /// <summary>
        /// The setter ignores the assigned value: any assignment adds the id once, and nothing here
        /// removes it.
        /// </summary>
        public bool IsLocationSeenFirstTime
        {
            get { return SmurfsSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Contains(m_locationData.Id); }
            set
            {
                if(!SmurfsSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Contains(m_locationData.Id))
                    SmurfsSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Add(m_locationData.Id);
            }
        }
        public bool LocationIsLocked { get { return m_locationIsLocked; } }

        #region INSPECTOR
        [SerializeField]
        private Animator m_artAnimator;
        [SerializeField]
        private Image[] m_thumbnailImages;
        [SerializeField]
        private Button m_button;
        [SerializeField]
        private UITextLocalizer[] m_prettyNameLocalizer;
        [SerializeField]
        private GameObject m_badgeIcon;
        [SerializeField]
        private AudioClip m_unlockSfxClip;
        [SerializeField]
        private Text m_unlocksAtText;
        #endregion
        
        /// <summary>
        /// Shared by every instance, so the click throttle in GoToLocation spans all location
        /// items, not each one.
        /// </summary>
        private static int lastClickedFrame = 0;
        private const string EventName = "LocationBackgroundChange";

        private string m_locationNameLocalizationId;
        private bool m_locationIsLocked;
        private bool m_isCurrentLocation;
        private string m_thumbnailFilename;
        private int m_unlockLevelNumber;

        private bool m_isComingSoonObject;
        private Collection.CollectionLocationData m_locationData;
        private PlayMakerFSM m_collectionFsm;

        private bool isDataSet = false;

        #region MONOBEHAVIOUR
        void OnEnable()
        {
            m_button.onClick.AddListener(HandleButtonClick);
        }

        void OnDisable()
        {
            m_button.onClick.RemoveListener(HandleButtonClick);
        }
        #endregion

        void HandleButtonClick()
        {
            // Coming-soon items ignore taps; locked items are not reached because their button is
            // made non-interactable.
            if (!m_isComingSoonObject)
            {
                GoToLocation();
            }
            
        }

        IEnumerator SetDisplayRoutine()
        {
            yield return SetThumbnailImagesRoutine();
            SetName();
            SetButtonInteractibility();
            SetUnlocksAtText();
            // The badge marks locations that are unlocked but not yet visited; SetArtAnimator
            // hides it again for coming-soon items.
            m_badgeIcon.SetActive(!IsLocationSeen && !m_locationIsLocked);
            SetArtAnimator();
        }


        private void SetArtAnimator()
        {
            if(m_artAnimator == null || !isDataSet)
            {
                LogIt.Error(this, "null m_artAnimator or ViewModel");
                return;
            }

            // Cleared and reset first so each refresh starts from a known animator state before
            // the chosen value is applied.
            m_artAnimator.SetInteger("State", 0);
            m_artAnimator.SetTrigger("Reset");

            const int LOCKED = 1;
            const int UNLOCKING_FIRST_TIME = 2;
            const int UNLOCKED = 3;
            const int UNLOCKED_CURRENT = 4;
            const int COMING_SOON = 5;

            // Precedence: current location wins, then unlocked and already introduced, then
            // unlocked for the first time; a locked, non-current item stays LOCKED, and coming
            // soon overrides everything. Example: an unlocked item never shown before plays the
            // sound, gets state 2 and is recorded, so its next refresh gives state 3.
            int animatorState = LOCKED;
            if (m_isCurrentLocation)
            {
                animatorState = UNLOCKED_CURRENT;
            }
            else if (IsLocationSeenFirstTime && !m_locationIsLocked)
            {
                animatorState = UNLOCKED;
            }
            else if (!IsLocationSeenFirstTime && !m_locationIsLocked)
            {
                if(m_unlockSfxClip)
                {
                    AudioManager.instance.PlaySoundEffect(m_unlockSfxClip);
                }
                animatorState = UNLOCKING_FIRST_TIME;
                IsLocationSeenFirstTime = true;
            }

            if (m_isComingSoonObject)
            {
                animatorState = COMING_SOON;
                m_badgeIcon.SetActive(false);
            }

            m_artAnimator.SetInteger("State", animatorState);
        }
        private void SetUnlocksAtText()
        {
            if (m_unlocksAtText == null || !isDataSet)
            {
                LogIt.Error(this, "null m_unlocksAtText or ViewModel");
                return;
            }

            // The text is filled in either way but shown only while locked; it reads the localized
            // "Level" word, a space and the number, e.g. "Level 12".
            m_unlocksAtText.enabled = m_locationIsLocked;

            string unlockLevelString = Localization.GetText("Level") + " " + m_unlockLevelNumber;
            m_unlocksAtText.text = unlockLevelString;
        }

        private void SetButtonInteractibility()
        {
            if (m_button == null || !isDataSet)
            {
                LogIt.Error(this, "null m_button or ViewModel");
                return;
            }

            m_button.interactable = !m_locationIsLocked;
        }

        void SetName()
        {
            
            if (m_prettyNameLocalizer == null || !isDataSet)
            {
                LogIt.Error(this, "null m_prettyNameLocalizer or ViewModel");
                return;
            }

            for (int i = 0; i < m_prettyNameLocalizer.Length; i++)
            {
                m_prettyNameLocalizer[i].id = m_locationNameLocalizationId;
            }
        }

        IEnumerator SetThumbnailImagesRoutine()
        {
            if (m_thumbnailImages == null || m_thumbnailImages.Length <= 0)
            {
                LogIt.Error(this, "missing m_thumbnailImages");
                yield break;
            }
            if(!isDataSet)
            {
                LogIt.Error(this, "null ViewModel");
                yield break;
            }
            string thumbnailFilename = m_thumbnailFilename;
            if (string.IsNullOrEmpty(thumbnailFilename))
            {
                LogIt.Error(this, "ThumbnailFilename not set");
                yield break;
            }
            // Thumbnails load from the Resources folder, under the fixed prefix plus the file name
            // from the location data.
            string resourcesPath = "CollectionBackgrounds_Thumbs/" + thumbnailFilename;
            if (string.IsNullOrEmpty(resourcesPath))
            {
                LogIt.Error(this, "missing resourcesPath");
                yield break;
            }

            // Yielding on the request suspends this coroutine, and so SetDisplayRoutine, until the
            // load completes; the other display steps wait for it.
            ResourceRequest resourceRequest = Resources.LoadAsync<Sprite>(resourcesPath);
            yield return resourceRequest;

            if (resourceRequest.asset == null)
            {
                LogIt.Error(this, "null asset when attempting to load " + resourcesPath);
                yield break;
            }
            var thumbnail = resourceRequest.asset as Sprite;
            if (thumbnail == null)
            {
                LogIt.Error(this, "null thumbnail");
                yield break;
            }

            LogIt.Garth(this, "Setting thumbnail " + thumbnail.name + " from resourcesPath " + resourcesPath);
            // The one loaded sprite is assigned to every thumbnail image.
            for (int i = 0; i < m_thumbnailImages.Length; i++)
            {
                m_thumbnailImages[i].sprite = thumbnail;
            }

        }


        /// <summary>
        /// Starts a new coroutine on each call; calling again while a load is pending leaves both
        /// routines running.
        /// </summary>
        public void RefreshView()
        {
            StartCoroutine(SetDisplayRoutine());
        }

        public void SetData(Collection.CollectionLocationData locationData, PlayMakerFSM collectionFsm, bool isComingSoonObject)
        {
            m_locationData = locationData;
            m_collectionFsm = collectionFsm;
            m_locationNameLocalizationId = m_locationData.NameLocalizationId;
            // Locked means the id is absent from the saved unlocked list; locked and current state
            // are captured here and not recomputed by RefreshView.
            m_locationIsLocked = !SmurfsSaveService.Instance.playerData.UnlockedCollectionLocations.Contains(locationData.Id);
            m_isCurrentLocation = GetIsCurrentLocation();
            m_thumbnailFilename = m_locationData.ThumbnailFilename;
            m_unlockLevelNumber = m_locationData.RequiredLevelNumber;
            m_isComingSoonObject = isComingSoonObject;
            // Set before RefreshView so the guards in the display steps pass.
            isDataSet = true;
            RefreshView();
        }

        /// <summary>
        /// Returns false when the save data or the id is missing; otherwise compares the id with
        /// the saved current location id.
        /// </summary>
        bool GetIsCurrentLocation()
		{
			if (SmurfsSaveService.Instance == null || SmurfsSaveService.Instance.playerData == null)
			{
				LogIt.Error(this, "cannot find playerData");
				return false;
			}
			string thisLocationId = m_locationData.Id;
			if (string.IsNullOrEmpty(thisLocationId))
			{
				LogIt.Error(this, "missing locationId");
				return false;
			}
			string currentLocationId = SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
			return thisLocationId == currentLocationId;
		}

        public void GoToLocation()
        {
            // Ignore clicks that arrive too soon after the previous one
            if (Time.frameCount < lastClickedFrame + 50)
            {
                LogIt.Log("LocationItemViewModel", "Clicking way too early.");
                return;
            }

            // Only accepted clicks move the window: after an accepted click at frame 100 the next
            // one is accepted at frame 150 or later. Since the field starts at 0, clicks before
            // frame 50 are ignored too.
            lastClickedFrame = Time.frameCount;

            // Raised before the current-location check, so listeners also hear taps on the
            // location already selected.
            if (LocationClickedEvent != null)
            {
                LocationClickedEvent(m_locationData.Id);
            }

            // Re-selecting the current location stops here without closing popups, saving or
            // sending the event.
            if (SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId == m_locationData.Id)
			{
				return;
			}
            else
            {
                Popups.NewPopupService.Instance.CloseAllPopups();
            }

			SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId = m_locationData.Id;
			if (!SmurfsSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id))
			{
				SmurfsSaveService.Instance.playerData.locationsSeenInventory.Add(m_locationData.Id);
			}

            // Saved locally, with sync turned off, before the state machine is told to change the
            // background.
            SmurfsSaveService.Instance.Save(shouldSync: false);

			m_collectionFsm.SendEvent(EventName);
        }
    }
}
