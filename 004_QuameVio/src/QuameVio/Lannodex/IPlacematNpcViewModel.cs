/*
 * State contract shared between a placemat NPC view and its logic, with change notification
 * through INotifyPropertyChanged. Of its 27 members, all but four are read-write, so either side
 * can set flags such as IsPickedUp, IsGettingStored or TriggerDestroy and the other side reacts.
 * The four read-only members are UniqueNpcId, NpcTypeId, ScalerParent and PickUpAndStorageEnabled.
 * Movement is held both as a free position (PlacematLocalPosition, Direction) and as grid cells.
 */
using System.ComponentModel;
using UnityEngine;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
	public interface IPlacematNpcViewModel : IViewModel, INotifyPropertyChanged
	{
		bool IsWalking { get; set; }
		Vector2 Direction { get; set; }
		bool ShouldNotWalk { get; set; }
		string DoAnimationName { get; set; }
		bool FtueFlag { get; set; }
		string UniqueNpcId { get; }
		float EarliestWalkTime { get; set; }
		Vector2 PlacematLocalPosition { get; set; }
		string NpcTypeId { get; }
		bool IsPickedUp { get; set; }
		bool IsGettingStored { get; set; }
		bool TriggerDestroy { get; set; } 
		/// <summary>
		/// Set to ask the view to spawn a coin bag on this character; the view hands the bag to the action.
		/// </summary>
		System.Action<CoinBag> RequestSpawnCoinBagAsync { get; set; }
		RectTransform ScalerParent { get; }
		CollectNpcAnimController ExistingAnimController { get; set; }
		bool BlockedFromDropping { get; set; }
		bool NpcFinishedStorageAnimation { get; set; }
		bool PickUpAndStorageEnabled { get; }
		/// <summary>
		/// The target cell and the current cell are separate properties, so they can differ while a
		/// move is under way.
		/// </summary>
		int2 TargetTilePosition { get; set; }
		int2 TilePosition { get; set; }
		string DecorationRequest { get; set; }
		bool DecorationRequestComplete { get; set; }
		/// <summary>
		/// These four flags and InteractedByUniqueNpc describe the steps of one decoration
		/// interaction as separate booleans, not as one state value.
		/// </summary>
		bool IsInteractingWithDecor { get; set; }
		bool HasReachedDecor { get; set; }
		bool HasFinishedInteractingWithDecor { get; set; }
		string InteractedByUniqueNpc { get; set; }
		bool AddedToPlacemat { get; set; }
	}
}
