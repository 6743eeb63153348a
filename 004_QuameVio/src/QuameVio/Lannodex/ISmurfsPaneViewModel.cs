/*
 * Contract for the smurfs collection pane. It exposes the item list, the most recently unlocked id
 * with a badge flag, and a PlayMaker FSM. It places a smurf at a world position by NPC id and
 * clears the recent unlock.
 */
using System.Collections.Generic;
using System.ComponentModel;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public interface ISmurfsPaneViewModel : IViewModel, INotifyPropertyChanged
	{
		List<SmurfsPaneViewModel.SmurfsItemData> SmurfsList { get; }
		string RecentlyUnlockedSmurfId { get; }
		bool ShouldBadge { get; }
		PlayMakerFSM CollectionFSM { get; }
		void PlaceSmurf(Vector3 position, string npcId);
		void InfoButtonClicked();
		void ClearRecent();
	}
}
