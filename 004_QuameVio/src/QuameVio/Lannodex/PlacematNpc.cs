/*
 * Drives one draggable NPC figure on the placemat UI. Setting npcId loads its animation
 * asynchronously, and input is ignored until the pop-in scale tween finishes. A drag grows the
 * figure and moves it under the pointer. Release shrinks it and raises the position-changed and
 * dropped events. A short tap shows a store button, and StoreNpc then jumps and shrinks the figure
 * into a collection tab and writes an inventory location through the shared static placemat
 * presenter. Most handlers stop all coroutines on this behaviour, which also cancels any pending
 * sorting-layer or scale routine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class PlacematNpc : MonoBehaviour, IBeginDragHandler, IDragHandler, IComparable<PlacematNpc>, IPointerDownHandler, IPointerUpHandler
    {
        public event Action<PlacematNpc> PositionChanged;

        public event Action<String> NpcDroppedOntoPlacemat;

        public event Action<String> NpcPickedUp;

        public event Action<PlacematNpc> NpcDropStarted;

        /// <summary>
        /// Static, so it is shared by every instance; StoreNpc's completion callback calls into it,
        /// so it must be assigned before any NPC finishes being stored.
        /// </summary>
        public static PlacematPresenter placemat;

        public RectTransform rectTransform { get; private set; }

        [SerializeField] private SmurfDatabase m_smurfDatabase;
        [SerializeField] [Obsolete("Use m_animParentBigSmallScaler instead.")] private RectTransform m_animParent;
        [SerializeField] private BigSmallScaler m_animParentBigSmallScaler;
        [SerializeField] private RectTransform m_blobShadow;
        [SerializeField] private Transform m_giftPlacement;
        [SerializeField] private ImageOnOff m_missionGiverThoughtBubble;
        private ParticleSystem m_godRays;
        [SerializeField] private RectTransform m_godRaysParent;
        [SerializeField] private ParticleSystem m_godRaysPrefab;
        [SerializeField] private GameObject m_fingerTappingObject;
        [SerializeField] private GameObject m_storeIconObject;
        [SerializeField] private Button m_storeButton;
        [SerializeField] private AudioClip m_npcStoredAudioClip;

        /// <summary>
        /// Deadline for a press to count as a tap: OnPointerDown sets it to Time.time + tapTime. A
        /// press at t=10 with tapTime 0.4 counts as a tap only if it is released before t=10.4.
        /// </summary>
        private float m_tapEndTime = 0f;
        public float tapTime = 0.4f;

        public bool IsGettingStored
        {
            get { return m_isGettingStored;  }
            set { m_isGettingStored = value; }
        }

        private bool m_isGettingStored = false;

        /// <summary>
        /// The getter is false until the setter has run once, because the particle system is
        /// instantiated lazily on the first assignment, whether true or false.
        /// </summary>
        public bool GodRaysOn
        {
            get { return m_godRays != null && m_godRays.isPlaying; }

            set
            {
                if (m_godRays == null)
                {
                    m_godRays = Instantiate(m_godRaysPrefab, m_godRaysParent);
                    m_godRays.transform.localScale = Vector3.one;
                    m_godRays.transform.localPosition = Vector3.zero;
                }

                if (value)
                {
                    m_godRays.Play();
                    m_fingerTappingObject.SetActive(true);
                }
                else
                {
                    m_godRays.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    m_fingerTappingObject.SetActive(false);
                }
            }
        }

        private bool m_isMissionGiver;
        private bool m_isAnimLoaded;
        [SerializeField] private Button m_missionGiverButton;
        public bool isDragging { get; private set; }
        
        /// <summary>
        /// Keeps the thought bubble and the mission-giver button in step with the flag.
        /// </summary>
        public bool isMissionGiver
        {
            get { return m_isMissionGiver; }
            set
            {
                m_isMissionGiver = value;
                m_missionGiverThoughtBubble.isOn = value;
                m_missionGiverButton.gameObject.SetActive(m_isMissionGiver);
            }
        }

        private Action runOnMissionGiverClick;

        public bool pickUpEnabled { get; set; }

        private Vector2 m_viewportOffset;
        private CollectNpcAnimController m_animController;
        public RectTransform scalerParent { get; set; }

        public void SetSortingLayer(string layerName)
        {
            StartCoroutine(SetSortingLayerRoutine(layerName));
        }

        /// <summary>
        /// Waits frame by frame until the animation controller exists, so a layer requested before
        /// loading finishes is still applied; a StopAllCoroutines call from a new npcId or a drag
        /// discards the request.
        /// </summary>
        private IEnumerator SetSortingLayerRoutine(string layerName)
        {
            while (m_animController == null)
            {
                yield return null;
            }

            m_animController.SetSortingLayer(layerName);
            m_missionGiverThoughtBubble.SetSortingLayer(layerName);
        }

        /// <summary>
        /// Used for when NPC has a red Mission Giver bubble. When the player clicks on the red bubble the NPC
        /// grows big like it was picked up, then shrinks back to small scale. Call this function to play a function
        /// when the player clicks on the NPC that you want
        /// </summary>
        public void RunOnNextMissionGiverClick(Action finish)
        {
            runOnMissionGiverClick = finish;
            m_animParentBigSmallScaler.Big();
        }

        public Transform GiftPlacement
        {
            get { return m_giftPlacement; }
        }

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            m_originalBlobScale = m_blobShadow.localScale;
            this.animLoader = new CollectionNpcAnimationLoader(this);

            // Make sure the NPC's store icon is off when the NPC is instantiated
            m_storeIconObject.SetActive(false);
        }

        private void OnEnable()
        {
            m_storeButton.onClick.AddListener(this.StoreNpc);
        }

        private void OnDisable()
        {
            m_storeButton.onClick.RemoveListener(this.StoreNpc);
        }


        /// <summary>
        /// On any first-touch end or left-mouse release anywhere, the store icon is hidden once the
        /// tap window has passed. A release inside the window leaves it for OnPointerUp to show.
        /// </summary>
        private void Update()
        {
            if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended
                || Input.GetMouseButtonUp(0))
            {
                if (m_tapEndTime < Time.time)
                {
                    m_storeIconObject.SetActive(false);
                }
            }
        }

        #region Anim
        private string m_npcId;
        public string npcId
        {
            get { return m_npcId; }
            // Only a changed, non-empty id triggers a reload. Assigning null or empty stores the
            // value but keeps the current animation. StopAllCoroutines cancels any earlier load
            // still in progress.
            set
            {
                if (m_npcId != value)
                {
                    m_npcId = value;

                    if (!string.IsNullOrEmpty(this.npcId))
                    {
                        name = "PlacematNpc-" + this.npcId;
                        StopAllCoroutines();
                        StartCoroutine(LoadNpcAnimRoutine(m_npcId));
                    }
                }
            }
        }

        private IEnumerator LoadNpcAnimRoutine(string npcId)
        {
            // The previous animation is destroyed before the id is validated, so even a rejected
            // id leaves the NPC without a figure.
            if (m_animController != null)
            {
                Destroy(m_animController.gameObject);
                m_animController = null;
            }

            if (string.IsNullOrEmpty(npcId))
            {
                LogIt.Error("PlacematNpc", "LoadNpcAnim received a null or empty npcId");
                yield break;
            }
            
            // Stays false through the async load and the pop-in tween; every input handler checks
            // it, so the NPC cannot be picked up mid-load.
            m_isAnimLoaded = false;
            BasePlaceableData npcData;
            if (!m_smurfDatabase.TryGetBasePlaceableData(npcId, out npcData))
            {
                LogIt.Error(this, "null npcAnimationData");
                yield break;
            }

            var animResourceLoader = animLoader.GetAnimInstanceAsync(npcId, npcData.modelData);

            yield return animResourceLoader;

            m_animController = animResourceLoader.anim;
            
            if(m_animController == null)
            {
                LogIt.Error("PlacematNpc", "Failed to load anim for "+npcId);
                yield break;
            }

            m_animController.transform.SetParent(m_animParentBigSmallScaler.transform);
            m_animController.transform.localPosition = Vector3.zero;

            var sortingLayer = m_animController.GetComponent<global::SortingLayer>();
            if (sortingLayer != null)
            {
                sortingLayer.sortingLayerName = "BubbleQueueMiddle";
            }
            // Starts from an almost-zero scale and tweens to 1 over 0.33 s with an overshoot; the
            // loaded flag flips only when this tween completes.
            m_animController.transform.localScale = 0.00001f*Vector3.one;
            m_animController.transform.DOScale(1.0f, .33f).SetEase(Ease.OutBack).OnComplete(
                () =>
                {
                    m_isAnimLoaded = true;
                });
        }

        #endregion

        #region EventSystem callbacks to AnnounceDroppedOntoPlacemat
        /// <summary>
        /// Runs on every drag event, so Big, GrowRoutine and its NpcPickedUp event fire repeatedly
        /// while the drag lasts, not once.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            m_storeIconObject.SetActive(false);
            if (!pickUpEnabled || !m_isAnimLoaded || IsGettingStored)
            {
                return;
            }

            if (m_animController == null || m_animController.clickTarget == null || m_animController.clickTarget.canvas == null)
            {
                return;
            }
            
            isDragging = true;
            StopAllCoroutines();

            m_animParentBigSmallScaler.Big();
            GrowRoutine();

            var canvas = m_animController.clickTarget.canvas;
            // Adds the offset captured in OnBeginDrag so the figure keeps its grab point instead
            // of snapping its centre to the finger.
            Vector2 viewportPosition = (Vector2)canvas.worldCamera.ScreenToViewportPoint(eventData.position) + m_viewportOffset;
            Vector2 newCanvasPosition = ViewportToCanvas(viewportPosition, canvas);

            var scale = scalerParent.localScale;
            // The canvas position is divided by the parent's x scale to get a local anchored
            // position. With a 1000×800 canvas, viewport (0.75, 0.5) maps to (250, 0), and a
            // parent scale of 2 gives an anchored position of (125, 0). A zero scale falls back to
            // the unscaled value.
            if (scale.x != 0)
            {
                rectTransform.anchoredPosition = newCanvasPosition / scalerParent.localScale.x;
            }
            else
            {
                rectTransform.anchoredPosition = newCanvasPosition;
            }

            m_animController.SetSortingLayer("OnTop");
        }

        private void AnnouncePositionChanged()
        {
            if (PositionChanged != null)
            {
                PositionChanged(this);
            }
        }

        private void AnnounceDropped()
        {
            // Nothing is announced while the NPC is being stored, so no drop is reported for an
            // NPC on its way to the inventory.
            if (m_isGettingStored)
            {
                return;
            }

            m_animController.SetSortingLayer("Default");
            if(NpcDroppedOntoPlacemat != null)
            {
                NpcDroppedOntoPlacemat(npcId);
            }
		}

		/// <summary>
		/// Maps viewport coordinates (0..1) to coordinates centred on the canvas middle: viewport
		/// 0.5 becomes 0, and 0 or 1 become minus or plus half the canvas size.
		/// </summary>
		private static Vector2 ViewportToCanvas(Vector2 viewportPosition, Canvas parentCanvas)
		{
			var canvasScalerParent = parentCanvas.GetComponent<RectTransform>();
			Vector2 canvasPosition = new Vector2(
				viewportPosition.x * canvasScalerParent.sizeDelta.x - (canvasScalerParent.sizeDelta.x * 0.5f),
				viewportPosition.y * canvasScalerParent.sizeDelta.y - (canvasScalerParent.sizeDelta.y * 0.5f)
			);
			return canvasPosition;
		}

        /// <summary>
        /// Inverse of ViewportToCanvas; without a canvas the input is returned unchanged.
        /// </summary>
        private static Vector2 CanvasToViewport(Vector2 canvasPosition, Canvas parentCanvas)
        {
            if (parentCanvas == null)
            {
                return canvasPosition;
            }

            var canvasScalerParent = parentCanvas.GetComponent<RectTransform>();

            Vector2 viewPortPosition = new Vector2(
                canvasPosition.x / canvasScalerParent.sizeDelta.x + 0.5f, 
                canvasPosition.y / canvasScalerParent.sizeDelta.y + 0.5f);
            
            return viewPortPosition;
        }
        #endregion

        public void StoreNpc()
        {
            // Set first so that drag, pointer-up and drop handling all ignore this NPC from here
            // on.
            IsGettingStored = true;

            // The tab transform the NPC gets attracted to
            Transform anim1TransformRectTransform = null;

            NpcType npcType = m_smurfDatabase.GetNpcType(npcId);
            // Attract the NPC's to the special NPC 'tab' if the NPC is a special
            if (npcType == NpcType.DECORATION)
            {
                anim1TransformRectTransform =
                    FindObjectOfType<CollectionPanesController>().GetTransformOfDecorationsTab();
            }
            // Attract regular NPC's to the Lannodex tab
            else
            {
                anim1TransformRectTransform = 
                    FindObjectOfType<CollectionPanesController>().GetTransformOfSmurfsTab();
            }


            // Perform Jump
            if (anim1TransformRectTransform != null)
            {
                // Jumps to a point 0.95 world units right of the tab, with jump power 2 and a
                // single jump over 1.4 s.
                this.transform.DOJump(
                    anim1TransformRectTransform.position + new Vector3(0.95f, 0f, 0f),
                    2f, 1, 1.4f, false).SetEase(Ease.InQuart);
            }

            m_animController.SetSortingLayer("OnTop");

            // Grow the NPC
            var growShrinkSeq = DOTween.Sequence();
            growShrinkSeq.Append(
                this.transform.DOScale(2f, 0.8f)
            );
            growShrinkSeq.Append(
                this.transform.DOScale(0.0f, 0.7f)
                    .SetEase(Ease.InQuart)
                    .OnComplete(() =>
                    {
                        // Play a punch animation on the tab the NPC went to
                        if (anim1TransformRectTransform != null)
                        {
                            anim1TransformRectTransform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f, 5, 1);
                        }

                        // Play sound effect
                        if (m_npcStoredAudioClip)
                        {
                            AudioManager.instance.PlaySoundEffect(m_npcStoredAudioClip);
                        }

                        // Update the data to reflect that the NPC was stored
                        placemat.SetNpcLocationInData(
                            this.npcId, 
                            CollectionScreenLocations.INVENTORY.ToString(),
                            VectorHelper.GetNonZeroVector2()
                        );
        
                    })
            );

            // Play the growShrinkSeq
            growShrinkSeq.Play();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // While pickup is disabled or loading, a press instead consumes any pending
            // mission-giver callback and returns the figure to small scale.
            if (!pickUpEnabled || !m_isAnimLoaded)
            {
                if (runOnMissionGiverClick != null)
                {
                    var onClick = runOnMissionGiverClick;
                    runOnMissionGiverClick = null;
                    onClick();
                }
                m_animParentBigSmallScaler.Small();
                return;
            }

            // Record the time that the player ends their tap on this NPC
            // so that we know that the player tapped the NPC instead of
            // just pressing down on it for a long time
            m_tapEndTime = Time.time + tapTime;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!pickUpEnabled || !m_isAnimLoaded || IsGettingStored)
            {
                return;
            }

            // A drag release only records the frame. A tap must avoid a drag, end before the
            // deadline, find the store icon hidden and have exactly one touch on screen.
            if (this.isDragging)
            {
                m_frameReleasedDrag = Time.frameCount;
            }
            else if (!eventData.dragging && Time.time < m_tapEndTime && !m_storeIconObject.activeSelf)
            {
                // Ignore tapping on the NPC if a second finger is pressed on the screen - this is to prevent
                // accidentally storing NPC's when trying to collect coins
                if (Input.touchCount != 1)
                {
                    return;
                }

                // Collect any potential gifts
                if (m_giftPlacement.childCount > 0)
                {
                    // Tapping also triggers the coin bag placed under the gift transform, but only
                    // when it holds coins.
                    var coinBag = m_giftPlacement.GetComponentInChildren<CoinBag>();
                    if (coinBag != null && coinBag.coinCount > 0)
                    {
                        coinBag.CallTapEvent();
                    }
                }

                m_storeIconObject.SetActive(true);

                // play button pulse		    
                m_storeButton.transform.localScale = Vector3.zero;
                // The store button pops in from zero to full scale over 0.4 s.
                m_storeButton.transform.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack);
            }

            isDragging = false;
            StopAllCoroutines();
            // Runs for taps as well as drags, so PositionChanged and NpcDroppedOntoPlacemat are
            // raised after every accepted release.
            ShrinkRoutine();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Prevent accidentially dragging NPC's when loading screen is up
            if(LoadingScreen.isLoading)
            {
                return;
            }

            if (!m_isAnimLoaded)
            {
                return;
            }

            if (!pickUpEnabled || IsGettingStored)
            {
                return;
            }

            if (scalerParent == null)
            {
                LogIt.Error(this, "null scalerParent");
                return;
            }
            if (rectTransform == null)
            {
                LogIt.Error(this, "null rectTransform");
                return;
            }
            if (m_animController == null || m_animController.clickTarget == null)
            {
                LogIt.Error(this, "missing clickTarget");
                return;
            }
            if (m_animController.clickTarget.canvas == null || m_animController.clickTarget.canvas.worldCamera == null)
            {
                LogIt.Error(this, "missing canvas or camera");
                return;
            }
            if (eventData == null)
            {
                LogIt.Error(this, "null eventData");
                return;
            }

            // Converts the NPC's current position to viewport space (scaled back by the parent's x
            // scale). The difference from the pointer is kept as an offset: an NPC at viewport
            // 0.75 grabbed at 0.7 gives an offset of +0.05.
            var canvasLandmark = CanvasToViewport(scalerParent.localScale.x * rectTransform.anchoredPosition, m_animController.clickTarget.canvas);
            Vector2 screenPoint = m_animController.clickTarget.canvas.worldCamera.ScreenToViewportPoint(eventData.position);
            m_viewportOffset = canvasLandmark - screenPoint;

            
        }
        
        /// <summary>
        /// Eases the scale over totalTime with a quadratic ease-out, then waits one more frame and
        /// snaps to the exact target, so rounding leaves no residue.
        /// </summary>
        private IEnumerator ScaleRoutine(Transform toScale, Vector3 targetScale, float totalTime)
        {
            Vector3 startScale = toScale.localScale;
            float elapsedTime = 0;

            while (elapsedTime < totalTime)
            {
                elapsedTime += Time.deltaTime;
                float lerpValue = Interpolate.EaseOutQuad(0, 1, elapsedTime, totalTime);
                toScale.localScale = Vector3.Lerp(startScale, targetScale, lerpValue);
                yield return null;
            }

            yield return null;

            toScale.localScale = targetScale;
        }

        private int m_frameReleasedDrag;

        /// <summary>
        /// Not a coroutine despite its name: it raises NpcPickedUp, marks the animation as picked
        /// up, shrinks the blob shadow to nothing over 0.33 s and hides the mission-giver bubble.
        /// </summary>
        private void GrowRoutine()
        {
            if(NpcPickedUp != null)
            {
                NpcPickedUp(npcId);
            }

            Vector3 newBlobShadowScale = Vector3.zero;
            m_animController.pickedUp = true;

            StartCoroutine(ScaleRoutine(m_blobShadow, newBlobShadowScale, 0.33f));

            if(isMissionGiver)
            {    
                m_missionGiverThoughtBubble.isOn= false;
            }
        }

        Vector3 m_originalAnimScale;
        Vector3 m_originalBlobScale;

        /// <summary>
        /// Restores the blob shadow to the scale captured in Awake over 0.25 s. It raises
        /// NpcDropStarted, then PositionChanged, then the dropped event, so listeners see the new
        /// position before the drop.
        /// </summary>
        private void ShrinkRoutine()
        {
            if (m_animController == null)
            {
                return;
            }

            if (NpcDropStarted != null)
            {
                NpcDropStarted(this);
            }

            Vector3 newBlobShadowScale = m_originalBlobScale;

            StartCoroutine(ScaleRoutine(m_blobShadow, newBlobShadowScale, 0.25f));

            if (m_animController == null)
            {
                LogIt.Error(this, npcId + "'s PlacematNpc has a null m_animController");
            }
            else
            {
                m_animController.pickedUp = false;
            }

            m_animParentBigSmallScaler.Small();
            AnnouncePositionChanged();
            AnnounceDropped();

            if (isMissionGiver)
            {
                m_missionGiverThoughtBubble.isOn = true;  
            }
        }

        /// <summary>
        /// Orders by anchored y, ascending: with this at y=50 and other at y=20 the result is 1, so
        /// this sorts after. A null other, or one with no RectTransform, always sorts before this.
        /// </summary>
        public int CompareTo(PlacematNpc other)
        {
            if (other == null || other.rectTransform == null)
            {
                return 1;
            }

            if (other.rectTransform.anchoredPosition.y == this.rectTransform.anchoredPosition.y)
            {
                return 0;
            }
            else if (other.rectTransform.anchoredPosition.y < this.rectTransform.anchoredPosition.y)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

		private CollectionNpcAnimationLoader animLoader;

        /// <summary>
        /// If the app is paused while the NPC is held, it is dropped immediately so it is not left
        /// enlarged in the picked-up state.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            if(paused)
            {
                if(m_animController != null && m_animController.pickedUp)
                {
                    ShrinkRoutine();
                }
            }
        }
    }
}
