using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The characters and decorations the inventory panes list, in their order.
	/// </summary>
	public class CollectionNpcGraphicDatabase : ScriptableObject
	{
		public CollectionNpcGraphicData[] npcGraphicData = new CollectionNpcGraphicData[0];
	}
}
