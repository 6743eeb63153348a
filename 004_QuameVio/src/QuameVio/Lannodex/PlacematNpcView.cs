/*
 * Shows one NPC on the collection placemat, driven by an IPlacematNpcViewModel. When the view
 * model supplies an NpcTypeId, the NpcId setter starts a coroutine that loads or adopts an
 * animation controller, pops it in, and then calls RefreshView to push every view-model value onto
 * it. Later changes arrive as string keys through RefreshProperty, which routes each key to a
 * matching Update method. Pointer callbacks turn a short press into a tap that opens a store
 * button, and a drag into moving the NPC under the pointer. The store button plays the storing
 * animation and may pay out a finished decoration request, and the request button opens the
 * decorations tab. A static s_selectedNpc holds the last tapped view, so every other instance
 * hides its store button in Update.
 */
using System.Collections;
using DG.Tweening;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
    /// <summary>
    /// Unity's EventSystem calls the drag and pointer handlers below when a raycast hits this
    /// object's UI graphics.
    /// </summary>
    public class PlacematNpcView : BaseView<IPlacematNpcViewModel>, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler {
        #region Fields

        [SerializeField]
        private Color m_originalColor = Color.white;

        [SerializeField]
        private SmurfDatabase m_smurfDatabase;

        [SerializeField]
        private SmurfThumbnailIconDatabase m_thumbnailDatabase;

        [SerializeField]
        private Transform m_npcAnimParentTransform;

        [SerializeField]
        private RectTransform m_blobShadow;

        [SerializeField]
        private Button m_storeButton;

        [SerializeField]
        private Button m_requestButton;

        [SerializeField]
        private GameObject m_fulfilledImage;

        [SerializeField]
        private GameObject m_celebrateFx;

        /// <summary>
        /// World-space height above the art root where LoadNpcAnimRoutine places the store button.
        /// </summary>
        [SerializeField]
        private float m_storeButtonYOffset = 2.5f;

        /// <summary>
        /// X scale of the store button, read in Awake before the button is hidden; the tap pop-in
        /// tween scales the button back up to this value.
        /// </summary>
        private float m_originalStoreButtonScale;

        [SerializeField]
        private Animator m_offscreenRequest;

        [SerializeField]
        private Image m_offscreenRequestThumbnail;

        [SerializeField]
        private Transform m_requestGraphicContainer;

        private CollectNpcGraphicController m_graphicControllerInstance;

        [SerializeField]
        private AudioClip m_npcPickedUpClip;
        [SerializeField]
        private AudioClip m_npcStoredAudioClip;
        [SerializeField]
        private AudioClip m_npcRequestCompleteClip;

        [SerializeField]
        private Color m_cantPlaceColor;

        [SerializeField]
        private GameObject m_landingSplashEffectObject;

        /// <summary>
        /// Target that Update eases the blob shadow toward: zero while held (GrowRoutine) and the
        /// original scale after release (ShrinkRoutine).
        /// </summary>
        private Vector3 m_targetBlobShadowScale;

        /// <summary>
        /// Shared by every instance; the view tapped most recently. Any other view hides its store
        /// button on its next Update.
        /// </summary>
        private static PlacematNpcView s_selectedNpc;
        /// <summary>
        /// Time.time after which a press no longer counts as a tap, set in OnPointerDown as now
        /// plus tapTime.
        /// </summary>
        private float m_tapEndTime;
        /// <summary>
        /// Gates taps and drags. It is set only when the pop-in tween completes or when the view
        /// model's existing controller is adopted.
        /// </summary>
        private bool m_isAnimLoaded;
        private bool m_isRequestAwarded;
        /// <summary>
        /// Length in seconds of the tap window started in OnPointerDown.
        /// </summary>
        public float tapTime = 0.4f;

        private PlacematViewModel m_placematViewModel;

        #endregion Fields

        #region Properties

        public RectTransform rectTransform { get; private set; }

        public bool isDragging { get; private set; }

        /// <summary>
        /// Static, so it reports a drag on any instance. Only OnDrag sets it and only ShrinkRoutine
        /// clears it.
        /// </summary>
        public static bool isAnyNpcBeingDragged { get; private set; }

        public PlacematViewModel placematViewModel {
            get {
                return m_placematViewModel;
            }
            set {
                m_placematViewModel = value;
            }
        }
        #endregion Properties

        /// <summary>
        /// Set in OnBeginDrag as the NPC's viewport position minus the pointer's viewport position.
        /// </summary>
        private Vector2 m_viewportOffset;
        private CollectNpcAnimController m_animController;
        private Vector3 m_originalAnimScale;
        private Vector3 m_originalBlobScale;
        private string m_npcId;
        private CollectionNpcAnimationLoader animLoader;

        #region Unity Methods

        /// <summary>
        /// The store button scale is read here before the button is deactivated, so the captured
        /// value is its authored size. All four overlays start hidden. The blob shadow is optional
        /// and its scales are recorded only when it exists.
        /// </summary>
        private void Awake() {
            m_originalStoreButtonScale = m_storeButton.transform.localScale.x;
            rectTransform = GetComponent<RectTransform>();

            if (m_blobShadow) {
                m_originalBlobScale = m_blobShadow.localScale;
                m_targetBlobShadowScale = m_originalBlobScale;
            }

            animLoader = new CollectionNpcAnimationLoader(this);
            m_storeButton.gameObject.SetActive(false);
            m_requestButton.gameObject.SetActive(false);
            m_landingSplashEffectObject.SetActive(false);
            m_celebrateFx.SetActive(false);
        }

        private void OnEnable() {
            m_storeButton.onClick.AddListener(StoreNpc);
            m_requestButton.onClick.AddListener(ShowRequestDecorInventory);
        }

        private void OnDisable() {
            m_storeButton.onClick.RemoveListener(StoreNpc);
            m_requestButton.onClick.RemoveListener(ShowRequestDecorInventory);
        }

        /// <summary>
        /// The blob shadow moves each frame by a fraction of its remaining distance to the target.
        /// The fraction comes from the frame time measured against 0.33 s, so the shadow shrinks
        /// when the NPC is picked up and regrows when it is dropped.
        /// </summary>
        private void Update() {
            UpdateStorageButton();

            if (m_blobShadow != null) {
                float lerpValue = Interpolate.EaseOutQuad(0f, 1f, Time.deltaTime, 0.33f);
                m_blobShadow.localScale = Vector3.Lerp(m_blobShadow.localScale, m_targetBlobShadowScale, lerpValue);
            }
        }

        /// <summary>
        /// Hides the store button when this view is not the selected NPC, or when a touch or mouse
        /// release happens after the tap window has closed. For example, a press at t=10 sets
        /// m_tapEndTime to 10.4. The release at t=10.2 leaves done false, so the button that
        /// OnPointerUp just showed stays up. A click anywhere at t=12 makes done true and hides it.
        /// </summary>
        private void UpdateStorageButton() {
            bool pickedUpOrStored = (ViewModel != null && ViewModel.PickUpAndStorageEnabled);
            bool touching = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended;
            bool clicked = Input.GetMouseButtonUp(0);
            bool done = m_tapEndTime < Time.time;
            bool mightBeMisclick = touching || clicked;
            bool treatAsTap = done && mightBeMisclick;
            bool shouldHideStoreButton = treatAsTap || s_selectedNpc != this;

            if (shouldHideStoreButton) {
                m_storeButton.gameObject.SetActive(false);
                // When the store button hides, the request button comes back for a pending
                // decoration request, unless the NPC is held or is being stored.
                if (!m_storeButton.gameObject.activeSelf
                    && !string.IsNullOrEmpty(ViewModel.DecorationRequest)
                    && !ViewModel.IsPickedUp
                    && !ViewModel.IsGettingStored
                    && !m_requestButton.gameObject.activeSelf)
                {
                    m_requestButton.gameObject.SetActive(true);
                }
            }
        }

        #endregion Unity Methods

        #region Protected Methods

        /// <summary>
        /// Assigning the same id does nothing. An empty id is stored but loads nothing. Any other
        /// id renames the GameObject, stops every coroutine on this view (an earlier load, a
        /// celebration, a delayed award), and starts loading the animation for the new id.
        /// </summary>
        private string NpcId {
            get {
                return m_npcId;
            }
            set {
                if (m_npcId == value) {
                    return;
                }

                m_npcId = value;

                if (string.IsNullOrEmpty(NpcId)) {
                    return;
                }

                name = "PlacematNpc-" + NpcId;
                StopAllCoroutines();
                StartCoroutine(LoadNpcAnimRoutine(m_npcId));
            }
        }

        /// <summary>
        /// Read-only access to the bound view model.
        /// </summary>
        public IPlacematNpcViewModel DebugViewModel {
            get {
                return ViewModel;
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Loads the NPC's animation controller, or adopts the one the view model already holds,
        /// then places it and refreshes the whole view. An empty id logs an error and loads
        /// nothing.
        /// </summary>
        private IEnumerator LoadNpcAnimRoutine(string npcTypeId) {
            if (string.IsNullOrEmpty(npcTypeId)) {
                LogIt.Error("PlacematNpc", "LoadNpcAnim received a null or empty npcId");
                yield break;
            }

            NpcType tempNpcType = SmurfDatabase.Instance.GetNpcType(npcTypeId);

            // Decorations have no shadow. Its scale is zeroed and the reference dropped, so Update
            // and the drag code skip it from then on.
            if (tempNpcType == NpcType.DECORATION) {
                m_blobShadow.localScale = Vector3.zero;
                m_blobShadow = null;
            }
            else if (tempNpcType == NpcType.PURCHASABLE) {
                m_landingSplashEffectObject.SetActive(true);
            }

            m_isAnimLoaded = false;

            // A controller is loaded only when this view has none yet, so a change of NpcId keeps
            // the current controller.
            if (m_animController == null) {
                BasePlaceableData npcData;
                m_smurfDatabase.TryGetBasePlaceableData(npcTypeId, out npcData);
                var animResourceLoader = animLoader.GetAnimInstanceAsync(npcTypeId, npcData.modelData);

                // The coroutine waits on the loader. Its anim result is read only after the
                // coroutine resumes, and a null result is logged below.
                yield return animResourceLoader;

                m_animController = animResourceLoader.anim;
            }

            if (m_animController == null) {
                LogIt.Error("PlacematNpc", "Failed to load anim for " + npcTypeId);
                yield break;
            }

            // If the view model already holds a different, active controller, the freshly loaded
            // one is destroyed and the view model's is used instead. That controller counts as
            // loaded at once, without the pop-in.
            if (ViewModel.ExistingAnimController != null && ViewModel.ExistingAnimController.gameObject.activeInHierarchy && ViewModel.ExistingAnimController != m_animController) {
                LogIt.Error(this, "Dang it, something snuck in an animation controller when we weren't looking.");
                LogIt.Garth(this, "ViewModel.ExistingAnimController.name: " + ViewModel.ExistingAnimController.name + ", m_animController.name: " + m_animController.name);
                Destroy(m_animController.gameObject);
                m_animController = ViewModel.ExistingAnimController;
                m_isAnimLoaded = true;
            }
            else {
                // Otherwise this view hands its controller to the view model, so later views bound
                // to the same model can reuse it.
                ViewModel.ExistingAnimController = m_animController;

                // The controller is reparented keeping its world position, then reset to the
                // anchor's origin at unit scale.
                m_animController.transform.SetParent(m_npcAnimParentTransform, true);
                m_animController.transform.localPosition = Vector3.zero;
                m_animController.transform.localScale = Vector3.one;
                if (m_animController.ArtScalerRoot != null) {
                    m_animController.ArtScalerRoot.localPosition = Vector3.zero;

                    Transform artTransform = m_animController.ArtScalerRoot;
                    // The store button's world position is placed m_storeButtonYOffset above the
                    // art root.
                    m_storeButton.transform.position = artTransform.transform.position + new Vector3(0, m_storeButtonYOffset, 0);
                }

                SortingLayer sortingLayer = m_animController.GetComponent<SortingLayer>();
                if (sortingLayer != null) {
                    sortingLayer.sortingLayerName = "BubbleQueueMiddle";
                }

                if (m_npcAnimParentTransform != null) {
                    // Pops in from near-zero to scale 20 over 0.33 s with an OutBack overshoot.
                    // Taps and drags stay blocked until the tween completes. With no anim parent
                    // transform, m_isAnimLoaded stays false.
                    m_npcAnimParentTransform.localScale = 0.00001f * Vector3.one;
                    m_npcAnimParentTransform.DOScale(20, 0.33f).SetEase(Ease.OutBack).OnComplete(() => {
                        m_isAnimLoaded = true;
                    });
                }


                // Puts this object and all of its children on layer 0.
                GameObjectExtensions.SetLayerForChildren(this.gameObject, 0);
            }
            // Pushes the full view-model state onto the new controller: position, direction,
            // walking, colour, and decor state.
            RefreshView();
        }

        /// <summary>
        /// Runs for every pointer move during a drag. The overlays are hidden even when the drag is
        /// then rejected by the guards below.
        /// </summary>
        public void OnDrag(PointerEventData eventData) {
            m_storeButton.gameObject.SetActive(false);
            m_requestButton.gameObject.SetActive(false);
            m_celebrateFx.SetActive(false);

            // No movement while pick-up is disabled, before the pop-in ends, during storage, or
            // while the FTUE flag is set.
            if (ViewModel == null || !ViewModel.PickUpAndStorageEnabled || !m_isAnimLoaded || ViewModel.IsGettingStored || ViewModel.FtueFlag) {
                return;
            }

            if (m_animController == null || m_animController.clickTarget == null || m_animController.clickTarget.canvas == null) {
                return;
            }

            isDragging = true;
            isAnyNpcBeingDragged = true;

            // Runs on every drag event. It stops this view's load, celebration and delayed-award
            // coroutines, and GrowRoutine kills and restarts the art root's scale tween.
            StopAllCoroutines();
            GrowRoutine();

            Canvas parentCanvas = m_animController.clickTarget.canvas;

            var desiredPosition = (Vector2)parentCanvas.worldCamera.ScreenToViewportPoint(eventData.position) + m_viewportOffset;
            // Converts the pointer's screen position to a world point using the canvas camera.
            var desiredCanvasPoint = (Vector2)parentCanvas.worldCamera.ScreenToWorldPoint(eventData.position);

            var scale = ViewModel.ScalerParent.localScale;
            if (scale.x.Equals(0)) {
                rectTransform.anchoredPosition = desiredCanvasPoint / ViewModel.ScalerParent.localScale.x;
            }
            else {
                // Places the NPC directly at the pointer's world point.
                rectTransform.position = desiredCanvasPoint;
            }

            m_animController.SetSortingLayer("OnTop");
            // Writes the new local position back, so the model follows the drag.
            ViewModel.PlacematLocalPosition = transform.localPosition;

            // Picking up a celebrating NPC ends the celebration and clears the walk lock.
            // EarliestWalkTime goes to float.MinValue, so the NPC may walk again at once.
            if (m_animController.IsCelebrating) {
                m_animController.IsCelebrating = false;

                ViewModel.IsInteractingWithDecor = false;
                ViewModel.ShouldNotWalk = false;
                ViewModel.IsWalking = false;
                ViewModel.EarliestWalkTime = float.MinValue;

                StopCoroutine(CelebrationCoroutine());
            }
        }

        /// <summary>
        /// Runs only when OnDrag actually started a drag. It drops the NPC and restores the request
        /// button if a decoration request is pending.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData) {
            if (isDragging == false) {
                return;
            }

            StopAllCoroutines();
            ShrinkRoutine();

            if (!string.IsNullOrEmpty(ViewModel.DecorationRequest)) {
                m_requestButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Maps viewport coordinates (0..1) to canvas coordinates centred on the canvas. For a
        /// 1000×2000 canvas, (0.5,0.5) gives (0,0) and (1,1) gives (500,1000).
        /// </summary>
        private static Vector2 ViewportToCanvas(Vector2 viewportPosition, Canvas parentCanvas) {
            var parentCanvasRect = parentCanvas.GetComponent<RectTransform>();

            return new Vector2(viewportPosition.x * parentCanvasRect.sizeDelta.x - parentCanvasRect.sizeDelta.x * 0.5f,
                viewportPosition.y * parentCanvasRect.sizeDelta.y - parentCanvasRect.sizeDelta.y * 0.5f);
        }

        /// <summary>
        /// Inverse of ViewportToCanvas. On the same 1000×2000 canvas, (250,0) gives (0.75,0.5). A
        /// null canvas returns the input unchanged.
        /// </summary>
        private static Vector2 CanvasToViewport(Vector2 canvasPosition, Canvas parentCanvas) {
            if (parentCanvas == null) {
                return canvasPosition;
            }
            var parentCanvasRect = parentCanvas.GetComponent<RectTransform>();

            return new Vector2(canvasPosition.x / parentCanvasRect.sizeDelta.x + 0.5f,
                canvasPosition.y / parentCanvasRect.sizeDelta.y + 0.5f);
        }

        #region Decorations
        /// <summary>
        /// Ignored during FTUE. If the request is not yet fulfilled, it forces the requested
        /// decoration into the decorations pane, then switches to the decorations tab.
        /// </summary>
        private void ShowRequestDecorInventory() {
            if (ViewModel.FtueFlag) {
                return;
            }
            if (!SmurfsRequestService.Instance.HasFulfilledSmurfDecorRequest(ViewModel.UniqueNpcId)) {
                CollectionPanesController.Instance.GetPaneOfFTUEPurchase_DecorationTab().ForceItemPurchase(ViewModel.DecorationRequest, false);
                CollectionPanesController.Instance.HandleDecorationsTabClick();
            }
        }

        /// <summary>
        /// Coins are paid only when the decoration's data is found. They start from the request
        /// graphic's world position. The analytics event, the removal of the request and the quest
        /// event are sent either way.
        /// </summary>
        private void AwardDecorationRequestRewards(string requestedDecorationId, string requestingNpcUniqueId) {
            DecorationData packageToReceive = null;
            if (m_smurfDatabase.TryGetDecorationData(requestedDecorationId, out packageToReceive)) {
                SmurfInventory.AddCoins(
                    packageToReceive.coinBonus,
                    CoinEffector.SMURFREQUESTFILLED,
                    null,
                    true,
                    m_requestGraphicContainer.TransformPoint(Vector3.zero)
                    );
            }

            Sony.Analytics.SmurfRequest_Event(SmurfRequestStateEnum.REWARDED, requestingNpcUniqueId, requestedDecorationId);
            SmurfsRequestService.Instance.RemoveSmurfDecorRequest(requestingNpcUniqueId);
            QuestEventBus.Publish((int)QuestTrigger.COLLECTION_FULFILL, 1, null);

            // When the placemat resolves the requesting NPC, this view's own request is cleared
            // and its complete flag reset.
            var npc = placematViewModel.GetUniqueNpc(requestingNpcUniqueId);
            if (npc != null) {
                ViewModel.DecorationRequest = null;
                ViewModel.DecorationRequestComplete = false;
            }
        }

        /// <summary>
        /// Runs from the store button. It first pays out a completed decoration request, then stops
        /// any celebration and sends the NPC flying into its collection tab.
        /// </summary>
        private void StoreNpc() {
            if (ViewModel.DecorationRequestComplete) {
                AwardDecorationRequestRewards(ViewModel.DecorationRequest, ViewModel.UniqueNpcId);
                ViewModel.IsInteractingWithDecor = false;
                ViewModel.HasReachedDecor = false;
            }

            m_animController.IsCelebrating = false;
            m_celebrateFx.SetActive(false);
            StopCoroutine(CelebrationCoroutine());

            // From here on, IsGettingStored blocks drags, taps, position updates and walking for
            // this view.
            ViewModel.IsGettingStored = true;
            ViewModel.IsWalking = false;
            m_requestButton.gameObject.SetActive(false);

            ViewModel.ExistingAnimController.DoAnimation("Wave");

            Transform goToTransform = null;
            NpcType npcType = m_smurfDatabase.GetNpcType(NpcId);

            {
                CollectionPanesController panesController = FindObjectOfType<CollectionPanesController>();
                if (panesController != null) {
                    // Decorations fly to the decorations tab, and every other type flies to the
                    // smurfs tab.
                    goToTransform = (npcType == NpcType.DECORATION)
                        ? panesController.GetTransformOfDecorationsTab()
                        : panesController.GetTransformOfSmurfsTab();
                    panesController.RefreshMissionsBadge();

                    if (goToTransform != null) {
                        // Jumps to 0.95 units right of the tab: jump power 2, one jump, 1.4 s,
                        // InQuart easing.
                        transform.DOJump(
                            goToTransform.position + new Vector3(0.95f, 0, 0),
                            2f,
                            1,
                            1.4f
                        ).SetEase(Ease.InQuart);
                    }
                }
            }

            m_animController.SetSortingLayer("OnTop");

            {
                // Grows to 2× over 0.8 s, then shrinks to zero over 0.7 s, 1.5 s in all. When the
                // shrink ends, it punches the tab, plays the stored sound and flags the storage
                // animation as finished. For decorations, it also publishes DECOR_STORE with -1.
                Sequence seq = DOTween.Sequence();
                seq.Append(transform.DOScale(2f, 0.8f));
                seq.Append(transform.DOScale(0f, 0.7f).SetEase(Ease.InQuart).OnComplete(() => {
                    goToTransform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f, 5, 1f);
                    if (m_npcStoredAudioClip) {
                        AudioManager.instance.PlaySoundEffect(m_npcStoredAudioClip);
                    }

                    ViewModel.NpcFinishedStorageAnimation = true;
                    if (npcType == NpcType.DECORATION) {
                        QuestEventBus.Publish((int)QuestTrigger.DECOR_STORE, -1, NpcId);
                    }
                }));
                seq.Play();
            }
        }
        #endregion

        /// <summary>
        /// Starts the tap window only when pick-up is enabled and the animation is loaded. For
        /// example, with tapTime 0.4 at t=10 the window closes at 10.4.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) {
            if (ViewModel == null || !ViewModel.PickUpAndStorageEnabled || !m_isAnimLoaded) {
                return;
            }

            m_tapEndTime = Time.time + (tapTime);
        }

        /// <summary>
        /// A tap is a release before m_tapEndTime, with no drag from this view or the event system,
        /// while the store button is not already showing.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData) {
            if (ViewModel == null || !ViewModel.PickUpAndStorageEnabled || !m_isAnimLoaded || ViewModel.IsGettingStored || ViewModel.FtueFlag) {
                return;
            }

            var done = (Time.time < (m_tapEndTime));
            var treatAsTap = !isDragging && !eventData.dragging && done && !m_storeButton.gameObject.activeSelf;

            if (treatAsTap) {
                // The tap is accepted only with exactly one active touch. A release with no
                // touches or several touches does nothing.
                if (Input.touchCount != 1) {
                    return;
                }

                // Collect any potential gifts
                var coinBag = GetComponentInChildren<CoinBag>();
                // Only a bag that still holds coins gets the tap.
                if (coinBag != null && coinBag.coinCount > 0) {
                    coinBag.CallTapEvent();
                }

                // Shows the store button in place of the request button, scaling it from zero to
                // its Awake size over 0.4 s. This view then becomes the selected NPC, so the
                // others hide their store buttons.
                m_storeButton.gameObject.SetActive(true);
                m_requestButton.gameObject.SetActive(false);
                m_storeButton.transform.localScale = Vector3.zero;
                m_storeButton.transform.DOScale(m_originalStoreButtonScale, 0.4f).SetEase(Ease.OutBack);
                s_selectedNpc = this;
            }
        }

        /// <summary>
        /// Runs through the guards in order. Any failed guard returns before m_viewportOffset is
        /// set, so it keeps the value from the previous drag.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData) {
            if (BubbleShooter.LoadingScreen.isLoading) {
                return;
            }

            if (!m_isAnimLoaded) {
                return;
            }

            if (ViewModel == null || !ViewModel.PickUpAndStorageEnabled || ViewModel.IsGettingStored) {
                return;
            }

            if (ViewModel.ScalerParent == null) {
                LogIt.Error(this, "null scalerParent");
                return;
            }

            if (rectTransform == null) {
                LogIt.Error(this, "null rectTransform");
                return;
            }

            if (m_animController == null || m_animController.clickTarget == null) {
                LogIt.Error(this, "missing clickTarget");
                return;
            }

            if (m_animController.clickTarget.canvas == null || m_animController.clickTarget.canvas.worldCamera == null) {
                LogIt.Error(this, "missing canvas or camera");
                return;
            }

            if (eventData == null) {
                LogIt.Error(this, "null eventData");
                return;
            }

            // Multiplies the anchored position by the scaler's x scale, then converts to viewport
            // space. Example: a 1000-wide canvas, scale 2 and anchored x 100 give canvas x 200 and
            // viewport x 0.7. With the pointer at viewport x 0.6, the offset x is 0.1.
            var currentViewportPosition = CanvasToViewport(ViewModel.ScalerParent.localScale.x * rectTransform.anchoredPosition, m_animController.clickTarget.canvas);
            var mouseViewportPosition = (Vector2)m_animController.clickTarget.canvas.worldCamera.ScreenToViewportPoint(eventData.position);
            m_viewportOffset = (currentViewportPosition - mouseViewportPosition);
        }

        /// <summary>
        /// Eases from the current scale to the target over totalTime. After one more frame it snaps
        /// to the exact target, because the last eased step can stop short of it.
        /// </summary>
        private IEnumerator ScaleRoutine(Transform toScale, Vector3 targetScale, float totalTime) {
            Vector3 startScale = toScale.localScale;
            float elapsedTime = 0;
            while (elapsedTime < totalTime) {
                elapsedTime += Time.deltaTime;
                var lerpValue = Interpolate.EaseOutQuad(0.0f, 1.0f, elapsedTime, totalTime);
                toScale.localScale = Vector3.Lerp(startScale, targetScale, lerpValue);
                yield return null;
            }

            yield return null;
            toScale.localScale = targetScale;
        }

        /// <summary>
        /// Not a coroutine; it runs at once. It marks the NPC picked up, sends the shadow toward
        /// zero, and scales the art root to 1.25 in x and y over 0.33 s, keeping z at 1.
        /// </summary>
        private void GrowRoutine() {
            ViewModel.IsPickedUp = true;

            var zeroScale = Vector3.zero;
            m_targetBlobShadowScale = zeroScale;

            if (m_animController.ArtScalerRoot != null) {
                m_animController.ArtScalerRoot.DOKill(false);
                m_animController.ArtScalerRoot.DOScale(new Vector3(1.25f, 1.25f, 1f), 0.33f);
            }
        }

        /// <summary>
        /// Reverses GrowRoutine and clears both drag flags. With no controller it returns early, so
        /// the flags stay as they were.
        /// </summary>
        private void ShrinkRoutine() {
            if (m_animController == null) {
                return;
            }

            var originalScale = m_originalBlobScale;
            m_targetBlobShadowScale = originalScale;

            if (m_animController != null && m_animController.ArtScalerRoot != null) {
                m_animController.ArtScalerRoot.DOKill(false);
                m_animController.ArtScalerRoot.DOScale(new Vector3(1f, 1f, 1f), 0.25f);
            }

            isDragging = false;
            isAnyNpcBeingDragged = false;

            ViewModel.IsPickedUp = false;
        }

        /// <summary>
        /// Has no effect until a controller exists.
        /// </summary>
        public void SetSortingOrder(int order) {
            if (m_animController != null) {
                m_animController.SetSortingOrder(order);
            }
        }

        /// <summary>
        /// When the app goes to the background while the NPC is held, the NPC is dropped so it is
        /// not left picked up.
        /// </summary>
        void OnApplicationPause(bool paused) {
            if (!paused)
                return; // this is the case when the unity app is running (comes back from background)

            if (m_animController != null && m_animController.pickedUp == true) {
                ShrinkRoutine();
            }
        }

        #region BaseView Implementation
        /// <summary>
        /// The controller is resolved first, so the updates after it have one to act on.
        /// UpdateNpcTypeId may start a load that calls this method again when it finishes. A queued
        /// animation plays here only while ShouldNotWalk is set.
        /// </summary>
        protected override void RefreshView() {
            UpdateExistingAnimController();
            UpdateNpcTypeId();
            UpdatePlacematPosition();
            UpdateDirection();
            UpdateWalking();
            UpdateIsPickedUp();
            UpdateColor();
            if (ViewModel.ShouldNotWalk &&
                !string.IsNullOrEmpty(ViewModel.DoAnimationName)) {
                TriggerAnimation(ViewModel.DoAnimationName);
            }
            UpdateDecorRequest();
            UpdateDecorFulfill();
            UpdateDecorInteraction();
        }

        private void UpdateDirection() {
            if (m_animController != null) {
                m_animController.Direction = (ViewModel != null) ? ViewModel.Direction : Vector2.zero;
            }
        }

        /// <summary>
        /// Each change key is routed to its matching update. Keys with empty cases need no view
        /// work and are listed so they are not logged. Any unknown key is logged as an error.
        /// </summary>
        protected override void RefreshProperty(string key) {

            switch (key) {
                case "AddedToPlacemat": { UpdateOffscreenSmurfRequest(); break; }
                case "IsWalking": { UpdateWalking(); break; }
                case "Direction": { UpdateDirection(); break; }
                case "DoAnimationName": { TriggerAnimation(ViewModel.DoAnimationName); break; }
                case "PlacematPosition": { UpdatePlacematPosition(); break; }
                case "NpcTypeId": { UpdateNpcTypeId(); break; }
                case "IsPickedUp": { UpdateIsPickedUp(); break; }
                case "ExistingAnimController": { UpdateExistingAnimController(); break; }
                case "EarliestWalkTime": break; // no view work necessary
                case "TriggerDestroy": { DestroySelf(); break; }
                case "BlockedFromDropped": { UpdateColor(); break; }
                case "IsRequestingDecoration": { UpdateDecorRequest(); UpdateDecorFulfill(); break; }
                case "IsRequestDecorationFulfilled": { UpdateDecorFulfill(); break; }
                case "InteractedByUniqueNpc":
                case "HasFinishedInteractingWithDecor":
                case "IsInteractingWithDecor":
                case "HasReachedDecor":
                        {
                        UpdateDecorInteraction(); break;
                    }
                case "NpcFinishedStorageAnimation":
                case "IsGettingStored":
                case "ShouldNotWalk":
                case "TargetTilePosition":
                case "TilePosition":
                case "SetFtueFlag": { break; }
                case "RequestSpawnCoinBagAsync": { SpawnCoinBag(); break; }
                default: LogIt.Error(this, "Not Implemented for key " + key); break;
            }
        }

        /// <summary>
        /// Tints the NPC with m_cantPlaceColor while its spot blocks dropping, and with the
        /// original colour otherwise.
        /// </summary>
        private void UpdateColor() {
            if (m_animController == null) {
                return;
            }

            var color = ViewModel.BlockedFromDropping ? m_cantPlaceColor : m_originalColor;
            m_animController.SetColor(color);
        }

        /// <summary>
        /// Makes the coin bag on this character, as the older CoinMineController makes its bags,
        /// and hands it to the requester.
        /// </summary>
        private void SpawnCoinBag() {
            // Loads the "CoinBag" prefab from Resources as a child at the local origin, scales it
            // to 0.75, and passes it to the view model.
            CoinBag bag = Instantiate(Resources.Load<CoinBag>("CoinBag"), transform);
            bag.transform.localPosition = Vector3.zero;
            bag.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
            ViewModel.RequestSpawnCoinBagAsync(bag);
        }

        private void DestroySelf() {
            Destroy(gameObject);
        }

        /// <summary>
        /// Only fills an empty slot; an existing controller is never replaced from here.
        /// </summary>
        private void UpdateExistingAnimController() {
            if (m_animController == null) {
                m_animController = (ViewModel != null) ? ViewModel.ExistingAnimController : null;
            }
        }

        /// <summary>
        /// Ignored while the NPC is being stored. The sorting layer goes back to Default on both
        /// pick-up and drop; OnDrag raises it to OnTop again while moving.
        /// </summary>
        private void UpdateIsPickedUp() {
            if (ViewModel.IsGettingStored) {
                return;
            }

            if (m_animController != null) {
                m_animController.pickedUp = ViewModel.IsPickedUp;
                m_animController.SetSortingLayer("Default");
            }

            if (ViewModel.IsPickedUp && m_npcPickedUpClip) {
                AudioManager.instance.PlaySoundEffect(m_npcPickedUpClip);
            }
        }

        /// <summary>
        /// A null view model gives a null id, which the NpcId setter stores without loading.
        /// </summary>
        private void UpdateNpcTypeId() {
            NpcId = (ViewModel != null) ? ViewModel.NpcTypeId : null;
        }

        /// <summary>
        /// Frozen during storage, so the DOJump tween is not overwritten by the model position.
        /// </summary>
        private void UpdatePlacematPosition() {
            if (ViewModel == null || ViewModel.IsGettingStored) {
                return;
            }

            transform.localPosition = ViewModel.PlacematLocalPosition;
        }

        /// <summary>
        /// Does nothing unless ShouldNotWalk is set or a name is pending. Once past that, it
        /// consumes the request by clearing DoAnimationName and ShouldNotWalk, even when there is
        /// no controller to play it on.
        /// </summary>
        private void TriggerAnimation(string animationName) {
            if (ViewModel == null) {
                LogIt.Error(this, "TriggerAnimation has a null ViewModel. How can this happen?");
                return;
            }
            if (!ViewModel.ShouldNotWalk && string.IsNullOrEmpty(ViewModel.DoAnimationName)) {
                return;
            }

            if (string.IsNullOrEmpty(animationName)) {
                return;
            }

            if (m_animController != null) {
                m_animController.DoAnimation(animationName);
            }

            ViewModel.DoAnimationName = string.Empty;
            ViewModel.ShouldNotWalk = false;
        }

        /// <summary>
        /// The NPC walks only when the view model says so and it is not being stored.
        /// </summary>
        private void UpdateWalking() {
            if (m_animController != null) {
                m_animController.IsWalking = (ViewModel.IsGettingStored == false && ViewModel != null && ViewModel.IsWalking);
            }
        }

        /// <summary>
        /// When a request appears while the button is hidden, the view loads the requested
        /// decoration's graphic into the container, with HandleDecorLoad keeping the instance. It
        /// shows the button and cuts short any celebration, delaying walking by 2 s. When the
        /// request is cleared or the NPC is picked up, the graphic is destroyed and the button
        /// hidden. Badges are refreshed in every case.
        /// </summary>
        private void UpdateDecorRequest() {
            if (!m_requestButton.gameObject.activeSelf && !string.IsNullOrEmpty(ViewModel.DecorationRequest)) {
                CollectionNpcGraphicLoader.Instance.GetGraphicInstance(ViewModel.DecorationRequest, HandleDecorLoad, m_requestGraphicContainer);
                m_requestButton.gameObject.SetActive(true);

                if (m_animController != null && m_animController.IsCelebrating) {
                    m_animController.IsCelebrating = false;
                    m_celebrateFx.SetActive(false);
                    StopCoroutine(CelebrationCoroutine());

                    ViewModel.ShouldNotWalk = false;
                    ViewModel.EarliestWalkTime = Time.time + 2f;
                }
            }
            else if (m_requestButton.gameObject.activeSelf) {
                if (string.IsNullOrEmpty(ViewModel.DecorationRequest) || ViewModel.IsPickedUp) {
                    Destroy(m_graphicControllerInstance.gameObject);
                    m_requestButton.gameObject.SetActive(false);
                }
            }
            CollectionPanesController.Instance.InitBadges();
        }

        private void HandleDecorLoad(CollectNpcGraphicController npcGraphicController) {
            m_graphicControllerInstance = npcGraphicController;
        }

        /// <summary>
        /// Mirrors DecorationRequestComplete onto the fulfilled marker, toggling it only when the
        /// two differ.
        /// </summary>
        private void UpdateDecorFulfill() {
            if (!m_fulfilledImage.activeSelf && ViewModel.DecorationRequestComplete) {
                m_fulfilledImage.SetActive(true);
            }
            else if (m_fulfilledImage.activeSelf && !ViewModel.DecorationRequestComplete) {
                m_fulfilledImage.SetActive(false);
            }
        }

        /// <summary>
        /// Runs once the NPC has reached the decoration it was walking to. Both flags are cleared
        /// first, so a repeat call does nothing until they are set again. A completed request is
        /// paid out, then the celebration starts.
        /// </summary>
        private void UpdateDecorInteraction() {
            if (ViewModel.IsInteractingWithDecor && ViewModel.HasReachedDecor) {
                ViewModel.IsInteractingWithDecor = false;
                ViewModel.HasReachedDecor = false;

                if (ViewModel.DecorationRequestComplete) {
                    AwardDecorationRequestRewards(ViewModel.DecorationRequest, ViewModel.UniqueNpcId);
                }

                StopCoroutine(CelebrationCoroutine());
                StartCoroutine(CelebrationCoroutine());
            }
        }

        /// <summary>
        /// Celebrates for 5 s with effects and a sound, holding the NPC still. Afterwards walking
        /// is allowed again no sooner than 3 s later.
        /// </summary>
        private IEnumerator CelebrationCoroutine() {
            m_animController.IsCelebrating = true;
            m_celebrateFx.SetActive(true);
            ViewModel.ShouldNotWalk = true;
            ViewModel.IsWalking = false;
            ViewModel.EarliestWalkTime = Time.time + 4;
            AudioManager.instance.PlaySoundEffect(m_npcRequestCompleteClip);

            yield return new WaitForSeconds(5);

            m_animController.IsCelebrating = false;
            m_celebrateFx.SetActive(false);
            ViewModel.ShouldNotWalk = false;
            ViewModel.IsWalking = false;
            ViewModel.EarliestWalkTime = Time.time + 3;
            yield break;
        }

        /// <summary>
        /// Runs when this NPC is added to the placemat, and only for a purchased NPC while the
        /// offscreen indicator is hidden. It looks for a saved request, from an NPC at a different
        /// location, that asks for this NPC's type. It marks the first such request fulfilled by
        /// this NPC, shows the requester's thumbnail and schedules the award, then stops searching.
        /// </summary>
        private void UpdateOffscreenSmurfRequest() {
            if (placematViewModel == null || placematViewModel.Model == null || placematViewModel.Model.Npcs == null)
                return;
            if (m_offscreenRequest == null || m_offscreenRequest.gameObject.activeSelf)
                return;

            var placematData = placematViewModel.GetPlacematData(ViewModel.UniqueNpcId);

            if (!placematData.HasValue || !placematData.Value.wasPurchased)
                return;

            string location = placematViewModel.Model.LocationId;

            var smurfDecorRequests = SmurfsSaveService.Instance.playerData.smurfDecorRequests;
            foreach (var smurfDecorRequest in smurfDecorRequests) {
                var request = placematViewModel.GetPlacematData(smurfDecorRequest.Key);
                if (!request.HasValue)
                    continue;

                var offscreenLocation = request.Value.location;
                if (!location.Equals(offscreenLocation) &&
                    smurfDecorRequest.Value.requestedDecorId.Equals(ViewModel.NpcTypeId)) {
                    if (!SmurfsRequestService.Instance.HasFulfilledSmurfDecorRequest(smurfDecorRequest.Key)) {
                        placematViewModel.SetNpcRequestFulfilled(smurfDecorRequest.Key);
                        SmurfsRequestService.Instance.FulfillSmurfDecorRequest(smurfDecorRequest.Key, ViewModel.UniqueNpcId);
                    }

                    if (SmurfsRequestService.Instance.HasFulfilledSmurfDecorRequest(smurfDecorRequest.Key)) {
                        m_offscreenRequestThumbnail.sprite = m_thumbnailDatabase.GetSprite(smurfDecorRequest.Key);
                        m_offscreenRequest.gameObject.SetActive(true);
                        StartCoroutine(DelayedAward(1.2f, smurfDecorRequest.Value.requestedDecorId, smurfDecorRequest.Key));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The bookkeeping happens at once: analytics, removing the request, and clearing the
        /// requester's fields. Coins and the quest event follow after the given delay through
        /// DOTween, which runs on scaled time. The coin origin is read again when the delay ends,
        /// if the container still exists.
        /// </summary>
        private IEnumerator DelayedAward(float seconds, string requestedDecorId, string requestingNpcUniqueId) {
            Sony.Analytics.SmurfRequest_Event(SmurfRequestStateEnum.REWARDED, requestingNpcUniqueId, requestedDecorId);
            SmurfsRequestService.Instance.RemoveSmurfDecorRequest(requestingNpcUniqueId);

            IPlacematNpcViewModel requestingNpc = placematViewModel.GetUniqueNpc(requestingNpcUniqueId);
            if (requestingNpc != null) {
                requestingNpc.DecorationRequest = null;
                requestingNpc.DecorationRequestComplete = false;
            }

            Vector3 coinOrigin = m_requestGraphicContainer.TransformPoint(Vector3.zero);
            DOVirtual.DelayedCall(seconds, () => {
                if (m_requestGraphicContainer != null) {
                    coinOrigin = m_requestGraphicContainer.TransformPoint(Vector3.zero);
                }

                DecorationData placedDecoration = null;
                if (m_smurfDatabase.TryGetDecorationData(requestedDecorId, out placedDecoration)) {
                    SmurfInventory.AddCoins(
                        placedDecoration.coinBonus,
                        CoinEffector.SMURFREQUESTFILLED,
                        null,
                        true,
                        coinOrigin
                        );
                }

                QuestEventBus.Publish((int)QuestTrigger.COLLECTION_FULFILL, 1, null);
            }, false);
            yield break;
        }
        #endregion
        #endregion Private Methods
    }
}
