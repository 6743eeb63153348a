/*
 * A PlayMaker action that, on entering, removes one of each starting booster listed in the level
 * configuration from the player's inventory. It saves once if anything was removed, then finishes.
 */
using HutongGames.PlayMaker;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class UsePrelevelBoosterInventoryAction : BubbleShooterAction
	{
		private SmurfsSaveService SaveService { get { return SmurfsSaveService.Instance; } }

		public override void OnEnter()
		{
			base.OnEnter();
			if (SaveService == null)
			{
				LogIt.Error(this, "null SaveService");
			}
			// Tracks removals so the save runs at most once, however many of the four types are
			// listed.
			bool saveIsDirty = false;
			if (LevelConfigHasStartingBooster(BoosterType.MoreBubbles))
			{
				SaveService.playerData.boosterInventory.Remove(BoosterType.MoreBubbles, 1);
				saveIsDirty = true;
			}
			if (LevelConfigHasStartingBooster(BoosterType.QueueExtend))
			{
				SaveService.playerData.boosterInventory.Remove(BoosterType.QueueExtend, 1);
				saveIsDirty = true;
			}
			if (LevelConfigHasStartingBooster(BoosterType.SuperFill))
			{
				SaveService.playerData.boosterInventory.Remove(BoosterType.SuperFill, 1);
				saveIsDirty = true;
			}
			if (LevelConfigHasStartingBooster(BoosterType.StarShower))
			{
				SaveService.playerData.boosterInventory.Remove(BoosterType.StarShower, 1);
				saveIsDirty = true;
			}
			if (saveIsDirty)
			{
				SaveService.Save(true);
			}
			Finish();
		}

		/// <summary>
		/// Reads the startBoosters set from the level configuration on each call and treats a
		/// missing set as no boosters.
		/// </summary>
		private bool LevelConfigHasStartingBooster(BoosterType boosterType)
		{
			string key = "startBoosters";
			var starterBoosters =QuameVio.BubbleShooter.BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>(key, null);
			if (starterBoosters == null)
			{
				return false;
			}
			return starterBoosters.Contains(boosterType);
		}
	}
}
