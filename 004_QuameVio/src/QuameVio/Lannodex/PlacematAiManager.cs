using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Walks the characters of a placemat. An idle character whose EarliestWalkTime has passed picks
	/// the nearest free tile to a random spot a few tiles away, or, once its decoration request is
	/// fulfilled, the nearest free tile beside that decoration, and walks there. On arrival its tile
	/// is stored and it idles for minIdleTime to maxIdleTime seconds. Decorations never walk.
	/// </summary>
	public class PlacematAiManager
	{
		private const int WanderRange = 4;

		private readonly PlacematViewModel m_placemat;
		private HashSet<int2> m_blockedTiles = new HashSet<int2>();

		public PlacematAiManager(PlacematViewModel placemat)
		{
			m_placemat = placemat;
		}

		/// <summary>
		/// One frame of walking; speed is in the placemat's local units per second.
		/// </summary>
		public void RunWalkingAiInData(bool walkingEnabled, OneToOneDictionary<string, IPlacematNpcViewModel> npcViewModels, float walkingSpeed, float minIdleTime, float maxIdleTime)
		{
			foreach (IPlacematNpcViewModel npc in npcViewModels.Values)
			{
				BasePlaceableData data;
				if (npc.IsPickedUp || npc.IsGettingStored || SmurfDatabase.Instance.GetNpcType(npc.NpcTypeId) != NpcType.SMURF
					|| !SmurfDatabase.Instance.TryGetBasePlaceableData(npc.NpcTypeId, out data))
				{
					continue;
				}

				if (!walkingEnabled || npc.ShouldNotWalk)
				{
					npc.IsWalking = false;
				}
				else if (npc.IsWalking)
				{
					Walk(npc, data.tileSize, walkingSpeed * Time.deltaTime, npcViewModels, minIdleTime, maxIdleTime);
				}
				else if (Time.time >= npc.EarliestWalkTime)
				{
					StartWalk(npc, data.tileSize, npcViewModels, minIdleTime, maxIdleTime);
				}
			}
		}

		private void StartWalk(IPlacematNpcViewModel npc, int2 tileSize, OneToOneDictionary<string, IPlacematNpcViewModel> npcViewModels, float minIdleTime, float maxIdleTime)
		{
			BasePlacematGrid.FillBlockedTilePositions(ref m_blockedTiles, m_placemat.Model, npc.UniqueNpcId);

			IPlacematNpcViewModel decoration = FindRequestedDecoration(npc, npcViewModels);
			int2 start;
			if (decoration != null)
			{
				BasePlaceableData decorationData;
				SmurfDatabase.Instance.TryGetBasePlaceableData(decoration.NpcTypeId, out decorationData);
				start = decoration.TilePosition + new int2(decorationData.tileSize.x, 0);
			}
			else
			{
				start = npc.TilePosition + new int2(Random.Range(-WanderRange, WanderRange + 1), Random.Range(-WanderRange, WanderRange + 1));
			}

			int2? target = BasePlacematGrid.GetNearestVacantTilePosition(start, tileSize, m_placemat.GridSize, m_blockedTiles);
			if (target == null || (target.Value == npc.TilePosition && decoration == null))
			{
				npc.EarliestWalkTime = Time.time + Random.Range(minIdleTime, maxIdleTime);
				return;
			}

			if (decoration != null)
			{
				decoration.InteractedByUniqueNpc = npc.UniqueNpcId;
				npc.IsInteractingWithDecor = true;
			}

			npc.TargetTilePosition = target.Value;
			npc.IsWalking = true;
		}

		private void Walk(IPlacematNpcViewModel npc, int2 tileSize, float step, OneToOneDictionary<string, IPlacematNpcViewModel> npcViewModels, float minIdleTime, float maxIdleTime)
		{
			Vector2 toTarget = (Vector2)m_placemat.GetLocalCenterPositionFromTilePosition(npc.TargetTilePosition, tileSize) - npc.PlacematLocalPosition;
			if (toTarget.magnitude > step)
			{
				npc.Direction = toTarget.normalized;
				npc.PlacematLocalPosition += toTarget.normalized * step;
				return;
			}

			npc.PlacematLocalPosition += toTarget;
			npc.IsWalking = false;
			// Another character may have settled on the target meanwhile; then a new one is chosen.
			if (!m_placemat.IsVacant(npc.TargetTilePosition, tileSize, npc.UniqueNpcId))
			{
				StartWalk(npc, tileSize, npcViewModels, minIdleTime, maxIdleTime);
				return;
			}

			npc.TilePosition = npc.TargetTilePosition;
			npc.EarliestWalkTime = Time.time + Random.Range(minIdleTime, maxIdleTime);
			if (npc.IsInteractingWithDecor)
			{
				foreach (IPlacematNpcViewModel decoration in npcViewModels.Values)
				{
					if (decoration.InteractedByUniqueNpc == npc.UniqueNpcId)
					{
						decoration.InteractedByUniqueNpc = null;
					}
				}

				npc.HasReachedDecor = true;
			}
		}

		/// <summary>
		/// The decoration on this placemat that fulfils the character's request, unless another
		/// character is already on its way to it.
		/// </summary>
		private static IPlacematNpcViewModel FindRequestedDecoration(IPlacematNpcViewModel npc, OneToOneDictionary<string, IPlacematNpcViewModel> npcViewModels)
		{
			if (npc.IsInteractingWithDecor || !npc.DecorationRequestComplete || string.IsNullOrEmpty(npc.DecorationRequest))
			{
				return null;
			}

			foreach (IPlacematNpcViewModel decoration in npcViewModels.Values)
			{
				if (decoration.NpcTypeId == npc.DecorationRequest && string.IsNullOrEmpty(decoration.InteractedByUniqueNpc))
				{
					return decoration;
				}
			}

			return null;
		}
	}
}
