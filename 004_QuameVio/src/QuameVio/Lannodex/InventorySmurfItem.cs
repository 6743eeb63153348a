using System;
using System.Collections;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// One tile of the collection inventory. The character graphic is loaded lazily, only once the
    /// tile is visible from the popup camera and LockSmurf or UnlockSmurf has allowed loading, so
    /// scrolling a long list does not load every graphic up front.
    /// </summary>
    public class InventorySmurfItem : MonoBehaviour
    {
        /// <summary>
        ///     Color of the NPC when it is locked
        /// </summary>
        [SerializeField]
        private Color m_lockedColor;

        /// <summary>
        ///     Color of the NPC when it is unlocked
        /// </summary>
        [SerializeField]
        private Color m_unlockedColor;

        [SerializeField]
        private Transform m_smurfPlacement;

        /// <summary>
        ///     UI Text component for the title text
        /// </summary>
        [SerializeField]
        private Text m_itemTitleText;

        /// <summary>
        ///     Recently unlocked badge gameobject that shows the recently unlocked badge
        /// </summary>
        [SerializeField]
        private GameObject m_recentlyUnlockedBadge;

        [SerializeField]
        private Image m_blueBG;

        [SerializeField]
        private Image m_pinkBG;

        [SerializeField]
        private Animator m_itemAnimator;

        [SerializeField]
        private RectTransform m_rectTransform;

        /// <summary>
        ///     Place button gameobject
        /// </summary>
        [SerializeField]
        private Button m_placeButtonObject;

        [SerializeField]
        private Color m_defaultColorForNPC;

        [SerializeField]
        private Color m_notStoredColorForNPC;

        /// <summary>
        ///     NPC graphic loader to load the NPC GraphicController
        /// </summary>
        private CollectionNpcGraphicLoader m_loader;

        /// <summary>
        ///     Reference to the npc graphic controller
        /// </summary>
        private CollectNpcGraphicController m_npcGraphicController;

        private bool m_isLocked;
        private SmurfData m_npcData;

        /// <summary>
        ///     Has the NPC been loaded
        /// </summary>
        private bool m_isNpcLoaded;

        /// <summary>
        ///     Does the smurf need to be loaded
        /// </summary>
        private bool m_shouldLoadNpc;

        private bool m_isStored;

        /// <summary>
        ///     Id of the NPC
        /// </summary>
        public string NpcId => m_npcData.id;

        /// <summary>
        ///     Is the NPC item stored
        /// </summary>
        public bool IsStored
        {
            get => m_isStored;

            set => m_isStored = value;
        }

        /// <summary>
        ///     Event fired when the Place button is clicked
        /// </summary>
        public event Action<InventorySmurfItem> PlaceClickedEvent;

        /// <summary>
        ///     Event fired when Store button is clicked
        /// </summary>
        public event Action<string> StoreClickedEvent;

        private Camera m_popupCamera;

        /// <summary>
        /// Cached on first use; the popup service must already exist when a tile first checks
        /// visibility.
        /// </summary>
        private Camera popupCamera => m_popupCamera ?? (m_popupCamera = NewPopupService.Instance.PopupupCamera);

        /// <summary>
        /// Flag to check if the initialzing is done
        /// </summary>
        public bool InitDone
        {
            get { return m_initDone; }
        }

        private const string papaquestUnlockKey = "PAPAQUEST_UNLOCK_1.8";
        private const string missionUnlockKey = "MISSION_UNLOCK";
        private const string dailyGiftUnlockKey = "DAILYGIFT_UNLOCK_1.8";
        private const string seasonalEventUnlockKey = "SEASONALEVENT_UNLOCK_1.8";
        private const string unlocksAtKey = "UNLOCKS_AT_1.8";
        /// <summary>
        /// Values written to this animator integer are 1 for locked, 2 for the unlock sequence and
        /// 3 for unlocked.
        /// </summary>
        private const string animatorLockKey = "LockState"; // 0 = None, 1 = Locked, 2 = UnlockedSequence, 3 = unlocked
        private const string animatorStoredKey = "Stored";

        private bool m_initDone;

        /// <summary>
        ///     Enabling the NPC item, adding the Place button click event
        /// </summary>
        private void OnEnable()
        {
            if (m_placeButtonObject)
            {
                m_placeButtonObject.onClick.AddListener(HandlePlaceButtonClick);
            }
        }

        /// <summary>
        ///     Disabling the NPC item, removing the Place button click event
        /// </summary>
        private void OnDisable()
        {
            if (m_placeButtonObject)
            {
                m_placeButtonObject.onClick.RemoveListener(HandlePlaceButtonClick);
            }
        }

        /// <summary>
        ///     The update method that loads the NPC once it is visible and loading is allowed, and shows or hides the
        ///     NPC graphic depending on whether the item is visible from the popup camera
        /// </summary>
        private void Update()
        {
            // Loading starts only once: m_isNpcLoaded is set before the request so later frames
            // skip this block while the load is still in flight, and it is set again in
            // LoadedCallback.
            if (m_shouldLoadNpc && !m_isNpcLoaded && m_rectTransform.IsVisibleFrom(popupCamera))
            {
                m_isNpcLoaded = true;

                // A fresh loader is created per load; the one made in InitItem is replaced here.
                var loader = new CollectionNpcGraphicLoader(CoroutineRunner.Instance);
                m_loader = loader;
                m_loader.GetGraphicInstance(NpcId, controller =>
                {
                    if (m_loader == loader)
                    {
                        LoadedCallback(controller);
                    }
                    else if (controller != null)
                    {
                        Destroy(controller.gameObject);
                    }
                }, m_smurfPlacement);

                if (!m_isLocked)
                {
                    // The Place button is offered only for unlocked characters that are stored;
                    // locked ones never show it.
                    m_placeButtonObject.gameObject.SetActive(IsStored);
                    m_itemAnimator.SetBool(animatorStoredKey, IsStored);
                }
                else
                {
                    m_placeButtonObject.gameObject.SetActive(false);
                }
            }

            // After loading, the graphic is hidden whenever the tile scrolls out of view and shown
            // again when it returns, instead of being destroyed.
            if (m_isNpcLoaded && m_npcGraphicController)
            {
                if (m_rectTransform.IsVisibleFrom(popupCamera))
                {
                    if (!m_npcGraphicController.gameObject.activeSelf)
                    {
                        m_npcGraphicController.gameObject.SetActive(true);
                    }
                }
                else if (m_npcGraphicController.gameObject.activeSelf)
                {
                    m_npcGraphicController.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        ///     Initialize the NPC item with the NPC data
        /// </summary>
        public void InitItem(SmurfData _smurfData)
        {
            // Reset so callers wait for this item's new data rather than a previous one.
            m_initDone = false;
            m_npcData = _smurfData;

            if (m_loader == null)
            {
                m_loader = new CollectionNpcGraphicLoader(CoroutineRunner.Instance);
            }

            // Suppressed coins always use the blue background; otherwise base game characters get
            // blue and all other unlock types pink.
            if (_smurfData.supressCoins)
            {
                m_blueBG.gameObject.SetActive(true);
                m_pinkBG.gameObject.SetActive(false);
            }
            else
            {
                if (_smurfData.smurfUnlockType == SmurfData.SmurfUnlockType.BASEGAME)
                {
                    m_blueBG.gameObject.SetActive(true);
                    m_pinkBG.gameObject.SetActive(false);
                }
                else
                {
                    m_blueBG.gameObject.SetActive(false);
                    m_pinkBG.gameObject.SetActive(true);
                }
            }

            // In case the item is not visible in the screen, don't wait for the NPC to load
            if (!m_rectTransform.IsVisibleFrom(popupCamera))
            {
                m_initDone = true;
            }
        }       
        /// <summary>
        ///     Remove the NPC item
        /// </summary>
        public void RemoveItem()
        {
            // remove the visuals and clear the event subscribers
            m_initDone = false;
            m_isNpcLoaded = false;
            m_shouldLoadNpc = false;
            m_loader = null;

            // Only the first child of the placement is destroyed, which assumes the loaded graphic
            // is its sole child.
            if (m_smurfPlacement.childCount > 0)
            {
                var npcChild = m_smurfPlacement.GetChild(0);
                if (npcChild != null)
                {
                    Destroy(npcChild.gameObject);
                }
            }

            // Clearing subscribers lets a pooled tile be reused without firing handlers of its
            // previous owner.
            PlaceClickedEvent = null;
            StoreClickedEvent = null;
        }

        /// <summary>
        ///     Method to lock the NPC
        /// </summary>
        public void LockSmurf()
        {
            // Setting m_shouldLoadNpc lets Update start the graphic load once the tile becomes
            // visible.
            m_shouldLoadNpc = true;
            m_isLocked = true;
            m_recentlyUnlockedBadge.SetActive(false);
            m_itemAnimator.SetInteger(animatorLockKey, 1);
            m_itemAnimator.SetTrigger("Reset");
            // in case the NPC is already playing an animation that is not the idle animation, go back to the idle
            if (m_npcGraphicController != null && m_isNpcLoaded &&
                m_npcGraphicController.GetCurrentAnimationName() != m_npcGraphicController.NpcIdleAnim)
            {
                if (!String.IsNullOrEmpty(m_npcGraphicController.NpcIdleAnim))
                {
                    m_npcGraphicController.PlayLoopingAnimation(m_npcGraphicController.NpcIdleAnim);
                }
                else
                {
                    LogIt.Error(this, "Npc idle animation cannot be empty");
                }
            }
        }

        /// <summary>
        ///     Unlock the NPC
        /// </summary>
        public void UnlockSmurf(bool _recentlyUnlocked)
        {
            // removing the lock visuals and adding the other visuals
            m_shouldLoadNpc = true;
            m_itemAnimator.SetInteger(animatorLockKey, 3);
            m_itemAnimator.SetTrigger("Reset");

            m_isLocked = false;
            m_recentlyUnlockedBadge.SetActive(_recentlyUnlocked);

            // Before the graphic has loaded these colour and animation calls are skipped;
            // LoadedCallback applies the same state when it arrives.
            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(m_unlockedColor);

                if (m_isNpcLoaded && m_npcGraphicController.GetCurrentAnimationName() != m_npcGraphicController.NpcIdleAnim)
                {
                    if (!String.IsNullOrEmpty(m_npcGraphicController.NpcIdleAnim))
                    {
                        m_npcGraphicController.PlayLoopingAnimation(m_npcGraphicController.NpcIdleAnim);
                    }
                    else
                    {
                        LogIt.Error(this, "Npc idle animation cannot be empty");
                    }
                }
            }
            m_placeButtonObject.gameObject.SetActive(IsStored);
            m_itemAnimator.SetBool(animatorStoredKey, IsStored);

            if (m_npcGraphicController != null)
            {
                // This overrides the unlocked colour set above, so stored characters show the
                // default colour and unstored ones a distinct colour.
                m_npcGraphicController.SetColor(IsStored ? m_defaultColorForNPC : m_notStoredColorForNPC);
            }
        }

        public void ShowUnlockSequence()
        {
            m_itemAnimator.SetInteger(animatorLockKey, 2); // 0 = None, 1 = Locked, 2 = UnlockedSequence, 3 = unlocked
            m_itemAnimator.SetTrigger("Reset");
        }

        /// <summary>
        ///     Callback when the NPC has been loaded
        /// </summary>
        private void LoadedCallback(CollectNpcGraphicController collectNpcGraphicController)
        {
            // Marked done even on a null controller so callers are not left waiting on a failed
            // load.
            m_initDone = true;
            m_npcGraphicController = collectNpcGraphicController;

            if (m_npcGraphicController == null)
            {
                return;
            }

            // Locked tiles show the unlock condition as the title, unlocked ones the character
            // name.
            if (m_isLocked)
            {
                // combination of locked text equal to the mission number that will unlock the smurf
                // play idle animation
                if (!String.IsNullOrEmpty(m_npcGraphicController.NpcIdleAnim))
                    m_npcGraphicController.PlayLoopingAnimation(m_npcGraphicController.NpcIdleAnim);
                m_npcGraphicController.SetColor(m_lockedColor);

                if (m_itemTitleText)
                {
                    if (m_npcData.smurfUnlockType == SmurfData.SmurfUnlockType.BASEGAME)
                    {
                        if (Localization.HasTextId(missionUnlockKey))
                        {
                            // The localized text is a format string with the required level number
                            // as its first argument.
                            m_itemTitleText.text = string.Format(Localization.GetText(missionUnlockKey),
                                m_npcData.requiredLevelNumberCompleted);
                        }
                        else
                        {
                            // backup localization format in case the other tag is not available
                            m_itemTitleText.text = Localization.GetText(unlocksAtKey) + " " +
                                                   m_npcData.requiredLevelNumberCompleted;    
                        }
                    }
                    else
                    {
                        // gifting smurfs may be unlocked either via the daily gift reward or via the papaquest
                        if (NpcId == "LilySmurf" || NpcId == "ProjectorDecor")
                        {
                            // dependent on daily gifting
                            m_itemTitleText.text = Localization.GetText(dailyGiftUnlockKey);
                        }
                        else if (m_npcData.smurfUnlockType == SmurfData.SmurfUnlockType.SEASONALEVENT)
                        {
                            // dependent on seasonal event
                            m_itemTitleText.text = Localization.GetText(seasonalEventUnlockKey);
                        }
                        else
                        {
                            // dependent on the papaquest
                            m_itemTitleText.text = Localization.GetText(papaquestUnlockKey);
                        }
                    }
                }
            }
            else
            {
                m_npcGraphicController.SetColor(m_unlockedColor);
                m_npcGraphicController.FreezeNPC(false);

                // unlocked smurf, show idle animation and the NPC name in the title
                if (!String.IsNullOrEmpty(m_npcGraphicController.NpcIdleAnim))
                    m_npcGraphicController.PlayLoopingAnimation(m_npcGraphicController.NpcIdleAnim);

                if (m_itemTitleText)
                {
                    m_itemTitleText.text = Localization.GetText(m_npcData.nameLocalizationId);
                }

                m_npcGraphicController.SetColor(IsStored ? m_defaultColorForNPC : m_notStoredColorForNPC);
            }

            // Also set here so a load finishing before or without Update's flag still enables
            // visibility toggling.
            m_isNpcLoaded = true;

            // at this point we freeze the animator and just show the last frame of the idle animation
            // we keep the animator just so that we could play the unlocked sequence if needed
            if (gameObject.activeSelf)
            {
                // The short delay lets the idle animation reach a pose before the animator is
                // frozen on it.
                StartCoroutine(FreezeAfterAFrame(0.10f));
            }
        }

        private IEnumerator FreezeAfterAFrame(float delay)
        {
            yield return new WaitForSeconds(delay);
            m_npcGraphicController.FreezeNPC(true);
        }

        /// <summary>
        ///     HandlePlaceButtonClick
        /// </summary>
        private void HandlePlaceButtonClick()
        {
            // firing the place event to the npc store manager
            if (PlaceClickedEvent != null)
            {
                PlaceClickedEvent(this);
            }
        }

        /// <summary>
        ///     HandleStoreButtonClick
        /// </summary>
        private void HandleStoreButtonClick()
        {
            // just firing the store event to the npcStoreManager
            m_placeButtonObject.gameObject.SetActive(true);
            if (StoreClickedEvent != null)
            {
                StoreClickedEvent(NpcId);
            }

            // Stored state is updated after listeners run, so handlers still see the earlier
            // IsStored value.
            IsStored = true;
            m_itemAnimator.SetBool(animatorStoredKey, true);
            m_npcGraphicController.SetColor(m_defaultColorForNPC);
        }
    }
}
