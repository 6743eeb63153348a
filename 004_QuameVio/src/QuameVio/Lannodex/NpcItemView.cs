/*
 * Drives one cell of a collection grid that shows a character or decoration as coming soon, locked
 * or unlocked, and turns its buttons into events. One of the three SetData overloads stores the
 * item's state and calls RefreshView. RefreshView starts SetDisplayRoutine, which picks
 * ComingSoonItem, LockItem or UnlockItem and shows the canvas group one frame later. The thumbnail
 * loads later: LockItem and UnlockItem set m_shouldLoadNpc, and Update loads the sprite once the
 * cell is visible from the popup camera, then turns the graphic on and off as it scrolls in and
 * out of view. Button listeners are added in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex
{
    public class NpcItemView : MonoBehaviour
    {
        /// <summary>
        /// Raised by PlaceClicked with the world position of the tooltip root and the item's
        /// NpcData id.
        /// </summary>
        public event Action<Vector3, string> PlaceClickedEvent;
        /// <summary>
        /// Raised by BuyClicked only after the grid-capacity and price checks pass. It carries
        /// m_decorationItemData, which only the two decoration SetData overloads assign.
        /// </summary>
        public event Action<NpcItemView, DecorationsPaneView.DecorationItemData> BuyButtonClickedEvent;
        public event Action<string> ChangeLocationEvent;
        /// <summary>
        /// Private, so callers subscribe through AddButtonEvent and RemoveButtonEvent. It fires
        /// after BuyClicked whenever the purchase input is not locked, whether BuyClicked raised
        /// its event or showed a toast.
        /// </summary>
        private event Action BuyButtonPressedEvent;

        /// <summary>
        /// FSM event sent to m_collectionFsm after HandleRequestButtonClick switches the saved
        /// collection location.
        /// </summary>
        private const string LocationBackgroundChangeEventName = "LocationBackgroundChange";

        [SerializeField] private Color m_lockedColor;
        [SerializeField] private Color m_unlockedColor;
        [SerializeField] private Transform m_mivilinPlacement;
        [SerializeField] private Text m_itemTitleText;
        [SerializeField] private GameObject m_recentlyUnlockedBadge;
        [SerializeField] private GameObject m_requestBadge;

        [SerializeField] private Image m_comingSoonBG;
        [SerializeField] private Image m_blueBG;
        [SerializeField] private Image m_pinkBG;

        [SerializeField] private Animation m_itemAnimaton;
        [SerializeField] private GameObject m_popVFX;
        [SerializeField] private Image m_darkenBG;
        [SerializeField] private Image m_lockedIcon;
        [SerializeField] private Image m_highBG;

        /// <summary>
        /// Used as title layouts: x and y go to the title's anchoredPosition, and width and height
        /// go to its sizeDelta. The locked layout is also used for unlocked items that are still
        /// recently unlocked.
        /// </summary>
        [SerializeField] private Rect m_itemNameLockedPos;
        [SerializeField] private Rect m_itemNameUnlockedPos;

        [SerializeField] private RectTransform m_rectTransform;
        [FormerlySerializedAs("m_placeButtonObject")]
        [SerializeField] private Button m_placeButton;
        /// <summary>
        /// Final graphic tint for unlocked items, picked by IsStored. It replaces m_unlockedColor,
        /// which is set just before it.
        /// </summary>
        [SerializeField] private Color m_defaultColorForNPC;
        [SerializeField] private Color m_notStoredColorForNPC;
        [SerializeField] private Button m_buyButton;
        [SerializeField] private Button m_locationButton;
        [SerializeField] private GameObject m_priceBGObject;
        [SerializeField] private Text m_priceText;
        [SerializeField] private Text m_quantityText;
        [SerializeField] private SmurfThumbnailIconDatabase m_smurfsThumbnailDatabase;
        [SerializeField] private CollectNpcGraphicController m_npcGraphicController;
        [SerializeField] private CanvasGroup m_canvasGroup;
        [SerializeField] private Transform m_tooltipRoot;
        
        /// <summary>
        /// The two flags gate the lazy load in Update. LockItem and UnlockItem set m_shouldLoadNpc,
        /// and ComingSoonItem clears it. RefreshView clears m_isNpcLoaded, so the sprite loads
        /// again after each refresh once the cell is visible.
        /// </summary>
        private bool m_isNpcLoaded;
        private bool m_shouldLoadNpc;
        /// <summary>
        /// Chooses the tint in LoadSprite, decides whether Update may show the place button, and
        /// blocks HandleRequestButtonClick while true.
        /// </summary>
        private bool m_isLocked;
        /// <summary>
        /// Zero makes LockItem show the Mission text instead of an unlock level.
        /// </summary>
        private int m_unlockLevel;
        private bool m_isMysteryItem;
        private bool m_isRequestItem;
        private bool m_isAvailableItem;
        private PlayMakerFSM m_collectionFsm;

        private const string missionsKey = "Mission";
        private const string animatorLockKey = "LockState";
        private const string animatorStoredKey = "Stored";

        private Camera m_popupCamera;

        private bool m_isFtueItem;

        private DecorationsPaneView.DecorationItemData m_decorationItemData;

        /// <summary>
        /// Static, so all cells share it: a location click on any cell within 50 frames of the last
        /// accepted one is ignored.
        /// </summary>
        private static int lastClickedFrame = 0;

        /// <summary>
        /// Only alpha differs between these three colors; they fade the darken, lock and highlight
        /// overlays.
        /// </summary>
        private static Color COLOR_INVISIBLE = new Color(1, 1, 1, 0);
        private static Color COLOR_VISIBLE = new Color(1, 1, 1, 1);
        private static Color COLOR_HALF_VISIBLE = new Color(1, 1, 1, 0.5f);
        public Transform tooltipRoot { get { return m_tooltipRoot; } }
        
        /// <summary>
        /// Fetched from NewPopupService on first use and cached in m_popupCamera.
        /// </summary>
        private Camera popupCamera =>
            m_popupCamera ?? (m_popupCamera = NewPopupService.Instance.PopupupCamera);

        public BasePlaceableData NpcData { get; private set; }
        public NpcType NpcType { get; private set; }
        public int NpcPrice { get; private set; }
        public bool IsStored { get; private set; }
        public int QuantityStored { get; private set; }
        public bool IsUnlocked { get; private set; }
        public bool IsRecentlyUnlocked { get; private set; }
        public bool IsBuyable { get; private set; }
        public bool IsSeenByPlayer { get; private set; }
        
        /// <summary>
        /// Subscribers run on each buy click that gets past the input lock (see
        /// BuyButtonPressedEvent).
        /// </summary>
        public void AddButtonEvent(Action onClick)
            => BuyButtonPressedEvent += onClick;

        public void RemoveButtonEvent(Action onClick) =>
            BuyButtonPressedEvent -= onClick;

        /// <summary>
        /// Sets up the cell for its current state. Items that are not available take the
        /// coming-soon layout and stop at once. Other items reset the coming-soon background and
        /// pop effect, refresh the quantity label, pick a background, then apply the locked or
        /// unlocked layout.
        /// </summary>
        private IEnumerator SetDisplayRoutine()
        {
            if (!m_isAvailableItem)
            {
                ComingSoonItem();
                yield break;
            }

            if (m_comingSoonBG != null)
            {
                m_comingSoonBG.gameObject.SetActive(false);
            }

            UpdateQuantity();
            
            if (m_popVFX != null)
            {
                m_popVFX.SetActive(false);
            }

            // Items whose type is not the one checked here always get the blue background. That
            // type shows pink while locked and blue once unlocked.
            if (NpcType != NpcType.SMURF)
            {
                m_blueBG.gameObject.SetActive(true);
                m_pinkBG.gameObject.SetActive(false);
            }
            else
            {
                if (IsUnlocked)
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

            if (IsUnlocked)
            {
                UnlockItem();
            }
            else
            {
                LockItem();
            }

            // The canvas group hidden in OnEnable is shown only after one frame has passed, once
            // the layout above is in place.
            yield return null;

            if (m_canvasGroup != null)
            {
                m_canvasGroup.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Writes the stored count with an "x" prefix, so a QuantityStored of 3 shows "x3". Does
        /// nothing when there is no quantity label.
        /// </summary>
        private void UpdateQuantity()
        {
            if (m_quantityText == null)
            {
                return;
            }

            m_quantityText.text = "x" + QuantityStored;
        }

        /// <summary>
        /// Hides the canvas group until SetDisplayRoutine reveals it, and adds the button
        /// listeners.
        /// </summary>
        private void OnEnable()
        {
            if (m_canvasGroup != null)
            {
                m_canvasGroup.gameObject.SetActive(false);
            }
            if (m_placeButton)
            {
                m_placeButton.onClick.AddListener(HandlePlaceButtonClick);
            }
            if (m_buyButton)
            {
                m_buyButton.onClick.AddListener(HandleBuyButtonClick);
            }
            if (m_locationButton != null)
            {
                m_locationButton.onClick.AddListener(HandleRequestButtonClick);
            }
        }

        /// <summary>
        /// Removes the same handlers added in OnEnable, so enabling the cell again does not stack
        /// duplicate listeners.
        /// </summary>
        private void OnDisable()
        {
            if (m_placeButton)
            {
                m_placeButton.onClick.RemoveListener(HandlePlaceButtonClick);
            }
            if (m_buyButton)
            {
                m_buyButton.onClick.RemoveListener(HandleBuyButtonClick);
            }
            if (m_locationButton != null)
            {
                m_locationButton.onClick.RemoveListener(HandleRequestButtonClick);
            }
        }

        /// <summary>
        /// Runs two jobs each frame. First, the deferred one-time sprite load, once the cell's rect
        /// is visible from the popup camera. Second, for a loaded cell, showing or hiding the
        /// graphic as its visibility changes.
        /// </summary>
        private void Update()
        {
            if (m_shouldLoadNpc && !m_isNpcLoaded)
            {
                if (m_rectTransform.IsVisibleFrom(popupCamera))
                {
                    m_isNpcLoaded = true;
                    LoadSprite();

                    // The place button appears only for an unlocked item that is in storage.
                    if (!m_isLocked)
                    {
                        m_placeButton.gameObject.SetActive(IsStored);
                    }
                    else
                    {
                        m_placeButton.gameObject.SetActive(false);
                    }
                }
            }

            if (m_isNpcLoaded && m_npcGraphicController)
            {
                if (m_rectTransform.IsVisibleFrom(popupCamera))
                {
                    if (!m_npcGraphicController.gameObject.activeSelf)
                    {
                        m_npcGraphicController.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (m_npcGraphicController.gameObject.activeSelf)
                    {
                        m_npcGraphicController.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the sprite from the thumbnail database for the type checked here and from the
        /// decoration loader otherwise, keyed by NpcData.id. It then tints by lock state and, for
        /// unlocked items, sets the localized title.
        /// </summary>
        private void LoadSprite()
        {

            if (NpcType == NpcType.SMURF)
            {
                m_npcGraphicController.SetSprite(m_smurfsThumbnailDatabase.GetSprite(NpcData.id));
            }
            else
            {
                m_npcGraphicController.SetSprite(CollectionNpcGraphicLoader.GetDecorationThumbnailSprite(NpcData.id));
            }

            if (m_isLocked)
            {
                if (m_npcGraphicController != null)
                {
                    m_npcGraphicController.SetColor(m_lockedColor);
                }
            }
            else
            {
                if (m_npcGraphicController != null)
                {
                    m_npcGraphicController.SetColor(m_unlockedColor);
                    // This second call overrides the first, so the final tint depends only on
                    // IsStored.
                    m_npcGraphicController.SetColor(IsStored ? m_defaultColorForNPC : m_notStoredColorForNPC);
                }

                if (m_itemTitleText)
                {
                    m_itemTitleText.text = Localization.GetText(NpcData.nameLocalizationId);
                }
            }

            m_isNpcLoaded = true;
        }

        /// <summary>
        /// Uses the tooltip root's position, not the button's, as the place position.
        /// </summary>
        void HandlePlaceButtonClick()
        {
            PlaceClicked(m_tooltipRoot.gameObject.transform.position, NpcData.id);
        }

        void HandleBuyButtonClick()
        {
            // Returns without raising any event while decoration purchases are input-locked.
            if (InputLocker.IsLocked(InputLocker.Inputs.DECORATIONPURCHASE))
            {
                return;
            }
            
            BuyClicked(m_buyButton.transform.position);
            
            if (BuyButtonPressedEvent != null)
            {
                BuyButtonPressedEvent();
            }
        }

        void HandleRequestButtonClick()
        {
            // Acts only for an unlocked item with data whose database type is the one checked
            // here. It looks up that item's placemat entry by npc id in the saved player data.
            if (m_isLocked == false && NpcData != null && SmurfDatabase.Instance.GetNpcType(NpcData.id) == NpcType.SMURF)
            {
                NpcPlacematData? mivilinPlacementData = Array.Find(SmurfsSaveService.Instance.playerData.placematPositions.npcs, x => x.npcId == NpcData.id);

                // Worked example: if the last accepted click was on frame 100, clicks before frame
                // 150 are logged and dropped, and a click on frame 150 is accepted and becomes the
                // new reference.
                if (Time.frameCount < lastClickedFrame + 50)
                {
                    LogIt.Log("LocationItemViewModel", "Clicking way too early.");
                    return;
                }

                lastClickedFrame = Time.frameCount;

                // Listeners get the location stored in the placemat entry.
                if (ChangeLocationEvent != null)
                {
                    ChangeLocationEvent(mivilinPlacementData.Value.location);
                }

                if (mivilinPlacementData != null)
                {
                    var location = mivilinPlacementData.Value;
                    // The "INVENTORY" location means the item is not placed, so no location switch
                    // happens.
                    if (location.location != "INVENTORY")
                    {
                        // Switches only when the location differs from the current one. It closes
                        // all popups, makes the location current, records it as seen (added once),
                        // saves, and notifies the FSM so the background changes.
                        if (SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId != mivilinPlacementData.Value.location)
                        {
                            NewPopupService.Instance.CloseAllPopups();
                            SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId = mivilinPlacementData.Value.location;
                             if (!SmurfsSaveService.Instance.playerData.locationsSeenInventory.Contains(mivilinPlacementData.Value.location))
                            {
                                SmurfsSaveService.Instance.playerData.locationsSeenInventory.Add(mivilinPlacementData.Value.location);
                            }

                            SmurfsSaveService.Instance.Save(false);
                            m_collectionFsm.SendEvent(LocationBackgroundChangeEventName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears both load flags so Update never loads a sprite. It empties the title, hides both
        /// backgrounds, badges, buttons, price and graphic, and shows the coming-soon background.
        /// The overlays become transparent and the title takes the unlocked layout.
        /// </summary>
        private void ComingSoonItem()
        {
            m_isNpcLoaded = false;
            m_shouldLoadNpc = false;

            m_itemTitleText.text = string.Empty;
            m_blueBG.gameObject.SetActive(false);
            m_pinkBG.gameObject.SetActive(false);

            if (m_comingSoonBG != null)
            {
                m_comingSoonBG.gameObject.SetActive(true);
            }

            m_recentlyUnlockedBadge.SetActive(false);

            if (m_requestBadge != null)
            {
                m_requestBadge.SetActive(false);
            }

            if (m_buyButton)
            {
                m_buyButton.gameObject.SetActive(false);
            }

            if (m_priceBGObject != null)
            {
                m_priceBGObject.SetActive(false);
            }

            if (m_placeButton != null)
            {
                m_placeButton.gameObject.SetActive(false);
            }

            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.gameObject.SetActive(false);
            }

            if (m_darkenBG != null)
            {
                m_darkenBG.color = COLOR_INVISIBLE;
            }
            if (m_lockedIcon != null)
            {
                m_lockedIcon.color = COLOR_INVISIBLE;
            }

            if (m_itemTitleText != null)
            {
                var rt = m_itemTitleText.transform as RectTransform;

                var pos = rt.anchoredPosition;
                pos.x = m_itemNameUnlockedPos.x;
                pos.y = m_itemNameUnlockedPos.y;

                var size = rt.sizeDelta;
                size.x = m_itemNameUnlockedPos.width;
                size.y = m_itemNameUnlockedPos.height;

                rt.anchoredPosition = pos;
                rt.sizeDelta = size;
            }
        }

        /// <summary>
        /// Marks the cell locked but still loadable, so Update loads the sprite with the locked
        /// tint and keeps the place button hidden. It hides the badges and buy button, shows the
        /// darken and lock overlays, and uses the locked title layout.
        /// </summary>
        private void LockItem()
        {
            m_isLocked = true;
            m_shouldLoadNpc = true;

            m_recentlyUnlockedBadge.SetActive(false);

            if (m_requestBadge != null)
            {
                m_requestBadge.SetActive(false);
            }

            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(m_lockedColor);
            }

            if (m_buyButton)
            {
                m_buyButton.gameObject.SetActive(false);
            }

            if (m_itemTitleText)
            {
                // Example: with m_unlockLevel 5 the title reads the localized UNLOCKS_AT text
                // followed by " 5". With 0 it shows the localized Mission text.
                if (m_unlockLevel > 0)
                {
                    m_itemTitleText.text = $"{Localization.GetText("UNLOCKS_AT")} {m_unlockLevel}";
                }
                else
                {
                    m_itemTitleText.text = Localization.GetText(missionsKey);
                }
            }

            if (m_darkenBG != null)
            {
                m_darkenBG.color = COLOR_VISIBLE;
            }

            if (m_lockedIcon != null)
            {
                m_lockedIcon.color = COLOR_VISIBLE;
            }
            if (m_highBG != null)
            {
                m_highBG.color = COLOR_HALF_VISIBLE;
            }

            if (m_itemTitleText != null)
            {
                var rt = m_itemTitleText.transform as RectTransform;

                var pos = rt.anchoredPosition;
                pos.x = m_itemNameLockedPos.x;
                pos.y = m_itemNameLockedPos.y;

                var size = rt.sizeDelta;
                size.x = m_itemNameLockedPos.width;
                size.y = m_itemNameLockedPos.height;

                rt.anchoredPosition = pos;
                rt.sizeDelta = size;
            }
        }

        /// <summary>
        /// Marks the cell unlocked and loadable, sets the localized name, and picks badges and
        /// buttons from the stored, buyable and request flags. It then picks the overlay and title
        /// layout from IsRecentlyUnlocked.
        /// </summary>
        private void UnlockItem()
        {
            m_isLocked = false;
            m_shouldLoadNpc = true;

            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(m_unlockedColor);
            }

            if (m_itemTitleText)
            {
                m_itemTitleText.text = Localization.GetText(NpcData.nameLocalizationId);
            }

            // The new badge shows only for items the player has not seen that are not request
            // items; a request item shows the request badge instead.
            m_recentlyUnlockedBadge.SetActive(!IsSeenByPlayer && !m_isRequestItem);

            if (m_requestBadge != null)
            {
                m_requestBadge.SetActive(m_isRequestItem);
            }
            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(m_unlockedColor);
            }

            m_placeButton.gameObject.SetActive(IsStored);
            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(IsStored ? m_defaultColorForNPC : m_notStoredColorForNPC);
            }

            if (m_buyButton)
            {
                // Buy button and price show only for a buyable item that is not in storage; the
                // price is written with Localization.ConvertInt.
                if (!IsStored && IsBuyable)
                {
                    m_buyButton.gameObject.SetActive(true);
                    if (m_priceBGObject != null)
                    {
                        m_priceBGObject.SetActive(true);
                    }
                    m_priceText.text = Localization.ConvertInt(NpcPrice);
                }
                else
                {
                    m_buyButton.gameObject.SetActive(false);
                    if (m_priceBGObject != null)
                    {
                        m_priceBGObject.SetActive(false);
                    }
                }

                // For a decoration not in storage, an FTUE item shows the localized Free text in
                // place of the price. Otherwise a price of 0 or less hides the price background
                // while the buy button keeps its state.
                if (NpcType == NpcType.DECORATION && !IsStored)
                {
                    if (m_isFtueItem)
                    {
                        m_priceText.text = Localization.GetText("Free");
                    }
                    else if (NpcPrice <= 0 && m_priceBGObject != null)
                    {
                        m_priceBGObject.SetActive(false);
                    }
                }
            }

            // An item that is not recently unlocked clears all overlays and takes the unlocked
            // title layout. A recently unlocked one keeps the locked look so the unlock animation
            // can reveal it.
            if (IsRecentlyUnlocked == false)
            {
                if (m_darkenBG != null)
                {
                    m_darkenBG.color = COLOR_INVISIBLE;
                }

                if (m_lockedIcon != null)
                {
                    m_lockedIcon.color = COLOR_INVISIBLE;
                }

                if (m_highBG != null)
                {
                    m_highBG.color = COLOR_INVISIBLE;
                }

                if (m_itemTitleText != null)
                {
                    var rt = m_itemTitleText.transform as RectTransform;

                    var pos = rt.anchoredPosition;
                    pos.x = m_itemNameUnlockedPos.x;
                    pos.y = m_itemNameUnlockedPos.y;

                    var size = rt.sizeDelta;
                    size.x = m_itemNameUnlockedPos.width;
                    size.y = m_itemNameUnlockedPos.height;

                    rt.anchoredPosition = pos;
                    rt.sizeDelta = size;
                }
            }
            else
            {
                if (m_darkenBG != null)
                {
                    m_darkenBG.color = COLOR_VISIBLE;
                }

                if (m_lockedIcon != null)
                {
                    m_lockedIcon.color = COLOR_VISIBLE;
                }
                if (m_highBG != null)
                {
                    m_highBG.color = COLOR_HALF_VISIBLE;
                }

                if (m_itemTitleText != null)
                {
                    var rt = m_itemTitleText.transform as RectTransform;

                    var pos = rt.anchoredPosition;
                    pos.x = m_itemNameLockedPos.x;
                    pos.y = m_itemNameLockedPos.y;

                    var size = rt.sizeDelta;
                    size.x = m_itemNameLockedPos.width;
                    size.y = m_itemNameLockedPos.height;
   
                    rt.anchoredPosition = pos;
                    rt.sizeDelta = size;
                }
                
                // Resets the animation to its start so a later ShowUnlockSequence plays it from
                // the beginning.
                m_itemAnimaton.Rewind();
            }
        }

        /// <summary>
        /// SetData never clears this flag. It affects the price text from the next refresh on.
        /// </summary>
        public void SetFtuiItem()
        {
            m_isFtueItem = true;
        }

        /// <summary>
        /// Plays the animation's default clip, stopping any others, but only if the cell is
        /// currently visible from the popup camera; otherwise nothing happens.
        /// </summary>
        public void ShowUnlockSequence()
        {
            if (m_rectTransform.IsVisibleFrom(popupCamera))
            {
                m_itemAnimaton.Play(m_itemAnimaton.clip.name, PlayMode.StopAll);
            }
        }

        /// <summary>
        /// Swaps the buy button for the place button without changing IsStored, so the next refresh
        /// sets them again from the stored state.
        /// </summary>
        public void ShowPlaceButton()
        {
            m_buyButton.gameObject.SetActive(false);
            m_placeButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Changes only the label, not QuantityStored. With QuantityStored 2 it shows "x3", and
        /// calling it twice still shows "x3". The next refresh shows the stored value again.
        /// </summary>
        public void IncrementQuanity()
        {
            if (m_quantityText == null)
            {
                return;
            }

            m_quantityText.text = "x" + (QuantityStored + 1);
        }

        /// <summary>
        /// Restores full alpha and clears m_isNpcLoaded so the sprite reloads, then starts
        /// SetDisplayRoutine. Because StartCoroutine is used, the GameObject must be active.
        /// </summary>
        public void RefreshView()
        {
            if (m_canvasGroup != null)
            {
                m_canvasGroup.alpha = 1;
            }

            m_isNpcLoaded = false;
            StartCoroutine(SetDisplayRoutine());
        }

        /// <summary>
        /// Sets up a cell from explicit flags and always treats it as available. QuantityStored and
        /// m_decorationItemData are not assigned, so they keep earlier values. The unlock level is
        /// zero, so a locked cell shows the Mission text.
        /// </summary>
        public void SetData(BasePlaceableData npcData, NpcType npcType, PlayMakerFSM playMakerFsm, int npcItemPrice, bool isStored, bool isUnlocked,
        bool isBuyable, bool isRecentlyUnlocked, bool isSeenByPlayer, bool hasRequest)
        {
            NpcData = npcData;
            NpcType = npcType;
            NpcPrice = npcItemPrice;
            IsStored = isStored;
            IsUnlocked = isUnlocked;
            IsBuyable = isBuyable;
            IsRecentlyUnlocked = isRecentlyUnlocked;
            IsSeenByPlayer = isSeenByPlayer;
            m_unlockLevel = 0;
            m_isMysteryItem = false;
            m_isRequestItem = false;
            m_isAvailableItem = true;
            m_isRequestItem = hasRequest;
            m_collectionFsm = playMakerFsm;

            RefreshView();
        }

        /// <summary>
        /// Reads every flag, the unlock level and availability from decorationItemData; only the
        /// recently-unlocked and request flags come from the caller.
        /// </summary>
        public void SetData(DecorationsPaneView.DecorationItemData decorationItemData, NpcType npcType,
            PlayMakerFSM playMakerFsm, bool isRecentlyUnlocked, bool isRequestItem)
        {
            m_decorationItemData = decorationItemData;

            NpcData = decorationItemData.decorationData;
            NpcType = npcType;
            NpcPrice = decorationItemData.npcItemPrice;
            IsStored = decorationItemData.isStored;
            QuantityStored = decorationItemData.quantityStored;
            IsUnlocked = decorationItemData.isUnlocked;
            IsBuyable = decorationItemData.isBuyable;
            IsRecentlyUnlocked = isRecentlyUnlocked;
            IsSeenByPlayer = decorationItemData.isSeenByPlayer;
            m_unlockLevel = decorationItemData.unlockLevel;
            m_isMysteryItem = decorationItemData.isMysteryItem;
            m_isRequestItem = isRequestItem;
            m_isAvailableItem = decorationItemData.isAvailable;
            m_collectionFsm = playMakerFsm;

            RefreshView();
        }

        /// <summary>
        /// Like the overload above, but the stored, unlocked, buyable and seen flags come from the
        /// caller, and the item is always treated as available.
        /// </summary>
        public void SetData(DecorationsPaneView.DecorationItemData decorationItemData, NpcType npcType,
            PlayMakerFSM playMakerFsm, bool isStored, bool isUnlocked,
            bool isBuyable, bool isRecentlyUnlocked, bool isSeenByPlayer, bool isRequestItem)
        {
            m_decorationItemData = decorationItemData;

            NpcData = decorationItemData.decorationData;
            NpcType = npcType;
            NpcPrice = decorationItemData.npcItemPrice;
            IsStored = isStored;
            QuantityStored = decorationItemData.quantityStored;
            IsUnlocked = isUnlocked;
            IsBuyable = isBuyable;
            IsRecentlyUnlocked = isRecentlyUnlocked;
            IsSeenByPlayer = isSeenByPlayer;
            m_unlockLevel = decorationItemData.unlockLevel;
            m_isMysteryItem = decorationItemData.isMysteryItem;
            m_isRequestItem = isRequestItem;
            m_isAvailableItem = true;
            m_collectionFsm = playMakerFsm;

            RefreshView();
        }

        /// <summary>
        /// Only forwards to PlaceClickedEvent; nothing happens if there are no subscribers.
        /// </summary>
        public void PlaceClicked(Vector3 position, string npcId)
        {
            if (PlaceClickedEvent != null)
            {
                PlaceClickedEvent(position, npcId);
            }
        }

        /// <summary>
        /// Searches the scene for a CollectionHudManager on every call. If none is found, the
        /// capacity check is skipped. With 32 or more NPCs on the grid, it shows a no-space tooltip
        /// and stops; 31 passes.
        /// </summary>
        public void BuyClicked(Vector3 toolTipPosition)
        {
            var collectionHudManager = FindObjectOfType<CollectionHudManager>();
            if (collectionHudManager != null)
            {
                var npcCount = collectionHudManager.PlacematViewModel.GetNpcsCountOnGrid();
                if (npcCount >= 32)
                {
                    var noSpaceToast = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
                    noSpaceToast.toolTipText.id = "ToolTip_No_Space";
                    ToolTipService.instance.OpenAt(noSpaceToast, toolTipPosition);
                    return;
                }
            }
            
            // A price of 0 or less shows the unique-item tooltip instead of raising the buy event.
            if (NpcPrice <= 0)
            {
                var notFreeToast = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
                notFreeToast.toolTipText.id = "PurchaseUniqueNPC_DecorationPaneItem";
                ToolTipService.instance.OpenAt(notFreeToast, toolTipPosition);
                return;
            }

            if (BuyButtonClickedEvent != null)
            {
                BuyButtonClickedEvent(this, m_decorationItemData);
            }
        }
    }
}
