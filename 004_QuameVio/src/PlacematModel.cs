/*
 * Defines the serializable per-NPC record kept for the placemat (identifier, mat position, coin
 * fields and location) and a container holding an array of them. Equality compares every field.
 * The hash uses only the mat position, which still agrees with equality, since equal records share
 * a position. A static check reports whether any entry sits exactly at Vector2.zero.
 */
using System;
using UnityEngine;

[Serializable]
public struct NpcPlacematData : IEquatable<NpcPlacematData>
{
    public string npcId;
    public Vector2 matPosition;

    public bool canHasCoins;
    public int CoinsInBag;

    public bool HasCoinBag;

    public string location;

    /// <summary>
    /// Chains to the two-argument constructor first, which clears every field, and then overwrites
    /// the location with the supplied value.
    /// </summary>
    public NpcPlacematData(string npcId, bool canCoin, Vector2 matPosition, string location) : this(npcId, canCoin)
    {
        this.npcId = npcId;
        this.canHasCoins = canCoin;
        this.matPosition = matPosition;
        this.location = location;
    }

    public NpcPlacematData(string npcId, bool canCoin)
    {
        // Resets every field to its default, so CoinsInBag is 0 and HasCoinBag is false for every
        // record built here.
        this = new NpcPlacematData();
        this.npcId = npcId;
        this.canHasCoins = canCoin;
        this.location = "villageLocation"; 
    }

    public bool Equals(NpcPlacematData other)
    {
        return matPosition == other.matPosition && npcId == other.npcId && canHasCoins == other.canHasCoins && CoinsInBag == other.CoinsInBag && HasCoinBag == other.HasCoinBag && location == other.location;
    }

    public override int GetHashCode()
    {
        return matPosition.GetHashCode();
    }

    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("NpcID:").Append(npcId);
        sb.Append("Location:").Append(location);
		return sb.ToString();
    }

}

[Serializable]
public struct PlacematModel
{
    public NpcPlacematData[] npcs;

    /// <summary>
    /// Returns false when the array is null or empty; otherwise true as soon as one entry's
    /// position compares equal to Vector2.zero.
    /// </summary>
    public static bool ContainsVectorZeroPosition(PlacematModel model)
    {
        return ContainsVectorZeroPosition(model.npcs);
    }

    public static bool ContainsVectorZeroPosition(NpcPlacematData[] npcArray)
    {
        if (npcArray == null || npcArray.Length <= 0)
        {
            return false;
        }

        for (int i = 0; i < npcArray.Length; i++)
        {
            if (npcArray[i].matPosition == Vector2.zero)
            {
                return true;
            }
        }

        return false;
    }
}
