using System;
using UnityEngine;

/// <summary>
/// One mission: the NPC who gives it, the NPC it unlocks, the localization id of its opening
/// blurb, and the items to collect (name and total).
/// </summary>
[Serializable]
public class MissionInfo {
	public string missionId;
	public string missionGiverSmurfId;
	public string unlocksSmurfId;
	public string missionStartBlurb;
	public ItemGoal[] itemGoals;
}

[Serializable]
public class MissionItemInfo {
	public string itemId;
	public string prettyNameSingular;
	public string prettyNamePlural;
}

/// <summary>
/// Value type; copies are independent snapshots of goal progress.
/// </summary>
[Serializable]
public struct ItemGoal : IEquatable<ItemGoal> {
	public string itemName;
	public int totalQuantity;
	public int currentQuantity;

	public ItemGoal(ItemGoal toClone) {
		itemName = toClone.itemName;
		totalQuantity = toClone.totalQuantity;
		currentQuantity = toClone.currentQuantity;
	}

	#region IEquatable<ItemGoal> implementation
	/// <summary>
	/// Hashes only the name, which stays consistent with Equals since equal goals share a name.
	/// </summary>
	public override int GetHashCode() {
		return itemName != null ? itemName.GetHashCode() : 0;
	}

	public bool Equals(ItemGoal other) {
		return this.itemName == other.itemName && this.totalQuantity == other.totalQuantity && this.currentQuantity == other.currentQuantity;
	}
	#endregion
}
