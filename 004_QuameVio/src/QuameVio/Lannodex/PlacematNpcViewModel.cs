/*
 * Holds the observable state of one NPC on a placemat for a view to bind to. Almost every property
 * keeps its value in a private backing field and writes through BaseViewModel's SetProperty with a
 * property name string, so all changes pass through one shared path. TilePosition is the
 * exception: it has no field of its own and reads and writes the matching entry in the placemat
 * model's Npcs array, found by UniqueNpcId. Setting IsPickedUp to false also schedules
 * EarliestWalkTime, which ties dropping to walking.
 */
using System;
using DG.Tweening;
using QuameVio.Windowing;
using UnityEngine;
using JetBrains.Annotations;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// UniqueNpcId, NpcTypeId, ScalerParent and PickUpAndStorageEnabled have private setters and
	/// are fixed by the constructor. The remaining properties are set from outside.
	/// </summary>
	public class PlacematNpcViewModel : BaseViewModel, IPlacematNpcViewModel
	{
		[PublicAPI]
		public PlacematNpcViewModel(string uniqueNpcId, string npcTypeId, IPlacematModel placematModel, RectTransform scalerParent, bool pickUpAndStorageAllowed, CollectNpcAnimController animController = null)
		{
			ExistingAnimController = animController;
			NpcTypeId = npcTypeId;
			UniqueNpcId = uniqueNpcId;
			ScalerParent = scalerParent;
			PickUpAndStorageEnabled = pickUpAndStorageAllowed;
			m_placematModel = placematModel;
		}

		public bool PickUpAndStorageEnabled
		{
			get { return m_pickUpAndStorageBackingField; }
			
			private set
			{ SetProperty(ref m_pickUpAndStorageBackingField, value, "PickUpAndStorageEnabled"); }
		}

		/// <summary>
		/// Stored in its own field, separate from TilePosition, which lives in the model.
		/// </summary>
		public int2 TargetTilePosition
		{
			get { return m_targetTilePositionBackingField; }
			set { SetProperty(ref m_targetTilePositionBackingField, value, "TargetTilePosition");}
		}

		/// <summary>
		/// Looked up on every read rather than cached, so it follows the model's current Npcs
		/// array. The first entry whose uniqueNpcId equals UniqueNpcId wins.
		/// </summary>
		public int2 TilePosition
		{
			get
			{
				// A missing model or array is logged and answered with int2.zero, the same value
				// returned when no entry matches.
				if (m_placematModel == null || m_placematModel.Npcs == null)
				{
					LogIt.Error(this, "null m_placematModel or Npcs. Returning int2.zero for TilePosition");
					return int2.zero;
				}

				foreach (NpcPlacematData placematData in m_placematModel.Npcs)
				{
					if (placematData.uniqueNpcId == UniqueNpcId)
					{
						return placematData.tilePosition;
					}
				}

				LogIt.Error(this, "Could not find " + UniqueNpcId + ". Returning int2.zero for TilePosition");
				return int2.zero;
			}
			set
			{
				if (m_placematModel == null || m_placematModel.Npcs == null)
				{
					LogIt.Error(this, "null m_placematModel or Npcs. Cannot set TilePosition");
					return;
				}

				// An index loop is used because a foreach iteration variable is read-only and
				// cannot be passed by ref. Indexing the array hands SetProperty a reference to
				// tilePosition inside the model's own array element.
				for (int ctr = 0; ctr < m_placematModel.Npcs.Length; ctr++)
				{
					if (m_placematModel.Npcs[ctr].uniqueNpcId != UniqueNpcId)
					{
						continue;
					}

					// Only the first matching entry is written, and the return ends the search.
					// When nothing matches, the value is dropped and an error is logged.
					SetProperty(ref m_placematModel.Npcs[ctr].tilePosition, value, "TilePosition");
					return;
				}

				LogIt.Error(this, "Could not find " + UniqueNpcId + ". Could not set TilePosition");
			}
		}

		public CollectNpcAnimController ExistingAnimController
		{
			get { return m_existingAnimControllerBackingField; }
			set { SetProperty(ref m_existingAnimControllerBackingField, value, "ExistingAnimController"); }
		}

		public bool BlockedFromDropping
		{
			get { return m_blockedFromDroppingBackingField; }
			set { SetProperty(ref m_blockedFromDroppingBackingField, value, "BlockedFromDropped"); }
		}

		public bool NpcFinishedStorageAnimation
		{
			get { return m_npcFinishedStorageAnimation; }
			set { SetProperty(ref m_npcFinishedStorageAnimation, value, "NpcFinishedStorageAnimation"); }
		}

		public bool IsWalking
		{
			get { return m_isWalkingBackingField; }
			set { SetProperty(ref m_isWalkingBackingField, value, "IsWalking"); }
		}

		public Vector2 Direction
		{
			get { return m_directionBackingField; }
			set { SetProperty(ref m_directionBackingField, value, "Direction"); }
		}

		/// <summary>
		/// A point on the UnityEngine.Time.time clock, not a duration. IsPickedUp writes it when
		/// the NPC is put down.
		/// </summary>
		public float EarliestWalkTime
		{
			get { return m_earliestWalkTimeBackingField; }
			set { SetProperty(ref m_earliestWalkTimeBackingField, value, "EarliestWalkTime"); }
		}

		public bool ShouldNotWalk
		{
			get { return m_shouldNotWalkBackingField; }
			set { SetProperty(ref m_shouldNotWalkBackingField, value, "ShouldNotWalk"); }
		}

		public string DoAnimationName
		{
			get { return m_doAnimatioNameBackingField; }
			set { SetProperty(ref m_doAnimatioNameBackingField, value, "DoAnimationName"); }
		}

		public bool FtueFlag
		{
			get { return m_ftueFlagBackingField; }
			set { SetProperty(ref m_ftueFlagBackingField, value, "SetFtueFlag"); }
		}

		public string UniqueNpcId
		{
			get { return m_uniqueNpcIdBackingField; }
			private set { SetProperty(ref m_uniqueNpcIdBackingField, value, "NpcId"); }
		}

		public Vector2 PlacematLocalPosition
		{
			get { return m_placematLocalPositionBackingField; }
			set { SetProperty(ref m_placematLocalPositionBackingField, value, "PlacematPosition"); }
		}

		public string NpcTypeId
		{
			get { return m_npcTypeBackingField; }
			private set { SetProperty(ref m_npcTypeBackingField, value, "NpcTypeId"); }
		}

		public bool IsPickedUp
		{
			get { return m_isPickedUpBackingField; }
			set
			{
				// The code below runs whenever the stored flag ends up false, even if it was
				// already false, and pushes EarliestWalkTime forward.
				SetProperty(ref m_isPickedUpBackingField, value, "IsPickedUp");

				if (m_isPickedUpBackingField == false)
				{
					// With a fulfilled decoration request the wait is a fixed 0.45 s, so at
					// Time.time 10 the NPC may walk from 10.45. Otherwise Random.Range on floats
					// gives 1 to 5 seconds inclusive, placing the earliest time between 11 and 15.
					if (DecorationRequestComplete)
					{
						EarliestWalkTime = UnityEngine.Time.time + 0.45f;
					}
					else
					{
						EarliestWalkTime = UnityEngine.Time.time + UnityEngine.Random.Range(1.0f, 5.0f);
					}
				}
			}
		}

		public bool IsGettingStored
		{
			get { return m_isGettingStoredBackingField; }
			set { SetProperty(ref m_isGettingStoredBackingField, value, "IsGettingStored"); }
		}

		public bool TriggerDestroy
		{
			get { return m_triggerDestroyBackingField; }
			set { SetProperty(ref m_triggerDestroyBackingField, value, "TriggerDestroy"); }
		}

		public Action<CoinBag> RequestSpawnCoinBagAsync
		{
			get { return m_requestSpawnCoinBagAsyncBackingField; }
			set { SetProperty(ref m_requestSpawnCoinBagAsyncBackingField, value, "RequestSpawnCoinBagAsync"); }
		}

		public RectTransform ScalerParent
		{
			get { return m_scalerParentBackingField; }
			private set { SetProperty(ref m_scalerParentBackingField, value, "ScalerParent"); }
		}

		public string DecorationRequest
		{
			get { return m_decorationRequest; }
			set { SetProperty(ref m_decorationRequest, value, "IsRequestingDecoration"); }
		}

		/// <summary>
		/// Read by IsPickedUp to choose between the short fixed wait and the random one.
		/// </summary>
		public bool DecorationRequestComplete
		{
			get { return m_decorationRequestComplete; }
			set { SetProperty(ref m_decorationRequestComplete, value, "IsRequestDecorationFulfilled"); }
		}

		public bool IsInteractingWithDecor
		{
			get { return m_isInteractingWithDecor; }
			set { SetProperty(ref m_isInteractingWithDecor, value, "IsInteractingWithDecor"); }
		}

		public bool HasReachedDecor
		{
			get { return m_hasReachedDecor; }
			set { SetProperty(ref m_hasReachedDecor, value, "HasReachedDecor"); }
		}

		public bool HasFinishedInteractingWithDecor
		{
			get { return m_hasFinishedInteractingWithDecor; }

			set { SetProperty(ref m_hasFinishedInteractingWithDecor, value, "HasFinishedInteractingWithDecor"); }
		}

		public string InteractedByUniqueNpc
		{
			get { return m_interactedByUniqueNpc; }
			set { SetProperty(ref m_interactedByUniqueNpc, value, "InteractedByUniqueNpc"); }
		}

		public bool AddedToPlacemat
		{
			get { return m_addedToPlacemat; }
			set { SetProperty(ref m_addedToPlacemat, value, "AddedToPlacemat"); }
		}

		private bool m_pickUpAndStorageBackingField;
		private int2 m_targetTilePositionBackingField;
		private CollectNpcAnimController m_existingAnimControllerBackingField;
		private bool m_blockedFromDroppingBackingField;
		private bool m_npcFinishedStorageAnimation;
		private bool m_isWalkingBackingField;
		private Vector2 m_directionBackingField;
		private float m_earliestWalkTimeBackingField;
		private bool m_shouldNotWalkBackingField;
		private string m_doAnimatioNameBackingField;
		private bool m_ftueFlagBackingField;
		private string m_uniqueNpcIdBackingField;
		private Vector2 m_placematLocalPositionBackingField;
		private string m_npcTypeBackingField;
		private bool m_isPickedUpBackingField;
		private bool m_isGettingStoredBackingField;
		private bool m_triggerDestroyBackingField;
		private Action<CoinBag> m_requestSpawnCoinBagAsyncBackingField;
		private RectTransform m_scalerParentBackingField;
		private string m_decorationRequest;
		private bool m_decorationRequestComplete;
		private bool m_isInteractingWithDecor;
		private bool m_hasReachedDecor;
		private bool m_hasFinishedInteractingWithDecor;
		private string m_interactedByUniqueNpc;
		private bool m_addedToPlacemat;
		/// <summary>
		/// Not exposed and not routed through SetProperty. It is set once in the constructor, and
		/// all TilePosition reads and writes go through it.
		/// </summary>
		private IPlacematModel m_placematModel;
	}
}
