using System;
using UnityEngine;

namespace QuameVio.Lannodex {
    [Serializable]
    public struct NpcPlacematData : IEquatable<NpcPlacematData> {
        /// <summary>
        /// Could be the same as npcID if only one instance of this NPC id exists.
        /// Is a unique identifier for the instance of the NPC id.
        /// </summary>
        public string uniqueNpcId;
        
        /// <summary>
        /// The npc/smurf id of the NPC of this placemat instance.
        /// </summary>
        public string npcId;
        
        /// <summary>
        /// Left over from past code, no longer used as tilePosition is used to hold all position data now, instead of matPosition.
        /// </summary>
        [Obsolete("This is only needed when updating from a 1.10 or earlier build. TilePosition now saves positions between sessions instead. Placemat local position session data is now stored at PlacematViewModel.")]
        public Vector2 matPosition;
        
        /// <summary>
        /// The 7x5 village/habitat tile index position.
        /// </summary>
        public int2 tilePosition;
        
        /// <summary>
        /// "vineLocation" or "villageLocation"
        /// </summary>
        public string location;

        /// <summary>
        /// For future promos
        /// </summary>
        public bool wasPurchased;

        /// <summary>
        /// For future promos
        /// </summary>
        public bool wasRefunded;

        /// <summary>
        /// Coin bag state: whether this NPC may carry a bag, the coins in it, and whether it has one now.
        /// </summary>
        public bool canHasCoins;
        public int CoinsInBag;
        public bool HasCoinBag;

        /// <summary>
        /// Chains to the private constructor, which zeroes every field and sets the default
        /// location before these assignments overwrite it.
        /// </summary>
        public NpcPlacematData(string uniqueNpcId, string npcId, string location, int2 tilePosition, bool wasPurchased) : this(npcId) {
            this.uniqueNpcId = uniqueNpcId;
            this.npcId = npcId;
            this.tilePosition = tilePosition;
            this.location = location;
            this.wasPurchased = wasPurchased;
            this.wasRefunded = false;
        }

        NpcPlacematData(string npcId) {
            this = new NpcPlacematData();
            this.npcId = npcId;
            location = "villageLocation"; // Before TBB was implemented, this was the only location, so it is it's default value.
        }

        /// <summary>
        /// Equality compares tile, both ids and location, but not the purchase flags.
        /// </summary>
        public bool Equals(NpcPlacematData other) {
            return tilePosition == other.tilePosition && uniqueNpcId == other.uniqueNpcId && npcId == other.npcId && location == other.location;
        }

        public override int GetHashCode() {
            // The hash uses uniqueNpcId alone, which stays consistent with Equals; a null
            // uniqueNpcId throws here.
            return uniqueNpcId.GetHashCode();
        }

        public override string ToString() {
            System.Text.StringBuilder building = new System.Text.StringBuilder();
            building.Append("NpcID:").Append(npcId);
            building.Append(", Unique ID:").Append(uniqueNpcId);
            building.Append(", Location:").Append(location);
            return building.ToString();
        }
        
        /// <summary>
        /// Change the position vector of this data set without altering the original.
        /// </summary>
        public NpcPlacematData SetTilePosition(int2 int2) {
            // A struct copy, so the caller's value keeps its old tile position.
            NpcPlacematData copy = this;
            copy.tilePosition = int2;
            return copy;
        }

    }
}
