/*
 * Keeps a scrollable placemat of placed NPCs in step with a player data model: each NPC whose data
 * location matches the model's current location gets a view model keyed by its unique id, snapped
 * to a free spot on the tile grid. Assigning Model or LocationId, or moving an NPC in the data
 * through SetNpcLocationInData, removes view models for NPCs now elsewhere and creates missing
 * ones through CreateNpc. Each created view model reports drags, drops and storage through
 * PropertyChanged, which HandleNpcViewModelPropertyChanged routes to handlers that write tile
 * positions back into Model.Npcs. Every frame Update hands the view models to a PlacematAiManager
 * for walking. Several public helpers find view models by id to trigger animations, change
 * decoration requests or scroll the view.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using DG.Tweening;
using JetBrains.Annotations;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using System.Linq;

namespace QuameVio.Lannodex
{
	public class PlacematViewModel : BasePlacematGrid, IPlacematViewModel
	{
		/// <summary>
		/// Parent transform handed to every PlacematNpcViewModel that CreateNpc builds.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("scaler")]
		private RectTransform m_scaler;

		[SerializeField]
		private AudioClip m_npcDroppedSfx;

		[SerializeField]
		private ScrollRect m_scrollRect;

		[SerializeField]
		private bool m_walkingEnabled = true;
		
		[SerializeField]
		private float m_walkingSpeed = 150;
		
		[SerializeField]
		private float m_minIdleTime = 5;
		
		[SerializeField]
		private float m_maxIdleTime = 7;

		/// <summary>
		/// Count of NPCs whose storage animation has started but not finished; scrolling stays
		/// disabled while it is above zero.
		/// </summary>
		private int m_npcsGettingStored;
		/// <summary>
		/// Tiles found by the last EvaluateVisibleTiles call that lie inside the viewport band and
		/// are vacant; the list is reused and cleared on each call.
		/// </summary>
		private List<int2> m_visibleTiles = new List<int2>();

		/// <summary>
		/// World-space corners of the viewport band used by EvaluateVisibleTiles, set in OnEnable.
		/// </summary>
		private Vector3 m_viewportMin = Vector3.zero;
		private Vector3 m_viewportMax = Vector3.zero;
		private PlacematPlayerData m_tempPlacematModel;

		public List<int2> visibleTiles { get { return m_visibleTiles; } }

		private const string ThisName = "PlacematViewModel";

		private string m_locationIdBackingField;

		private IPlacematModel m_modelBackingField;

		public IPlacematModel Model
		{
			get { return m_modelBackingField; }
			// Needs Model non-null before any other setter or helper that reads Model.Npcs without
			// a check.
			set
			{
				// FillBlockedTilePositions reads Model, so the new model is installed for the
				// duration of the tile assignment and the old one is put back; SetProperty then
				// still sees a change and raises "Model".
				if (value != null)
				{
					IPlacematModel previousModel = m_modelBackingField;
					m_modelBackingField = value;
					UpdatePlayerDataToTileSpacesIfNeeded(value.PlayerData);
					m_modelBackingField = previousModel;
				}

				// Setting null still runs both sync steps below, which return early and leave
				// existing view models in place.
				SetProperty(ref m_modelBackingField, value, "Model");

				RemoveUnneededNpcViewModels();
				AddMissingNpcViewModels();

				OnPropertyChanged("NpcViewModels");
			}
		}

		/// <summary>
		/// Runs the walking behaviour over the view models each frame; built in Awake so it exists
		/// before the first Update.
		/// </summary>
		private PlacematAiManager m_aiManager;

		private void Awake()
		{
			m_aiManager = new PlacematAiManager(this);
		}

		private void OnEnable()
		{
			// The band is 20%–90% of the width and 20%–80% of the height at the near clip plane,
			// and is only recomputed when the component is re-enabled, so later camera moves are
			// not reflected.
			Camera cam = Camera.main;
			m_viewportMin = cam.ViewportToWorldPoint(new Vector3(0.2f, 0.2f, cam.nearClipPlane));
			m_viewportMax = cam.ViewportToWorldPoint(new Vector3(0.9f, 0.8f, cam.nearClipPlane));
		}

		/// <summary>
		/// Creates a view model for each NPC at the current location that lacks one; existing ones
		/// are left alone, so calling it repeatedly does not duplicate.
		/// </summary>
		public void AddMissingNpcViewModels()
		{
			if (Model == null)
			{
				return;
			}

			NpcPlacematData[] allPlacematData = Model.Npcs;
			string locationId = Model.LocationId;
			for (int index = 0; index < allPlacematData.Length; index++)
			{
				if (allPlacematData[index].location != locationId)
				{
					continue;
				}

				if (m_npcViewModels.ContainsKey(allPlacematData[index].uniqueNpcId) == false)
				{
					CreateNpc(allPlacematData[index]);
				}
			}
		}

		/// <summary>
		/// Scratch set of blocked tiles filled by CreateNpc; kept separate from m_cachedPositions,
		/// which IsVacant uses.
		/// </summary>
		private HashSet<int2> cachedPositions = new HashSet<int2>();

		/// <summary>
		/// One-time conversion of stored mat positions to tile positions, guarded by
		/// TileSpacesHaveBeenAssigned, so it runs only for data not yet converted.
		/// </summary>
		private void UpdatePlayerDataToTileSpacesIfNeeded(SmurfsPlayerData playerData)
		{
			if (playerData == null)
			{
				LogIt.Error(this, "UpdatePlayerDataToTileSpacesIfNeeded received a null playerData");
				return;
			}

			if (playerData.placematPositions.TileSpacesHaveBeenAssigned)
			{
				return;
			}

			// Leaving the flag unset here means the conversion is retried on the next model
			// assignment.
			if (playerData.placematPositions.npcs == null || playerData.placematPositions.npcs.Length <= 0)
			{
				LogIt.Warn(this, "UpdatePlayerDataToTilesSpacesIfNeeded could not find any npcs to update.");
				return;
			}

			// Built per NPC while leaving out that NPC's own id, so an NPC is never blocked by its
			// own footprint.
			HashSet<int2> blockedPositions = new HashSet<int2>();
			for (int npcIndex = 0; npcIndex < playerData.placematPositions.npcs.Length; npcIndex++)
			{
				NpcPlacematData npcPlacematData = playerData.placematPositions.npcs[npcIndex];
				string npcTypeId = npcPlacematData.npcId;
				BasePlaceableData sData;
				if (SmurfDatabase.Instance.TryGetBasePlaceableData(npcTypeId, out sData) == false)
				{
					LogIt.Error(this, "Cannot find sData for " + npcTypeId);
					continue;
				}

				Vector2 matPosition = npcPlacematData.matPosition;
				int2 tileSize = sData.tileSize;
				int2 tilePosition = GetTilePositionFromLocalPosition(matPosition, tileSize);

				blockedPositions.Clear();
				BasePlacematGrid.FillBlockedTilePositions(ref blockedPositions, Model, npcPlacematData.uniqueNpcId);

				int2? vacantPosition = GetNearestVacantTilePosition(tilePosition, tileSize, GridSize, blockedPositions);
				// Falls back to the raw converted tile when no vacant tile is found, so every NPC
				// still receives a position.
				npcPlacematData.tilePosition = vacantPosition ?? tilePosition;
				// NpcPlacematData is a value type, so the edited copy has to be written back into
				// the array to persist.
				playerData.placematPositions.npcs[npcIndex] = npcPlacematData;
			}

			playerData.placematPositions.TileSpacesHaveBeenAssigned = true;
		}
		/// <summary>
		/// Creates an Smurf (NPC) given the specifications
		/// </summary>
		/// <param name="npcPlacematData"></param>
		public void CreateNpc(NpcPlacematData npcPlacematData, CollectNpcAnimController npcAnimController = null)
		{
			// Checks the model, location and unique id, enforces the per-location cap, snaps the
			// NPC to the nearest vacant tile in Model, then creates or reuses its view model and
			// places it at the tile's centre.
			if (Model == null)
			{
				LogIt.Error(this, "CreateNpc experienced a null Model");
				return;
			}

			if (string.IsNullOrEmpty(Model.LocationId))
			{
				LogIt.Error(this, "Cannot CreateNpc for a null or empty LocationId");
				return;
			}

			if (npcPlacematData.location != Model.LocationId)
			{
				LogIt.Warn(this, "Not creating Npc " + npcPlacematData.ToString() + " because they are at location "+ npcPlacematData.location + " but the current location is "+ Model.LocationId);
				return;
			}

			string npcUniqueId = npcPlacematData.uniqueNpcId;

			if (string.IsNullOrEmpty(npcUniqueId))
			{
				LogIt.Error(this, "received a null or missing uniqueNpcId for npc type " + npcPlacematData.npcId);
				return;
			}

			// Counts every entry at this location, so creation is refused once more than 32 are
			// there.
			if (GetNpcsCountOnGrid() > 32)
			{
				LogIt.Warn(this, "Cannot create new npcs since we have reached limit on this location. So putting npc:" + npcPlacematData.uniqueNpcId + " back in inventory");
				// Changing the location to "INVENTORY" before SetNpcLocationInData re-runs
				// AddMissingNpcViewModels keeps this NPC from being retried, so the calls do not
				// recurse.
				SetNpcLocationInData(npcUniqueId, "INVENTORY", new int2(0));

				return;
			}


			BasePlaceableData sData;
			if (SmurfDatabase.Instance.TryGetBasePlaceableData(npcPlacematData.npcId, out sData) == false)
			{
				LogIt.Warn(this, "Could not find data for " + npcPlacematData.npcId+" in the SmurfDatabase.");
				return;
			}

			BasePlacematGrid.FillBlockedTilePositions(ref cachedPositions, Model, npcUniqueId);


			// Searches from the NPC's stored tile; a null result means no spot fits its footprint
			// anywhere on the grid.
			int2? position =GetNearestVacantTilePosition(npcPlacematData.tilePosition, sData.tileSize, GridSize, cachedPositions);

			if (position != null)
			{
				npcPlacematData.tilePosition = position.Value;
				// Model is updated before any view model work so later vacancy checks already see
				// the NPC on its new tile.
				SetTilePositionInModel(Model, npcUniqueId, position.Value);

				IPlacematNpcViewModel npcMvvm;
				if (m_npcViewModels.TryGetValue(npcUniqueId, out npcMvvm))
				{
					LogIt.Error(this, "Create NPC already had an IPlacematNpcViewModel for " + npcUniqueId + ". Why are we double creating?");

					// When a view model already exists, an incoming animation controller is
					// adopted if it has none, and destroyed otherwise so only one controller stays
					// alive per NPC.
					if (npcAnimController != null)
					{
						if (npcMvvm.ExistingAnimController != null)
						{
							Destroy(npcAnimController.gameObject);
						}
						else
						{
							npcMvvm.ExistingAnimController = npcAnimController;
						}
					}
				}
				else
				{
					npcMvvm = new PlacematNpcViewModel(npcUniqueId, npcPlacematData.npcId, Model, m_scaler, Model.PickUpAndStorageAllowed, npcAnimController);

					bool outcome = m_npcViewModels.TryAddKeyValue(npcPlacematData.uniqueNpcId, npcMvvm);
					if (outcome == false)
					{
						LogIt.Error(this, "Unable to add " + npcPlacematData.uniqueNpcId + ", " + npcMvvm + " to m_npcViewModels.");
					}
					else
					{
						// The subscription is made only when the add succeeds, so DestroyNpcMvvm
						// can always undo it by id.
						npcMvvm.PropertyChanged += HandleNpcViewModelPropertyChanged;
						string decorNpcId;
						// Copies any pending decoration request and its fulfilled state from the
						// request service onto the new view model.
						if (SmurfsRequestService.Instance.TryGetSmurfDecorRequest(npcMvvm.UniqueNpcId, out decorNpcId))
						{
							npcMvvm.DecorationRequest = decorNpcId;
							npcMvvm.DecorationRequestComplete = SmurfsRequestService.Instance.HasFulfilledSmurfDecorRequest(npcMvvm.UniqueNpcId);
						}
					}
				}


				// Converts the world centre of the footprint into the NPC parent's local space,
				// the space PlacematLocalPosition uses.
				Vector2 npcPosition = (Vector2)NpcParentTransform.InverseTransformPoint(GetWorldCenterPosition(npcPlacematData.tilePosition, sData.tileSize));

				npcMvvm.PlacematLocalPosition = npcPosition;
				OnPropertyChanged("NpcViewModels");
			}
			else
			{
				LogIt.Warn(this, "There was no position found on the grid. Put it back in inventory");

				SetNpcLocationInData(npcPlacematData.uniqueNpcId, "INVENTORY", new int2(0));
			}
		}


		/// <summary>
		/// Reports whether every tile of a footprint is free of NPCs at the current location,
		/// skipping uniqueNpcIdToIgnore. Example: a 2x1 footprint at (3,4) covers (3,4) and (4,4);
		/// a 1x1 NPC at (4,4) makes the result false.
		/// </summary>
		public bool IsVacant(int2 tilePosition, int2 tileSize, string uniqueNpcIdToIgnore = null)
		{
			// A missing model, NPC list or location counts as not vacant, so callers never drop or
			// place onto an unknown grid.
			if (Model == null)
			{
				LogIt.Warn(this, "IsVacant cannot find playerData.");
				return false;
			}

			NpcPlacematData[] placematData = Model.Npcs;
			if (placematData == null)
			{
				LogIt.Warn(this, "IsVacant cannot find npcData.");
				return false;
			}

			string currentLocation = Model.LocationId;
			if (string.IsNullOrEmpty(currentLocation))
			{
				LogIt.Error(this, "No currentLocation!");
				return false;
			}

			// Reused set holding the requested footprint, so each other NPC's tiles can be tested
			// against it by lookup.
			m_cachedPositions.Clear();

			for (int x = 0; x < tileSize.x; x++)
			{
				for (int y = 0; y < tileSize.y; y++)
				{
					m_cachedPositions.Add(tilePosition + new int2(x, y));
				}
			}


			for (int index = 0; index < placematData.Length; index++)
			{
				if (placematData[index].location != currentLocation)
				{
					continue;
				}
				if (placematData[index].uniqueNpcId == uniqueNpcIdToIgnore)
				{
					continue;
				}

				int2 searchPos = placematData[index].tilePosition;
				string searchTypeId = placematData[index].npcId;

				BasePlaceableData sData;
				// An NPC whose type data is missing is skipped and so cannot block anything.
				if (SmurfDatabase.Instance.TryGetBasePlaceableData(searchTypeId, out sData) == false)
				{
					LogIt.Error(this, "Cannot find SmurfData for npcType " + searchTypeId);
					continue;
				}

				for (int x = 0; x < sData.tileSize.x; x++)
				{
					for (int y = 0; y < sData.tileSize.y; y++)
					{
						int2 searchSpot = searchPos + new int2(x,y);
						if (m_cachedPositions.Contains(searchSpot))
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Dispatches view model notifications by property name; names that need no work are listed
		/// so that only unknown names are logged as errors.
		/// </summary>
		private void HandleNpcViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			IPlacematNpcViewModel placematNpcViewModel = sender as IPlacematNpcViewModel;
			if (placematNpcViewModel == null)
			{
				LogIt.Error(this, "Expected an IPlacematNpcViewModel");
				return;
			}

			switch (e.PropertyName)
			{
				case "IsPickedUp":
					NpcPickupAction(placematNpcViewModel);
					break;
				case "PlacematPosition":
					HandleNpcPlacematPositionChanged(placematNpcViewModel);
					break;
				case "IsGettingStored":
					// Scrolling is turned off while at least one NPC is being stored, and turned
					// back on in HandleNpcFinishedStorageAnimation.
					m_npcsGettingStored++;
					m_scrollRect.enabled = false;
					break;
				case "NpcFinishedStorageAnimation":
					HandleNpcFinishedStorageAnimation(placematNpcViewModel);
					break;
				case "IsRequestDecorationFulfilled":
				case "IsRequestingDecoration":
				case "RequestSpawnCoinBagAsync":
				case "IsWalking":
				case "Direction":
				case "EarliestWalkTime":
				case "PickUpEnabled":
				case "TriggerDestroy":
				case "ShouldNotWalk":
				case "DoAnimationName":
				case "SetFtueFlag":
				case "BlockedFromDropped":
				case "ExistingAnimController":
				case "TargetTilePosition":
				case "TilePosition":
				case "IsInteractingWithDecor":
				case "HasReachedDecor":
				case "InteractedByUniqueNpc":
				case "HasFinishedInteractingWithDecor":
				case "AddedToPlacemat":
					//No handlers needed
					break;
				default:
					LogIt.Error(this, "PropertyName " + e.PropertyName + " is not supported.");
					break;
			}
		}

		/// <summary>
		/// Moves the NPC to inventory in the data, which also removes its view model through
		/// RemoveUnneededNpcViewModels.
		/// </summary>
		private void HandleNpcFinishedStorageAnimation(IPlacematNpcViewModel npcViewModel)
		{
			SetNpcLocationInData(npcViewModel.UniqueNpcId, "INVENTORY", new int2(0, 0));

			// Returns at once when the view model is already gone, so the second removal is
			// harmless.
			DestroyNpcMvvm(npcViewModel.UniqueNpcId);

			m_npcsGettingStored--;
			// Using <= 0 rather than == 0 still re-enables scrolling if finish events outnumber
			// start events.
			if (m_npcsGettingStored <= 0)
			{
				m_scrollRect.enabled = true;
			}
		}

		/// <summary>
		/// While an NPC is dragged, flags it as blocked whenever its current footprint overlaps
		/// another NPC, so the view can show that a drop there will be refused.
		/// </summary>
		private void HandleNpcPlacematPositionChanged(IPlacematNpcViewModel npcViewModel)
		{
			if (npcViewModel.IsPickedUp)
			{
				BasePlaceableData sData;
				SmurfDatabase.Instance.TryGetBasePlaceableData(npcViewModel.NpcTypeId, out sData);

				int2 tileSize = sData.tileSize;
				int2 tilePosition = GetTilePositionFromLocalPosition(npcViewModel.PlacematLocalPosition, tileSize);
				npcViewModel.BlockedFromDropping = IsVacant(tilePosition, tileSize, npcViewModel.UniqueNpcId) == false;
			}
		}

		/// <summary>
		/// Runs on each IsPickedUp change: picking up stops walking for all NPCs, and dropping
		/// turns walking back on and snaps the NPC either to the tile under it or, if that is
		/// occupied, back to its tile stored in Model.
		/// </summary>
		private void NpcPickupAction(IPlacematNpcViewModel npcViewModel)
		{
			// This overwrites the inspector value of m_walkingEnabled, so after any pick-up or
			// drop the serialized setting no longer applies.
			m_walkingEnabled = npcViewModel == null ? true : !npcViewModel.IsPickedUp;
			
			if (npcViewModel == null ||npcViewModel.IsPickedUp)
			{
				return;
			}

			npcViewModel.BlockedFromDropping = false;

			BasePlaceableData sData;
			SmurfDatabase.Instance.TryGetBasePlaceableData(npcViewModel.NpcTypeId, out sData);

			int2 tileSize = sData.tileSize;
			int2 tilePosition = GetTilePositionFromLocalPosition(npcViewModel.PlacematLocalPosition, tileSize);

			LogIt.Garth(this, "Calculated tilePosition " + tilePosition+ " from PlacematPosition "+ npcViewModel.PlacematLocalPosition);

			if (IsVacant(tilePosition, tileSize, npcViewModel.UniqueNpcId))
			{
				SetTilePositionInModel(Model, npcViewModel.UniqueNpcId, tilePosition);
				npcViewModel.PlacematLocalPosition =(Vector2)NpcParentTransform.InverseTransformPoint(GetWorldCenterPosition(tilePosition, tileSize));

				if (npcViewModel.DecorationRequestComplete)
				{
					// float.MinValue puts the earliest walk time in the past, so an NPC whose
					// decoration request is complete may walk at once.
					npcViewModel.EarliestWalkTime = float.MinValue;
				}
			}
			else
			{

				// Model still holds the tile from before the drag, since only a successful drop
				// writes a new one.
				tilePosition = GetTilePositionFromModel(Model, npcViewModel.UniqueNpcId);
				
				Vector2 placematLocalPosition = (Vector2)NpcParentTransform.InverseTransformPoint(GetWorldCenterPosition(tilePosition, tileSize));
				LogIt.Garth(this, "Setting tile position to " + tilePosition + " and PlacematPosition to " + placematLocalPosition);

				npcViewModel.PlacematLocalPosition = placematLocalPosition;
			}


			if (m_npcDroppedSfx != null)
			{
				AudioManager.instance.PlaySoundEffect(m_npcDroppedSfx);
			}
		}

		/// <summary>
		/// Returns the stored tile of the first entry with this id, or int2.zero after logging when
		/// none matches.
		/// </summary>
		private int2 GetTilePositionFromModel(IPlacematModel model, string uniqueNpcId)
		{
			for (int index = 0; index < model.Npcs.Length; index++)
			{
				if (model.Npcs[index].uniqueNpcId != uniqueNpcId)
				{
					continue;
				}

				return model.Npcs[index].tilePosition;
			}

			LogIt.Error(this, "Could not find a tile position for " + uniqueNpcId);
			
			return int2.zero;
		}

		/// <summary>
		/// Writes into the array element in place; stops at the first matching id and does nothing
		/// when there is none.
		/// </summary>
		private void SetTilePositionInModel(IPlacematModel model, string uniqueNpcId, int2 tilePosition)
		{
			for (int index = 0; index < model.Npcs.Length; index++)
			{
				if (model.Npcs[index].uniqueNpcId != uniqueNpcId)
				{
					continue;
				}

				model.Npcs[index].tilePosition = tilePosition;

				break;
			}
		}

		/// <summary>
		/// Ends a view model: clears any decor interaction, unsubscribes, sets TriggerDestroy and
		/// removes it from m_npcViewModels.
		/// </summary>
		private void DestroyNpcMvvm(string npcUniqueId)
		{
			LogIt.Garth(this, "Destroying " + npcUniqueId);
			IPlacematNpcViewModel npcViewModel;
			if (m_npcViewModels.TryGetValue(npcUniqueId, out npcViewModel) == false)
			{
				return;
			}

			// Resetting the interaction and setting EarliestWalkTime to float.MinValue leaves no
			// half-finished decor interaction on the NPC as it leaves.
			if (npcViewModel.IsInteractingWithDecor)
			{
				npcViewModel.InteractedByUniqueNpc = null;
				npcViewModel.IsInteractingWithDecor = false;
				npcViewModel.HasReachedDecor = false;
				npcViewModel.EarliestWalkTime = float.MinValue;
				
			}

			// Unsubscribing before TriggerDestroy means this class handles no further
			// notifications from the NPC, including the destroy notification itself.
			npcViewModel.PropertyChanged -= HandleNpcViewModelPropertyChanged;

			npcViewModel.TriggerDestroy = true;

			bool outcome = m_npcViewModels.TryRemoveKey(npcViewModel.UniqueNpcId);
			if (outcome == false)
			{
				LogIt.Error(this, "Unable to find " + npcViewModel.UniqueNpcId);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged only when the value differs by object.Equals; for a reference
		/// type the same instance counts as unchanged and the call returns false.
		/// </summary>
		protected bool SetProperty<T>(ref T privateBackingField, T newValue, string propertyName = null)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				LogIt.Error(this, "missing propertyName");
				return false;
			}

			if (object.Equals(privateBackingField, newValue))
			{
				return false;
			}

			privateBackingField = newValue;
			OnPropertyChanged(propertyName);
			return true;
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				LogIt.Error(this, "missing propertyName");
				return;
			}

			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Walking is allowed only when m_walkingEnabled is set and InputLocker reports all input
		/// allowed, so locked input freezes every NPC.
		/// </summary>
		private void Update()
		{
			if (Model == null)
			{
				return;
			}

			string location = Model.LocationId;
			bool walkingEnabled = (m_walkingEnabled && InputLocker.AllInputAllowed);

			m_aiManager.RunWalkingAiInData(walkingEnabled, m_npcViewModels, m_walkingSpeed, m_minIdleTime, m_maxIdleTime);
			
			// Raised each frame so bound views refresh positions that the AI manager changed.
			OnPropertyChanged("NpcViewModels");

			if (Input.GetKeyDown(KeyCode.Quote))
			{
				DebugLogToConsole();
				TestTilePositionsAndLocalPositionCalculations();
			}
		}

		private void TestTilePositionsAndLocalPositionCalculations()
		{
		}

		private void DebugLogToConsole()
		{
		}

		/// <summary>
		/// Builds a new array from the dictionary values on each access, so callers that index it
		/// in a loop see a fresh copy every time.
		/// </summary>
		public IPlacematNpcViewModel[] NpcViewModels
		{
			get { return m_npcViewModels.Values.ToArray(); }
		}

		/// <summary>
		/// Needs a non-null Model; changing it re-syncs the view models to NPCs at the new
		/// location.
		/// </summary>
		public string LocationId
		{
			get { return Model.LocationId; }
			set
			{
				Model.LocationId = value;
				OnPropertyChanged("LocationId");
				RemoveUnneededNpcViewModels();
				AddMissingNpcViewModels();

				OnPropertyChanged("NpcViewModels");
			}
		}

		/// <summary>
		/// Finds view models whose NPC data now lists another location, then destroys them; a view
		/// model whose id has no data entry is kept.
		/// </summary>
		private void RemoveUnneededNpcViewModels()
		{
			if (Model == null)
			{
				LogIt.Warn(this, "Null Model");
				return;
			}

			m_uniqueIdsOfNpcViewModelsToRemove.Clear();
			string currentLocation = Model.LocationId;
			foreach (string uniqueNpcId  in m_npcViewModels.Keys)
			{
				foreach (NpcPlacematData t in Model.Npcs)
				{
					if (t.uniqueNpcId != uniqueNpcId)
					{
						continue;
					}

					if (t.location == currentLocation)
					{
						continue;
					}

					m_uniqueIdsOfNpcViewModelsToRemove.Add(uniqueNpcId);
					break;
				}
			}

			// Removal happens in a second pass so m_npcViewModels is not changed while its keys
			// are being enumerated.
			for (int index = 0; index < m_uniqueIdsOfNpcViewModelsToRemove.Count; index++)
			{
				DestroyNpcMvvm(m_uniqueIdsOfNpcViewModelsToRemove[index]);
			}
		}

		/// <summary>
		/// Updates the first matching entry's location and tile, then re-syncs view models and
		/// raises "NpcViewModels"; for "INVENTORY" the tile is forced to (0,0) whatever was passed.
		/// </summary>
		public void SetNpcLocationInData(string uniqueNpcId, string location, int2 tilePosition)
		{
			for (int index = 0; index < Model.Npcs.Length; index++)
			{
				if (Model.Npcs[index].uniqueNpcId != uniqueNpcId)
				{
					continue;
				}

				Model.Npcs[index].location = location;
				if (location == "INVENTORY")
				{
					tilePosition = new int2(0, 0);
				}
				Model.Npcs[index].tilePosition = tilePosition;

				RemoveUnneededNpcViewModels();
				AddMissingNpcViewModels();
				OnPropertyChanged("NpcViewModels");
				return;
			}

			LogIt.Error("PlacematPresenter", "Unable to find npcId " + uniqueNpcId);
		}

		/*
		 * Sets the isRefunded property
		 */
		public void SetNpcIsRefunded(string uniqueNpcId, bool isRefunded)
		{
			// Stops at the first matching id; an unknown id changes nothing and logs nothing.
			for (int index = 0; index < Model.Npcs.Length; index++)
			{
				if (Model.Npcs[index].uniqueNpcId != uniqueNpcId)
				{
					continue;
				}

				Model.Npcs[index].wasRefunded = isRefunded;

				return;
			}
		}
		/// <summary>
		/// Marks the decoration request complete on the first view model with this id; NPCs without
		/// a view model are not affected.
		/// </summary>
		public void SetNpcRequestFulfilled(string uniqueNpcId)
		{
			for (int index = 0; index < NpcViewModels.Length; index++)
			{
				if (NpcViewModels[index].UniqueNpcId == uniqueNpcId)
				{
					NpcViewModels[index].DecorationRequestComplete = true;
					break;
				}
			}
		}
		/// <summary>
		/// Clears off the DecorationRequest and RequestFulfilled flags
		/// </summary>
		/// <param name="uniqueNpcId"></param>
		public void SetNpcClearRequest(string uniqueNpcId)
		{
			// Unlike the neighbouring setters this does not stop at the first match, and it raises
			// "NpcViewModels" for each match.
			for (int index = 0; index < NpcViewModels.Length; index++)
			{
				if (NpcViewModels[index].UniqueNpcId == uniqueNpcId)
				{
					NpcViewModels[index].DecorationRequest = null;
					NpcViewModels[index].DecorationRequestComplete = false;
					OnPropertyChanged("NpcViewModels");
				}
			}
		}
		/// <summary>
		/// Updates the  DecorationRequest flag
		/// </summary>
		/// <param name="uniqueNpcId"></param>
		public void SetNpcRequestDecorationId(string uniqueNpcId, string decorNpcId)
		{
			for (int index = 0; index < NpcViewModels.Length; index++)
			{
				if (NpcViewModels[index].UniqueNpcId == uniqueNpcId)
				{
					NpcViewModels[index].DecorationRequest = decorNpcId;
					break;
				}
			}
		}

		/// <summary>
		/// Plays "Wave", stops walking and holds the NPC still until Time.time plus m_minIdleTime;
		/// for example, at time 100 with m_minIdleTime 5 it may walk again from 105.
		/// </summary>
		public void ForceWaveNpc(string uniqueNpcId)
		{
			for (int i = 0; i < NpcViewModels.Length; i++)
			{
				if (NpcViewModels[i].UniqueNpcId == uniqueNpcId)
				{
					NpcViewModels[i].ShouldNotWalk = true;
					NpcViewModels[i].DoAnimationName = "Wave";
					NpcViewModels[i].IsWalking = false;
					NpcViewModels[i].EarliestWalkTime = Time.time + m_minIdleTime;
					break;
				}
			}
		}

		/// <summary>
		/// Same as ForceWaveNpc but plays "Happy".
		/// </summary>
		public void ForceHappyNpc(string uniqueNpcId)
		{
			for (int i = 0; i < NpcViewModels.Length; i++)
			{
				if (NpcViewModels[i].UniqueNpcId == uniqueNpcId)
				{
					NpcViewModels[i].ShouldNotWalk = true;
					NpcViewModels[i].DoAnimationName = "Happy";
					NpcViewModels[i].IsWalking = false;
					NpcViewModels[i].EarliestWalkTime = Time.time + m_minIdleTime;
					break;
				}
			}
		}

		/// <summary>
		/// Sets FtueFlag and ShouldNotWalk together; FtueStartSmurfMovement clears both.
		/// </summary>
		public void FtueStopSmurfMovement(string uniqueNpcId)
		{
			for (int i = 0; i < NpcViewModels.Length; i++)
			{
				if (NpcViewModels[i].UniqueNpcId == uniqueNpcId)
				{
					NpcViewModels[i].FtueFlag = true;
					NpcViewModels[i].ShouldNotWalk = true;
					break;
				}
			}
		}

		public void FtueStartSmurfMovement(string uniqueNpcId)
		{
			for (int i = 0; i < NpcViewModels.Length; i++)
			{
				if (NpcViewModels[i].UniqueNpcId == uniqueNpcId)
				{
					NpcViewModels[i].FtueFlag = false;
					NpcViewModels[i].ShouldNotWalk = false;
					break;
				}
			}
		}

		/// <summary>
		/// Counts data entries at the current location, with or without view models; returns 0 when
		/// the model, its list or its location is missing.
		/// </summary>
		public int GetNpcsCountOnGrid()
		{
			if (Model == null || Model.Npcs == null || string.IsNullOrEmpty(Model.LocationId))
			{
				return 0;
			}

			int result = 0;
			foreach (NpcPlacematData placematData in Model.Npcs)
			{
				if (placematData.location == Model.LocationId)
				{
					result += 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Like GetNpcsCountOnGrid but counts only entries whose type from SmurfDatabase.GetNpcType
		/// is 0.
		/// </summary>
		public int GetSmurfsCountOnGrid()
		{
			if (Model == null || Model.Npcs == null || string.IsNullOrEmpty(Model.LocationId))
			{
				return 0;
			}

			int result = 0;
			foreach (NpcPlacematData placematData in Model.Npcs)
			{
				if (placematData.location == Model.LocationId && SmurfDatabase.Instance.GetNpcType(placematData.npcId) == 0)
				{
					result += 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null when no view model exists for the id.
		/// </summary>
		public IPlacematNpcViewModel GetUniqueNpc(string uniqueNpcId)
		{
			IPlacematNpcViewModel npcVM = null;
			m_npcViewModels.TryGetValue(uniqueNpcId, out npcVM);
			return npcVM;
		}

		public IPlacematNpcViewModel GetNpcOfType(string typeId)
		{
			IPlacematNpcViewModel npcVM = null;
			// Scans from the end, so among several view models of this type the last in array
			// order is returned.
			for (int i = NpcViewModels.Length - 1; i >= 0; i--)
			{
				if (NpcViewModels[i].NpcTypeId == typeId)
				{
					npcVM = NpcViewModels[i];
					break;
				}
			}

			return npcVM;
		}

		/// <summary>
		/// Keeps scanning after a match, so the last entry with this id wins; returns null when
		/// none matches.
		/// </summary>
		public NpcPlacematData? GetPlacematData(string uniqueNpcId)
		{
			NpcPlacematData? result = null;
			for (int index = 0; index < Model.Npcs.Length; index++)
			{
				if (Model.Npcs[index].uniqueNpcId.Equals(uniqueNpcId))
				{
					result = Model.Npcs[index];
				}
			}
			return result;
		}

		/// <summary>
		/// Scrolls horizontally by the target's distance from the viewport centre. Example: target
		/// at viewport x 0.7 with scroll position 0.5 gives offset 0.2 and a target of 0.7, clamped
		/// to 0–1 and tweened over one second.
		/// </summary>
		public void PanTo(Vector3 targetPosition)
		{
			Vector3 viewportTargetPercent = Camera.main.WorldToViewportPoint(targetPosition);
			float offset = viewportTargetPercent.x - 0.5f;
			float targetPercent = Mathf.Clamp01(m_scrollRect.horizontalNormalizedPosition + offset);
			m_scrollRect.DOHorizontalNormalizedPos(targetPercent, 1);
		}

		/// <summary>
		/// Matches on NpcTypeId, so the first view model of that type is centred. Example: content
		/// width 2000 and local x 500 give (500 + 1000) / 2000 = 0.75; local x -1000 maps to 0.
		/// </summary>
		public void CenterOnSmurf(string smurfNpcId)
		{
			IPlacematNpcViewModel[] npcVMs = NpcViewModels;
			for (int i = 0; i < npcVMs.Length; i++)
			{
				if (npcVMs[i].NpcTypeId == smurfNpcId)
				{
					float offsetMod = m_scrollRect.content.sizeDelta.x / 2;
					float targetPercent = (npcVMs[i].PlacematLocalPosition.x + offsetMod) / m_scrollRect.content.sizeDelta.x;
					targetPercent = Mathf.Clamp01(targetPercent);
					// Scrolling is disabled during the one-second tween so user drags cannot fight
					// it, and re-enabled in OnComplete.
					m_scrollRect.enabled = false;
					m_scrollRect.DOHorizontalNormalizedPos(targetPercent, 1).OnComplete(delegate ()
					{
						m_scrollRect.enabled = true;
					});
					break;
				}
			}
		}

		/// <summary>
		/// Same scroll as CenterOnSmurf but matches the view model's unique id.
		/// </summary>
		public void CenterOnDecoration(string uniqueNpcId)
		{
			IPlacematNpcViewModel[] npcVMs = NpcViewModels;
			for (int i = 0; i < npcVMs.Length; i++)
			{
				if (npcVMs[i].UniqueNpcId == uniqueNpcId)
				{
					float offsetMod = m_scrollRect.content.sizeDelta.x / 2;
					float targetPercent = (npcVMs[i].PlacematLocalPosition.x + offsetMod) / m_scrollRect.content.sizeDelta.x;
					targetPercent = Mathf.Clamp01(targetPercent);
					m_scrollRect.enabled = false;
					m_scrollRect.DOHorizontalNormalizedPos(targetPercent, 1).OnComplete(delegate ()
					{
						m_scrollRect.enabled = true;
					});
					break;
				}
			}
		}

		/// <summary>
		/// Reads the position of the NPC's animation controller; returns Vector2.zero when no view
		/// model has this id.
		/// </summary>
		public Vector2 GetNpcWorldPos(string npcId)
		{
			IPlacematNpcViewModel[] npcVMs = NpcViewModels;
			for (int i = 0; i < npcVMs.Length; i++)
			{
				if (npcVMs[i].UniqueNpcId == npcId)
				{
					return new Vector2(npcVMs[i].ExistingAnimController.transform.position.x, npcVMs[i].ExistingAnimController.transform.position.y);
				}
			}
			return Vector2.zero;
		}

		/// <summary>
		/// Collects every grid tile whose footprint centre falls strictly inside the viewport band
		/// from OnEnable and where IsVacant allows an NPC of npcSize.
		/// </summary>
		public void EvaluateVisibleTiles(int2 npcSize)
		{
			m_visibleTiles.Clear();

			for (int x = 0; x < GridSize.x; x++)
			{
				for (int y = 0; y < GridSize.y; y++)
				{
					int2 positionCheck = new int2(x, y);
					Vector3 tileCenter = GetWorldCenterPosition(positionCheck, npcSize);
					if (tileCenter.x > m_viewportMin.x &&
						tileCenter.x < m_viewportMax.x &&
						tileCenter.y > m_viewportMin.y &&
						tileCenter.y < m_viewportMax.y &&
						IsVacant(positionCheck, npcSize))
					{
						m_visibleTiles.Add(positionCheck);
					}
				}
			}
		}

		/// <summary>
		/// Uses integer division, so a 9x5 grid gives (4,2).
		/// </summary>
		public int2 GetCenterTile()
		{
			int2 centerTile = new int2();
			centerTile.x = GridSize.x / 2;
			centerTile.y = GridSize.y / 2;
			return centerTile;
		}

		#region Multi Npcs

		/// <summary>
		/// View models keyed by unique NPC id; this is the set that NpcViewModels, the AI manager
		/// and all lookups use.
		/// </summary>
		private readonly OneToOneDictionary<string, IPlacematNpcViewModel> m_npcViewModels = new OneToOneDictionary<string, IPlacematNpcViewModel>();

		/// <summary>
		/// Scratch list reused by RemoveUnneededNpcViewModels for its two-pass removal.
		/// </summary>
		private List<string> m_uniqueIdsOfNpcViewModelsToRemove = new List<string>();

		/// <summary>
		/// Scratch set reused by IsVacant for the footprint being tested.
		/// </summary>
		private readonly HashSet<int2> m_cachedPositions = new HashSet<int2>();

		#endregion
	}
}
