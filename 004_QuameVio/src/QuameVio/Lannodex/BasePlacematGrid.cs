using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The placemat's tile grid, laid out in the local space of NpcParentTransform and centred on its
	/// origin: tile (0, 0) is the bottom left one. A footprint of tileSize tiles starts at its tile
	/// position and grows right and up.
	/// </summary>
	public class BasePlacematGrid : MonoBehaviour
	{
		[SerializeField]
		private int2 m_gridSize = new int2(50, 30);

		[SerializeField]
		private Vector2 m_tileSize = new Vector2(40f, 40f);

		[SerializeField]
		private Transform m_npcParentTransform;

		public int2 GridSize { get { return m_gridSize; } }

		public Transform NpcParentTransform { get { return m_npcParentTransform; } }

		private Vector2 GridOrigin
		{
			get { return new Vector2(-0.5f * m_gridSize.x * m_tileSize.x, -0.5f * m_gridSize.y * m_tileSize.y); }
		}

		public int2 GetTilePosition(Vector3 worldPosition, int2 tileSize)
		{
			return GetTilePositionFromLocalPosition(NpcParentTransform.InverseTransformPoint(worldPosition), tileSize);
		}

		/// <summary>
		/// The tile position whose footprint centre lies nearest the local point.
		/// </summary>
		public int2 GetTilePositionFromLocalPosition(Vector2 localPosition, int2 tileSize)
		{
			Vector2 cells = (localPosition - GridOrigin) / m_tileSize;
			return new int2(Mathf.RoundToInt(cells.x - 0.5f * tileSize.x), Mathf.RoundToInt(cells.y - 0.5f * tileSize.y));
		}

		public Vector3 GetLocalCenterPositionFromTilePosition(int2 tilePosition, int2 tileSize)
		{
			return GridOrigin + new Vector2((tilePosition.x + 0.5f * tileSize.x) * m_tileSize.x, (tilePosition.y + 0.5f * tileSize.y) * m_tileSize.y);
		}

		public Vector3 GetWorldCenterPosition(int2 tilePosition, int2 tileSize)
		{
			return NpcParentTransform.TransformPoint(GetLocalCenterPositionFromTilePosition(tilePosition, tileSize));
		}

		/// <summary>
		/// Of all footprints that lie inside the grid and cover no blocked tile, the one nearest
		/// startTilePosition; null when none fits.
		/// </summary>
		public static int2? GetNearestVacantTilePosition(int2 startTilePosition, int2 tileSize, int2 gridSize, HashSet<int2> blockedTilePositions)
		{
			int2? nearest = null;
			int nearestDistance = int.MaxValue;
			for (int x = 0; x + tileSize.x <= gridSize.x; x++)
			{
				for (int y = 0; y + tileSize.y <= gridSize.y; y++)
				{
					int dx = x - startTilePosition.x;
					int dy = y - startTilePosition.y;
					int distance = dx * dx + dy * dy;
					if (distance < nearestDistance && IsFootprintFree(new int2(x, y), tileSize, blockedTilePositions))
					{
						nearest = new int2(x, y);
						nearestDistance = distance;
					}
				}
			}

			return nearest;
		}

		/// <summary>
		/// Refills the set with every tile covered by the NPCs at the model's location, except the
		/// one whose unique id is given.
		/// </summary>
		public static void FillBlockedTilePositions(ref HashSet<int2> blockedTilePositions, IPlacematModel model, string uniqueNpcIdToIgnore = null)
		{
			if (blockedTilePositions == null)
			{
				blockedTilePositions = new HashSet<int2>();
			}

			blockedTilePositions.Clear();
			if (model == null || model.Npcs == null)
			{
				return;
			}

			foreach (NpcPlacematData npc in model.Npcs)
			{
				BasePlaceableData data;
				if (npc.location != model.LocationId || npc.uniqueNpcId == uniqueNpcIdToIgnore || !SmurfDatabase.Instance.TryGetBasePlaceableData(npc.npcId, out data))
				{
					continue;
				}

				for (int x = 0; x < data.tileSize.x; x++)
				{
					for (int y = 0; y < data.tileSize.y; y++)
					{
						blockedTilePositions.Add(npc.tilePosition + new int2(x, y));
					}
				}
			}
		}

		private static bool IsFootprintFree(int2 tilePosition, int2 tileSize, HashSet<int2> blockedTilePositions)
		{
			for (int x = 0; x < tileSize.x; x++)
			{
				for (int y = 0; y < tileSize.y; y++)
				{
					if (blockedTilePositions.Contains(tilePosition + new int2(x, y)))
					{
						return false;
					}
				}
			}

			return true;
		}
	}
}
