using System;
using UnityEngine;

namespace QuameVio.Lannodex {
    /// <summary>
    /// A character entry; CanWalk marks whether it may move around.
    /// </summary>
    [Serializable]
    public class SmurfData : BasePlaceableData {
        public bool CanWalk;

        /// <summary>
        /// How the character is unlocked: BASEGAME by completing levels (requiredLevelNumberCompleted), SEASONALEVENT by an event.
        /// </summary>
        public enum SmurfUnlockType { BASEGAME, SEASONALEVENT }

        public SmurfUnlockType smurfUnlockType;
        public int requiredLevelNumberCompleted;
        public bool supressCoins;
        public string bubbleIconName;

        public NpcType npcType => NpcType.SMURF;
    }
}
