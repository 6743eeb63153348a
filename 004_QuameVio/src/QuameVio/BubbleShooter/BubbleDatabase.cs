using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The bubble prefab for each bubble type id.
	/// </summary>
	[CreateAssetMenu]
	public class BubbleDatabase : ScriptableObject, IBubbleDatabase
	{
		[Serializable]
		public class BubbleTypePrefabPair
		{
			public int bubbleType;
			public GameObject prefab;
		}

		[SerializeField]
		private BubbleTypePrefabPair[] m_bubblePrefabs;

		private Dictionary<int, GameObject> m_prefabsByType;

		/// <summary>
		/// Null for a type the database does not hold.
		/// </summary>
		public GameObject GetBubblePrefab(int bubbleType)
		{
			if (m_prefabsByType == null)
			{
				m_prefabsByType = new Dictionary<int, GameObject>();
				foreach (BubbleTypePrefabPair pair in m_bubblePrefabs ?? new BubbleTypePrefabPair[0])
				{
					m_prefabsByType[pair.bubbleType] = pair.prefab;
				}
			}

			GameObject prefab;
			return m_prefabsByType.TryGetValue(bubbleType, out prefab) ? prefab : null;
		}
	}
}
