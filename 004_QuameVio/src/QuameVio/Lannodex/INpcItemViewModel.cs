/*
 * View-model contract for one NPC or decoration item: its data, type, price, stored quantity and
 * unlock, seen or quest state, plus place and buy actions that take a screen position.
 */
using System.ComponentModel;
using UnityEngine;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
	public interface INpcItemViewModel : IViewModel, INotifyPropertyChanged
	{
		BasePlaceableData NpcData { get; }
		NpcType NpcType { get; }
		int NpcPrice { get; }
		bool IsStored { get; }
		bool IsUnlocked { get; }
		bool IsRecentlyUnlocked { get; }
		bool isBuyable { get; }
		bool IsSeenByPlayer { get; }
		bool IsQuestObject { get; }
		int QuantityStored { get; }

		void PlaceClicked(Vector3 position, string npcId);

		void BuyClicked(Vector3 toolTipPosition);
	}
}
