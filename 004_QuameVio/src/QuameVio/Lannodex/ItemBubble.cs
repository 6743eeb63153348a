using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Bubble holding a collectible item; the item id is part of its save data.
	/// </summary>
	public class ItemBubble : BaseBubble
	{
		private const string itemIdKey = "itemId";

		[SerializeField]
		private GameObject m_artPrefab;

		public string itemId { get; set; }

		/// <summary>
		/// Reads the item id from a bubble's save data, or null when it has none.
		/// </summary>
		public static string GetItemId(Dictionary<string, object> bubbleData)
		{
			object id;
			return bubbleData != null && bubbleData.TryGetValue(itemIdKey, out id) && id != null ? id.ToString() : null;
		}

		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string, string> mapping = base.KeyAndPropertyNameMapping();
			mapping.Add(itemIdKey, nameof(itemId));
			return mapping;
		}

		public override void OnSpawn()
		{
			SetArt(m_artPrefab, artPlacement);
			itemId = null;
			base.OnSpawn();
		}
	}
}
