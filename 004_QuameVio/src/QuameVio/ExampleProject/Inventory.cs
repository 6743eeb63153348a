using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// How many of each item the player holds; counts never go below zero.
	/// </summary>
	[Serializable]
	public class Inventory<T>
	{
		public Dictionary<T, int> quantities = new Dictionary<T, int>();

		/// <summary>
		/// Called after every Add and Remove.
		/// </summary>
		[JsonIgnore]
		[NonSerialized]
		public Action onInventoryUpdated;

		public int GetQuantity(T item)
		{
			int quantity;
			return quantities.TryGetValue(item, out quantity) ? quantity : 0;
		}

		public void Add(T item, int quantity)
		{
			quantities[item] = Math.Max(0, GetQuantity(item) + quantity);
			if (onInventoryUpdated != null)
			{
				onInventoryUpdated();
			}
		}

		public void Remove(T item, int quantity)
		{
			Add(item, -quantity);
		}
	}
}
