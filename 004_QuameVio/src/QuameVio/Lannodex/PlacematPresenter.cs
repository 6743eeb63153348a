/*
 * Shows the unlocked characters on a scrollable placemat for the current location and keeps their
 * saved positions in step with what is on screen. The Model property is the one source of
 * positions: it is the save service's placemat data, regenerated when empty, or a temporary model
 * that, once set, also stops every save here. Drag events from each PlacematNpc write clamped
 * positions into the model, and Update then pushes overlapping characters apart a little each
 * frame until nothing moves. RepositionNpcs redraws from the model: it creates missing characters,
 * sets depth from y, removes ones not at this location and restacks siblings. CenterRoutine
 * scrolls the view to bring one character into focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	public class PlacematPresenter : MonoBehaviour {
		[SerializeField]
		private PlacematView m_view;
		/// <summary>
		/// Read-only access to the serialized view; the view supplies the scroll rect, input
		/// module, pinch-zoom, NPC prefab and parent used below.
		/// </summary>
		private PlacematView view { get { return m_view; } }

		[SerializeField]
		private RectTransform scaler;

		/// <summary>
		/// Fetched lazily from the singleton on first use and then cached, so callers may run
		/// before the singleton is assigned as long as it exists by the time the property is read.
		/// </summary>
		private SmurfsSaveService m_saveService;
		private SmurfsSaveService saveService {
			get {
				if (m_saveService == null) {
					m_saveService = SmurfsSaveService.Instance;
				}

				return m_saveService;
			}
		}

		[SerializeField]
		private SmurfDatabase m_smurfDatabase;

		[SerializeField]
		private RectTransform m_rightBoundary;

		[SerializeField]
		private RectTransform m_leftBoundary;

		[SerializeField]
		private RectTransform m_topBoundary;

		[SerializeField]
		private RectTransform m_bottomBoundary;

		[SerializeField]
		private AudioClip m_sfxNpcPickedUp;

		[SerializeField]
		private AudioClip m_sfxNpcDropped;

		[SerializeField]
		private AudioClip m_thoughtBubbleSfx;

		/// <summary>
		/// While true, CenterRoutine keeps scrolling; PanTo sets it, and CenterRoutine or
		/// ReturnMissionGiverToPlacemat clear it.
		/// </summary>
		private bool panning = false;
		/// <summary>
		/// Set only by SetTempPlacematModel and never cleared in this class; once true, Model reads
		/// the temporary data, the Model setter is ignored, and no method here writes to the save
		/// service.
		/// </summary>
		private bool m_tempModelSet = false;

		public void UnmarkMissionGivers() {
			foreach (PlacematNpc placematNpc in m_placematNpcs.Values) {
				placematNpc.isMissionGiver = false;
			}
		}

		public event Action NpcPickedUp;
		public event Action<PlacematNpc> NpcDropped;

		[SerializeField]
		private float lerpConstant = 3f;

		private string m_currentLocationId = string.Empty;

		/// <summary>
		/// Characters currently instantiated on the placemat, keyed by npcId; it holds only those
		/// at CurrentLocationId and outside the inventory.
		/// </summary>
		private Dictionary <string,PlacematNpc> m_placematNpcs;
		/// <summary>
		/// Id of the character dropped or moved most recently; Update keeps it fixed while others
		/// move away from it, and it gets z of -5 while held.
		/// </summary>
		private string m_lastMovedNpcId;
		/// <summary>
		/// True from pick-up until drop; while true the held character is drawn as the last sibling
		/// with z of -5.
		/// </summary>
		private bool m_smurfPickedUp;
		/// <summary>
		/// Drives the spreading loop in Update; it stays true while any pass still moves a
		/// character.
		/// </summary>
		private bool m_repositioning;
		private PlacematNpc m_missionGiverNpc;
		private bool m_areNpcsInteractable = true;

		private PlacematPlayerData m_tempPlacematModel = new PlacematPlayerData ();

		private string m_lastClickedNpc = string.Empty;

		/// <summary>
		/// Horizontal and vertical semi-axes of the personal-space ellipse around each character,
		/// in anchored units.
		/// </summary>
		private const float rHor2 = 225f;
		private const float rVer2 = 165f;

		public string CurrentLocationId {
			get { return m_currentLocationId; }
			set { m_currentLocationId = value; }
		}


		/// <summary>
		/// The static PlacematNpc.placemat field is set here, so the most recently awakened
		/// presenter is the one every PlacematNpc refers to.
		/// </summary>
		private void Awake () {
			m_placematNpcs = new Dictionary<string, PlacematNpc>();
			PlacematNpc.placemat = this;
		}

		/// <summary>
		/// Subscribes to pinch-zoom so scroll dragging is turned off during a pinch, and restacks
		/// characters in case their order changed while disabled.
		/// </summary>
		private void OnEnable () {
			if (view != null && view.PinchToZoom != null) {
				view.PinchToZoom.Zooming += HandlePinchToZoomChange;
			}
			ReorderTransforms();
		}

		private void OnDisable () {
			if (view != null && view.PinchToZoom != null) {
				view.PinchToZoom.Zooming -= HandlePinchToZoomChange;
			}
			// Saves on disable unless a temporary model is in use, so the real save is never
			// overwritten with temporary data.
			if (saveService != null && !m_tempModelSet) {
				saveService.Save();
			}
		}

		private void HandlePinchToZoomChange (bool zooming) {
			if (zooming) {
				DisableScrollRectDragging();
			} else {
				AllowScrollRectDragging();
			}
		}

		public void AllowScrollRectDragging () {
			if (view == null) {
				return;
			}
			if (view.inputModule != null) {
				view.inputModule.enabled = true;
			}
			if (view.scrollRect != null) {
				view.scrollRect.enabled = true;
			}
		}

		public void DisableScrollRectDragging () {
			// The ScrollRect is given a synthetic end-drag before it is turned off, so a drag in
			// progress ends instead of being left open while the component is disabled.
			if (view.scrollRect.enabled) {
				PointerEventData pointerEventData = new PointerEventData(view.inputModule.GetComponent<UnityEngine.EventSystems.EventSystem>());
				pointerEventData.dragging = false;
				pointerEventData.eligibleForClick = false;

				view.scrollRect.OnEndDrag(pointerEventData);
			}

			view.scrollRect.enabled = false;
		}

		[Obsolete("Set IsMissionGiver in the NpcPlacementData in the PlacematModel instead.")]
		public void MarkAsHasGivenMission (string npcId) {
		}

		/// <summary>
		/// True only when the model has an entry with this npcId whose location equals the given
		/// location; it reads the model, so it also works for characters not on screen.
		/// </summary>
		public bool IsSmurfAvailableOnLocation (string npcId, string location) {
			PlacematPlayerData data = this.Model;
			if (data.npcs.Length == 0) {
				LogIt.Mukul("The count of npcs in the model are zero");
				return false;
			}
			for (int i = 0; i < Model.npcs.Length; i++) {
				if (Model.npcs [i].npcId == npcId) {
					if (Model.npcs [i].location == location) {
						return true;
					}
				}
			}
			LogIt.Mukul("Npc not found in the save data model:" + npcId);
			return false;
		}


		public int GetNpcCountFromCurrentLocation () {
			if(m_placematNpcs!=null){
				return m_placematNpcs.Count;
			}
			return 0;
		}


		/// <summary>
		/// Unlike IsSmurfAvailableOnLocation, this checks only the characters instantiated on the
		/// current placemat.
		/// </summary>
		public bool IsSmurfAvailableInCurrentLocation (string npcId) {
			if (m_placematNpcs == null || m_placematNpcs.Count == 0) {
				return false;

			}
			PlacematNpc placeMatNpc;
			if (m_placematNpcs.TryGetValue (npcId, out placeMatNpc)) {
				if (placeMatNpc != null) {
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}

		}

		internal void DisplayAsMissionGiver (string npcId, Action finish) {
		}

		internal void ReturnMissionGiverToPlacemat (string m_npcId) {

			// The npcId argument is not used; the stored mission giver reference is what gets
			// restored.
			if (m_missionGiverNpc == null || m_missionGiverNpc.transform == null || view == null) {
				return;
			}
			// Puts the mission giver back to normal: draggable again, default sorting layer, no
			// pending click callback, no god rays, scrim hidden, scrolling back on. Clearing
			// panning also ends any running CenterRoutine.
			m_missionGiverNpc.pickUpEnabled = true;
			m_missionGiverNpc.SetSortingLayer("Default");
			m_missionGiverNpc.RunOnNextMissionGiverClick(null);
			m_missionGiverNpc.GodRaysOn = false;
			view.missionGiverScrim.SetBool("PopOn", false);
			view.scrollRect.enabled = true;
			panning = false;
			view.PinchToZoom.UnforceZoom();
		}

		/// <summary>
		/// Blocks all input through InputLocker, then starts CenterRoutine; finish runs only if the
		/// character reaches the centre point or the scroll edges.
		/// </summary>
		public void PanTo (string npcId, Action finish) {
			if (string.IsNullOrEmpty(npcId)) {
				LogIt.Error("PlacematPresenter", "null or empty npcId");
				return;
			}

			PlacematNpc npc = null;
			if (m_placematNpcs.TryGetValue(npcId, out npc)) {
				panning = true;
				InputLocker.allowedInputs = InputLocker.Inputs.NONE;
				StartCoroutine(CenterRoutine(npc, finish));
			} else {
				LogIt.Error("PlacematPresenter", "Unable to find placematNpc for " + npcId);
				return;
			}
		}

		/// <summary>
		/// Scrolls until the npc sits at viewport (0.5, 0.35). An axis also counts as done when the
		/// scroll rect hits either end, since it cannot scroll further. The loop runs only while
		/// panning is true and ends once centred, calling finishedCallback once. Clearing
		/// panning, as in ReturnMissionGiverToPlacemat, also stops it.
		/// </summary>
		private IEnumerator CenterRoutine (PlacematNpc placematNpc, Action finishedCallback) {
			// Lerp(a, a + delta, t) moves the scroll position by delta times t, where delta is the
			// character's viewport offset from the target. The centred checks use the viewport
			// position read before this frame's scroll, and are tested only after the yield.
			Vector3 npcViewportPosition = Camera.main.WorldToViewportPoint(placematNpc.transform.position);

			float lerpFactor = 2.5f;

			bool centeredHorizontally = Mathf.Abs(npcViewportPosition.x - 0.5f) < 0.005f;
			bool centeredVertically = Mathf.Abs(npcViewportPosition.y - 0.35f) < 0.005f;
			while (panning) {
				npcViewportPosition = Camera.main.WorldToViewportPoint(placematNpc.transform.position);
				float delta = npcViewportPosition.x - 0.5f;

				view.scrollRect.horizontalNormalizedPosition = Mathf.Clamp(Mathf.Lerp(view.scrollRect.horizontalNormalizedPosition,
				                                                                     view.scrollRect.horizontalNormalizedPosition + delta, lerpFactor * Time.deltaTime), 0f, 1f);

				delta = npcViewportPosition.y - 0.35f;
				view.scrollRect.verticalNormalizedPosition = Mathf.Clamp(Mathf.Lerp(view.scrollRect.verticalNormalizedPosition,
				                                                                    view.scrollRect.verticalNormalizedPosition + delta, lerpFactor * Time.deltaTime), 0f, 1f);
				centeredHorizontally = Mathf.Abs(npcViewportPosition.x - 0.5f) < 0.005f || view.scrollRect.horizontalNormalizedPosition <= 0f ||
				view.scrollRect.horizontalNormalizedPosition >= 1f;
				centeredVertically = Mathf.Abs(npcViewportPosition.y - 0.35f) < 0.005f || view.scrollRect.verticalNormalizedPosition <= 0f ||
				view.scrollRect.verticalNormalizedPosition >= 1f;

				// The speed grows each frame and is capped: at 60 fps it is multiplied by about
				// 1.029 per frame, going from 2.5 to the cap of 6.25 in roughly 32 frames.
				lerpFactor = Mathf.Min(6.25f, lerpFactor * (1f + 1.75f * Time.deltaTime));
				yield return null;

				if (centeredHorizontally) {
					if (centeredVertically) {
						panning = false;
						if (finishedCallback != null) {
							finishedCallback();
						}
						yield break;
					}
				}
			}
		}

		public bool AreNPCsInteractable {
			get { return m_areNpcsInteractable; }
			set { m_areNpcsInteractable = value; }
		}

		public void UpdateCurrentLocation (string locationId) {
			CurrentLocationId = locationId;
		}

		/// <summary>
		/// Touch starts the spreading loop in Update and StopRepositioning ends it; neither one
		/// moves anything by itself.
		/// </summary>
		public void StopRepositioning () {
			m_repositioning = false;
		}

		public void Touch () {
			m_repositioning = true;
		}

		private void Update () {

			// Each frame runs one spreading pass over the model. Because of the || short-circuit,
			// once one MakeSpaceAroundNpcInData call reports movement the remaining calls in that
			// pass are skipped, and their characters are moved on later frames. The loop stops on
			// the first pass in which nothing moved.
			if (m_repositioning) {
				PlacematNpc movedNpc = null;
				if (!string.IsNullOrEmpty(m_lastMovedNpcId) && m_placematNpcs.TryGetValue(m_lastMovedNpcId, out movedNpc)) {
					bool isMoving = false;

					// First every other character is pushed away from the moved one; then each
					// other character pushes its neighbours, with the moved one held still so it
					// stays where it was dropped.
					isMoving = isMoving || MakeSpaceAroundNpcInData(m_lastMovedNpcId);

					foreach (PlacematNpc npcBeingMoved in m_placematNpcs.Values) {
						if (npcBeingMoved.npcId == m_lastMovedNpcId) {
							continue;
						}

						isMoving = isMoving || MakeSpaceAroundNpcInData(npcBeingMoved.npcId, m_lastMovedNpcId);
					}

					RepositionNpcs();
					m_repositioning = isMoving;
				} else if (m_repositioning) {
					bool isMoving = false;

					// With no known moved character, every character in turn acts as a centre that
					// pushes the others.
					foreach (string npcId in m_placematNpcs.Keys) {
						isMoving = isMoving || MakeSpaceAroundNpcInData(npcId);
					}

					RepositionNpcs();
					m_repositioning = isMoving;
				} else {
					m_repositioning = false;

					if (!m_tempModelSet) {
						saveService.playerData.placematPositions = this.Model;
						saveService.Save();
					}
				}
			}

		}

		/// <summary>
		/// If the saved placemat has no entries, a fresh set is built from the unlocked characters
		/// and written into player data, so reading Model can change save data.
		/// </summary>
		public PlacematPlayerData Model {
			get {
				if (m_tempModelSet) {
					if (m_tempPlacematModel.npcs == null) {
						LogIt.Error(this, "null m_tempPlacematModel.npcs");
					}
					return m_tempPlacematModel;
				}
				if (saveService == null || saveService.playerData == null) {
					LogIt.Error(this, "null playerData.");
					return new PlacematPlayerData();
				}

				if (saveService.playerData.placematPositions.npcs == null || saveService.playerData.placematPositions.npcs.Length <= 0) {
					LogIt.Error(this, "Unable to find PlacematPositions. Generating.");
					PlacematPlayerData tempModel = new PlacematPlayerData();
					tempModel.npcs = CreatePlacematModel();
					saveService.playerData.placematPositions = tempModel;
				}

				return saveService.playerData.placematPositions;
			}
			// Ignored while a temporary model is set. Otherwise the value becomes the saved
			// placemat data and the screen is redrawn from it at once.
			set {
				if (m_tempModelSet) {
					return;
				}
				ValidateModel(value);

				if (saveService == null || saveService.playerData == null) {
					LogIt.Error(this, "Cannot find playerData to set PlacematModel");
					return;
				}

				saveService.playerData.placematPositions = value;
				RepositionNpcs(saveService.playerData.placematPositions);
			}
		}

		/// <summary>
		/// Switches this presenter to the given data; from then on no placemat changes made here
		/// are saved.
		/// </summary>
		public void SetTempPlacematModel (PlacematPlayerData _placematModel) {
			if (_placematModel.npcs == null) {
				LogIt.Error(this, "null _placematModel.npcs");
			}
			m_tempPlacematModel = _placematModel;
			m_tempModelSet = true;
		}

		/// <summary>
		/// Builds one entry per unlocked id found in the database: location "villageLocation", a
		/// non-zero starting mat position, and coins allowed unless the character's data suppresses
		/// them. Returns an empty array when no entries can be built.
		/// </summary>
		private NpcPlacematData[] CreatePlacematModel () {

			HashSet <string> unlockedNpcIds = m_smurfDatabase.GetUnlockedNpcIds(saveService.playerData);

			if (unlockedNpcIds == null || unlockedNpcIds.Count <= 0) {
				LogIt.Error(this, "CreatePlacematModel could not GetUnlockedNpcIds");
				return new NpcPlacematData[] {};
			}

			List<NpcPlacematData> npcPlacematDatas = new List <NpcPlacematData>();

			foreach (string unlockedNpcId in unlockedNpcIds) {
				if (string.IsNullOrEmpty(unlockedNpcId)) {
					LogIt.Error(this, "Received a null or empty npcId");
					continue;
				}

				SmurfData unlockedNpcSmurfData;
				if (m_smurfDatabase.TryGetSmurfData(unlockedNpcId, out unlockedNpcSmurfData)) {
					Vector2 newMatPosition = VectorHelper.GetNonZeroVector2();
					NpcPlacematData npcPlacematData = new NpcPlacematData(unlockedNpcId, unlockedNpcId, "villageLocation", new int2(0), false) { canHasCoins = !unlockedNpcSmurfData.supressCoins, matPosition = newMatPosition };
					npcPlacematDatas.Add(npcPlacematData);
				} else {
					LogIt.Error(this, "Unable to find smurfData for " + unlockedNpcId);
				}
			}

			if (npcPlacematDatas.Count <= 0) {
				LogIt.Error(this, "Unable to generate placemat data.");
			}
			return npcPlacematDatas.ToArray();
		}

		/// <summary>
		/// Only logs empty ids; the model is accepted and used either way.
		/// </summary>
		private void ValidateModel (PlacematPlayerData m_model) {
			if (m_model.npcs != null) {
				for (int i = 0; i < m_model.npcs.Length; i++) {
					if (string.IsNullOrEmpty(m_model.npcs [i].npcId)) {
						LogIt.Error("PlacematPresenter", "Recieved null or empty npcId in the model");
					}
				}
			}
		}

		/// <summary>
		/// An empty or null npc list removes every character. Otherwise it repositions or creates
		/// each entry, sets depth on other placemat objects, removes characters not listed for this
		/// location, and restacks; removal runs after creation so new and stale characters are both
		/// handled in one pass.
		/// </summary>
		private void RepositionNpcs (PlacematPlayerData model) {
			if (model.npcs == null || model.npcs.Length <= 0) {
				RemoveAllNpcs();
				return;
			}
			for (int i = 0; i < model.npcs.Length; i++) {
				RepositionNpc(model.npcs [i]);
			}
			RepositionNonNPCs ();
			RemoveUnlistedNpcs(model);
			ReorderTransforms();
		}

		public void ReorderTransforms () {
			if (m_placematNpcs == null) {
				return;
			}

			// Sorting uses PlacematNpc's own comparison; index i is given sibling Count-(i+1), so
			// the first sorted character is drawn last, on top. With 3 characters, i=0 goes to
			// index 2 and i=2 to index 0.
			List<PlacematNpc> sortedPlacematNpcs = new List<PlacematNpc>(m_placematNpcs.Values);
			sortedPlacematNpcs.Sort();

			for (int i = 0; i < sortedPlacematNpcs.Count; i++) {
				sortedPlacematNpcs [i].rectTransform.SetSiblingIndex(sortedPlacematNpcs.Count - (i + 1));
				sortedPlacematNpcs [i].BroadcastMessage("NormalizeScale", SendMessageOptions.DontRequireReceiver);
			}

			// The held character is then moved to the last sibling so it draws above all others
			// while dragged.
			if (m_smurfPickedUp) {
				for (int i = 0; i < sortedPlacematNpcs.Count; i++) {
					if (sortedPlacematNpcs [i].npcId == m_lastMovedNpcId) {
						sortedPlacematNpcs [i].rectTransform.SetAsLastSibling();
						return;
					}
				}
				LogIt.Error("PlacematPresenter", "Could not find " + m_lastMovedNpcId + " to put as the last sibling");
			}
		}

		private void RemoveUnlistedNpcs (PlacematPlayerData model) {
			if (m_placematNpcs == null) {
				LogIt.Error(this, "null m_placematNpcs");
				return;
			}

			// Ids are gathered first and removed afterwards, because RemoveNpc changes the
			// dictionary and it cannot be changed while its Keys are being enumerated.
			List<string> unlistedNpcs = new List<string>();
			HashSet<string> listedNpcs = new HashSet<string>();
			for (int i = 0; i < model.npcs.Length; i++) {
				// An entry is kept only if its location is the current one and not the inventory;
				// any instantiated character without such an entry is removed too.
				if (model.npcs [i].location == CollectionScreenLocations.INVENTORY.ToString() ||
				    model.npcs [i].location != CurrentLocationId) {
					unlistedNpcs.Add(model.npcs [i].npcId);
				} else {
					listedNpcs.Add(model.npcs [i].npcId);
				}
			}
			foreach (string placematNpc in m_placematNpcs.Keys) {
				if (!listedNpcs.Contains(placematNpc)) {
					unlistedNpcs.Add(placematNpc);
				}
			}
			for (int i = 0; i < unlistedNpcs.Count; i++) {
				RemoveNpc(unlistedNpcs [i]);
			}
		}

		/// <summary>
		/// Event handlers are detached before the object is destroyed; an id not on the placemat is
		/// ignored.
		/// </summary>
		private void RemoveNpc (string npcId) {
			PlacematNpc npc = null;
			if (m_placematNpcs.TryGetValue(npcId, out npc)) {
				npc.PositionChanged -= HandleNpcPositionChanged;
				npc.NpcDroppedOntoPlacemat -= HandleNpcDropped;
				npc.NpcDropStarted -= HandleNpcDropStart;
				npc.NpcPickedUp -= HandleNpcPickedUp;
				Destroy(npc.gameObject);
				m_placematNpcs.Remove(npcId);
			}
		}

		public void RemoveAllNpcs () {
			List<PlacematNpc> placematNpcs = new List<PlacematNpc>(m_placematNpcs.Values);
			for (int i = placematNpcs.Count - 1; i >= 0; i--) {
				placematNpcs [i].PositionChanged -= HandleNpcPositionChanged;
				placematNpcs [i].NpcDroppedOntoPlacemat -= HandleNpcDropped;
				placematNpcs [i].NpcDropStarted -= HandleNpcDropStart;
				placematNpcs [i].NpcPickedUp -= HandleNpcPickedUp;
				Destroy(placematNpcs [i].gameObject);
			}
			m_placematNpcs.Clear();
		}

		/**
		 * Reposition NPC on screen according to their data.
		 * If they don't exist on the screen, create them.
		 */
		private void RepositionNpc (NpcPlacematData npcPlacematData) {
			if (m_placematNpcs == null) {
				LogIt.Error(this, "null m_placematNpcs");
				return;
			}
			string npcId = npcPlacematData.npcId;

			if (string.IsNullOrEmpty(npcId)) {
				LogIt.Error("PlacematPresenter", "Cannot reposition a null or empty npcId");
				return;
			}

			PlacematNpc placematNpc = null;
			if (m_placematNpcs.TryGetValue(npcId, out placematNpc)) {

				// A character that is being stored keeps its current transform and is not moved
				// from the model.
				if (placematNpc.IsGettingStored) {
					return;
				}

				// Determine z
				Vector3 anchoredPosition = npcPlacematData.matPosition;
				if (m_smurfPickedUp && npcId == m_lastMovedNpcId) {
					anchoredPosition.z = -5f;
				} else {
					// Depth follows height: y of 250 gives z of 0.5, so characters lower on the
					// mat get a smaller z. The held character instead gets a fixed z of -5.
					anchoredPosition.z = anchoredPosition.y / 500f;
				}

				// set position
				placematNpc.transform.localPosition = anchoredPosition;

			} else {
				// Characters missing from the placemat are created, except gift-box types, which
				// this method never instantiates.
				if (m_smurfDatabase.GetNpcType(npcPlacematData.npcId) != NpcType.GOLDENGIFTBOX) {
					CreateNewNpc(npcPlacematData);
				}
			}

		}

		/**
		 * Iterate through IPlacematRepositionable to determine z value based upon y value;
		 */
		private void RepositionNonNPCs () {
			// Gives other placemat children the same y/500 depth rule as characters, so they layer
			// with them consistently.
			IPlacematRepositionable[] childObjects = transform.GetComponentsInChildren<IPlacematRepositionable>();
			foreach (IPlacematRepositionable childObject in childObjects) {
				Vector3 anchoredPosition = childObject.transform.localPosition;
				anchoredPosition.z = anchoredPosition.y / 500f;
				childObject.transform.localPosition = anchoredPosition;
			}
		}
		
		public void RepositionNPCSet(List <string> npcSet) {
			StartCoroutine(RepositionNPCSetCO(npcSet));
		}

		/// <summary>
		/// Characters are settled one after another: each is marked as last moved, the spreading
		/// loop runs, and the coroutine waits until Update reports nothing moving before going on
		/// to the next.
		/// </summary>
		private IEnumerator RepositionNPCSetCO (List <string> npcSet) {
			for (int i = 0; i < npcSet.Count; i++) {
				// mark as last moved so that z is based on y
				m_lastMovedNpcId = npcSet[i];
				RepositionAfterPlacing (npcSet[i]);
				Touch ();
				while (m_repositioning) yield return null;
			}
		}

		private PlacematNpc CreateNewNpc (NpcPlacematData npcPlacematData) {
			// Entries in the inventory or at another location get no object. An entry with no
			// location is first given the current location in the model.
			if (npcPlacematData.location == CollectionScreenLocations.INVENTORY.ToString()) {
				return null;
			}
			if (string.IsNullOrEmpty(npcPlacematData.location)) {
				SetNpcLocationInData (npcPlacematData.npcId, CurrentLocationId, VectorHelper.GetNonZeroVector2 ());
			}
			if (npcPlacematData.location != CurrentLocationId) {
				return null;
			}
			// With more than 15 characters already shown, that is 16 or more, this one goes to the
			// inventory in the model instead of being shown.
			if (GetNpcCountFromCurrentLocation() > 15) {
				SetNpcLocationInData(npcPlacematData.npcId, CollectionScreenLocations.INVENTORY.ToString(), VectorHelper.GetNonZeroVector2());
				return null;
			}

			PlacematNpc newNpc = Instantiate<PlacematNpc>(view.placematNpcPrefab, view.npcsParent);
			newNpc.npcId = npcPlacematData.npcId;
			newNpc.transform.localScale = Vector3.one;
			newNpc.transform.localPosition = npcPlacematData.matPosition;

			// Removing each handler before adding it leaves exactly one subscription per event.
			newNpc.PositionChanged -= HandleNpcPositionChanged;
			newNpc.PositionChanged += HandleNpcPositionChanged;

			newNpc.NpcDroppedOntoPlacemat -= HandleNpcDropped;
			newNpc.NpcDroppedOntoPlacemat += HandleNpcDropped;

			newNpc.NpcDropStarted -= HandleNpcDropStart;
			newNpc.NpcDropStarted += HandleNpcDropStart;

			newNpc.NpcPickedUp -= HandleNpcPickedUp;
			newNpc.NpcPickedUp += HandleNpcPickedUp;

			newNpc.scalerParent = scaler;
			newNpc.isMissionGiver = false;
			// New characters follow the current interactable setting rather than always being
			// draggable.
			newNpc.pickUpEnabled = AreNPCsInteractable;
			m_placematNpcs.Add(npcPlacematData.npcId, newNpc);

			ReorderTransforms();

			return newNpc;
		}

		/// <summary>
		/// Finds the model entry by id. If it holds a coin bag, the tap event of that character's
		/// CoinBag is fired first. The new location and position are then stored and, when no
		/// temporary model is set, saved. Moving to the inventory also destroys the on-screen
		/// object.
		/// </summary>
		public void SetNpcLocationInData (string npcId, string location, Vector2 anchoredPosVector2) {
			PlacematNpc[] placematNpcs = GetPlacematNpcs();
			if (placematNpcs == null) {
				LogIt.Error(this, "null placematNpcs");
				return;
			}

			for (int i = 0; i < Model.npcs.Length; i++) {
				if (Model.npcs [i].npcId == npcId) {
					if (Model.npcs [i].HasCoinBag) {
						for (int j = 0; j < placematNpcs.Length; j++) {
							if (placematNpcs [j].npcId == npcId) {
								GameObject npcObject = placematNpcs [j].gameObject;
								if (npcObject == null) {
									LogIt.Error(this, "null npcObject for npcId " + npcId);
									continue;
								}
								CoinBag npcCoinBag = npcObject.GetComponentInChildren<CoinBag>();
								if (npcCoinBag == null) {
									LogIt.Error(this, "null npcCoinBag for npcId " + npcId);
									continue;
								}
								npcCoinBag.CallTapEvent();
							}
						}
					}
					Model.npcs [i].location = location;
					Model.npcs [i].matPosition = anchoredPosVector2;
					if (!m_tempModelSet) {
						saveService.playerData.placematPositions = this.Model;
						saveService.Save();
					}

					if (location == CollectionScreenLocations.INVENTORY.ToString()) {
						RemoveNpc(npcId);
					}

					return;
				}
			}
			LogIt.Error("PlacematPresenter", "Unable to find npcId " + npcId);
		}

		/**
		* Smurf has started being dragged
		*/
		private void HandleNpcPickedUp (string obj) {
			// The pick-up sound plays only if no character is already flagged as held. Spreading
			// stops so others do not move during the drag.
			if (!m_smurfPickedUp && m_sfxNpcPickedUp != null) {
				AudioManager.instance.PlaySoundEffect(m_sfxNpcPickedUp);
			}
			m_repositioning = false;
			m_smurfPickedUp = true;
			if (NpcPickedUp != null) {
				NpcPickedUp();
			}
		}

		/// <summary>
		/// Dropping restarts the spreading loop around the dropped character, which Update keeps
		/// fixed.
		/// </summary>
		private void HandleNpcDropped (string npcId) {

			m_lastMovedNpcId = npcId;
			m_smurfPickedUp = false;
			m_repositioning = true;
		}

		private void HandleNpcDropStart (PlacematNpc placematNpc) {
			// Plays the drop sound if a character was held and the pick-up sound otherwise, then
			// raises NpcDropped.
			if (m_smurfPickedUp) {
				if (m_sfxNpcDropped != null) {
					AudioManager.instance.PlaySoundEffect(m_sfxNpcDropped);
				}
			} else {
				if (m_sfxNpcPickedUp != null) {
					AudioManager.instance.PlaySoundEffect(m_sfxNpcPickedUp);
				}
			}

			if (NpcDropped != null) {
				NpcDropped(placematNpc);
			}
		}

		/// <summary>
		/// Each drag movement is written into the model and the whole placemat is redrawn, so the
		/// screen always reflects the model.
		/// </summary>
		private void HandleNpcPositionChanged (PlacematNpc movedNpc) {
			m_lastMovedNpcId = movedNpc.npcId;
			SetNpcPositionInData(movedNpc.npcId, movedNpc.rectTransform.anchoredPosition);
			RepositionNpcs();
		}

		/**
		 * Assumes bounds are aligned with the start model's start and end points
		 */
		private void SetNpcPositionInData (string npcId, Vector2 anchoredPosition) {
			for (int i = 0; i < Model.npcs.Length; i++) {
				if (Model.npcs [i].npcId == npcId) {
					// Clamped to the boundary markers before storing; a NaN result is replaced by
					// the origin rather than stored.
					anchoredPosition = ClampToPlacemat(anchoredPosition);
					if (VectorHelper.HasNaN(anchoredPosition)) {
						LogIt.Error("PlacematPresenter", "NaN in anchoredPosition");
						anchoredPosition = Vector2.zero;
					}
					Model.npcs [i].matPosition = anchoredPosition;
					return;
				}
			}
			LogIt.Error("PlacematPresenter", "Unable to find npcId " + npcId);
		}

		/// <summary>
		/// Each axis is limited to the range set by the anchored positions of the matching boundary
		/// RectTransforms.
		/// </summary>
		private Vector2 ClampToPlacemat (Vector2 anchoredPosition) {
			anchoredPosition.x = Mathf.Clamp(anchoredPosition.x,
			                                 m_leftBoundary.anchoredPosition.x,
			                                 m_rightBoundary.anchoredPosition.x);

			anchoredPosition.y = Mathf.Clamp(anchoredPosition.y,
			                                 m_bottomBoundary.anchoredPosition.y,
			                                 m_topBoundary.anchoredPosition.y);

			return anchoredPosition;
		}

		/**
		 * rootNpcId is the only npc that is guarenteed to not be moved (along with any stationaryNpc)
		 */
		private bool MakeSpaceAroundNpcInData (string rootNpcId, string stationaryNpcId = null) {
			// Finds the root's mat position; returns false with a warning if the root is not in
			// the model.
			bool isMoving = false;

			Vector2? rootNpcMatPositionCheck = null;
			for (int i = 0; i < Model.npcs.Length; i++) {
				if (Model.npcs [i].npcId == rootNpcId) {
					rootNpcMatPositionCheck = Model.npcs [i].matPosition;
					break;
				}
			}
			if (rootNpcMatPositionCheck == null) {
				string npcsLength = (Model.npcs == null) ? "null" : Model.npcs.Length.ToString();
				LogIt.Warn("PlacematPresenter", "Received null rootNpcMatPositionCheck for rootNpcId " + rootNpcId + " . Model.npcs.Length: " + npcsLength);
				return false;
			}

			Vector2 rootNpcMatPosition = (Vector2)rootNpcMatPositionCheck;

			// Skipped: the root itself, inventory entries and the stationary character. Only
			// entries inside the root's ellipse, where EllipseParameter is below 1, are moved.
			for (int i = 0; i < Model.npcs.Length; i++) {
				if (Model.npcs [i].npcId == rootNpcId) {
					continue;
				}
				if (Model.npcs [i].location == CollectionScreenLocations.INVENTORY.ToString()) {
					continue;
				}
				if (!string.IsNullOrEmpty(stationaryNpcId) && stationaryNpcId == Model.npcs [i].npcId) {
					continue;
				}
				Vector2 matPosition = Model.npcs [i].matPosition;
				float distanceToRoot = EllipseParameter(matPosition, rootNpcMatPosition);
				if (distanceToRoot < 1f) {

					// Get ellipse center
					Vector2 center = rootNpcMatPosition;

					// Calculate ellipse rotation angle
					Vector2 diff = Model.npcs [i].matPosition - center;
					if (diff == Vector2.zero) {
						LogIt.Error(this, "matPosition is exactly Vector2.zero");
						diff = VectorHelper.GetNonZeroVector2();
					}
					// Vector2.Angle returns an unsigned angle from 0 to 180 degrees; because cos
					// and sin are squared below, the sign does not matter.
					float ellipseRadAngle = Vector2.Angle(Vector2.right, diff);
					float ellipseAngle = ellipseRadAngle * Mathf.Deg2Rad;

					// Calculate X and Y radii
					float x = (Mathf.Cos(ellipseAngle) / rHor2);
					x *= x;
					float y = (Mathf.Sin(ellipseAngle) / rVer2);
					y *= y;
					float r = x + y;
					// This is the ellipse's radius in the direction of diff: 225 at angle 0 and
					// 165 at 90 degrees. The target lies 10% beyond it, for example 247.5 units
					// straight to the right.
					float ellipseMagnitude = Mathf.Sqrt(1f / r);

					// Get moved position
					Vector2 newMatPosition = center + 1.1f * ellipseMagnitude * diff.normalized;
					// The character moves only part of the way each frame: lerpConstant 3 at 60
					// fps covers about 5% of the gap per frame, which spreads the push over many
					// frames.
					Vector2 movedPosition = Vector2.Lerp(Model.npcs [i].matPosition, newMatPosition, lerpConstant * Time.deltaTime);
					movedPosition = ClampToPlacemat(movedPosition);

					// If the moved character ends within 0.1 of the root's height, it is nudged
					// 0.25 further away vertically, so its y, and with it its y/500 depth, stays
					// distinct from the root's.
					float dy = center.y - movedPosition.y;
					if (0 <= dy && dy < 0.1f) {
						movedPosition.y -= 0.25f;
					} else if (-0.1f <= dy && dy <= 0) {
						movedPosition.y += 0.25f;
					}

					// Update position
					float distanceMoved = (movedPosition - matPosition).sqrMagnitude;
					if (distanceMoved > 0.1f) {
						if (VectorHelper.HasNaN(movedPosition)) {
							LogIt.Error("PlacematPresenter", "NaN in newMatPosition");
							movedPosition = Vector2.zero;
						}
						Model.npcs [i].matPosition = movedPosition;
						isMoving = true;
					}
				}
			}
			return isMoving;
		}

		/// <summary>
		/// Returns 1 on the ellipse edge, less inside. For example, an offset of (100, 100) gives
		/// 10000/50625 plus 10000/27225, about 0.57, so that character is pushed.
		/// </summary>
		private float EllipseParameter (Vector2 testPoint, Vector2 center) {
			return ((testPoint.x - center.x) * (testPoint.x - center.x)) / (rHor2 * rHor2) + ((testPoint.y - center.y) * (testPoint.y - center.y)) / (rVer2 * rVer2);
		}

		public void RepositionNpcs () {
			RepositionNpcs(Model);
		}

		/// <summary>
		/// Starts spreading as a fresh drop would, with nothing flagged as held; placedNpcId is not
		/// used, so the caller must set the last moved id.
		/// </summary>
		public void RepositionAfterPlacing (string placedNpcId) {
			m_repositioning = true;
			m_smurfPickedUp = false;
			RepositionNpcs();
		}

		private void OnDestroy () {
			// Writes Model back into player data and saves, unless a temporary model is in use.
			if (saveService != null && !m_tempModelSet) {
				saveService.playerData.placematPositions = this.Model;
				saveService.Save();
			}
		}

		private void OnApplicationQuit () {
			if (saveService != null && !m_tempModelSet) {
				saveService.playerData.placematPositions = this.Model;
				saveService.Save();
			}
		}

		/// <summary>
		/// Returns null only when the dictionary was never created, that is before Awake; otherwise
		/// returns a new array of the shown characters.
		/// </summary>
		public PlacematNpc[] GetPlacematNpcs () {
			if (m_placematNpcs == null) {
				LogIt.Error(this, "null m_placematNpcs");
				return null;
			}
			return m_placematNpcs.Values.ToArray<PlacematNpc>();
		}
	}
}
