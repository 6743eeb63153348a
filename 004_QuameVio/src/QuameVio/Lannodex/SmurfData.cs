using System;
using UnityEngine;

namespace QuameVio.Lannodex {
    /// <summary>
    /// A character entry; CanWalk marks whether it may move around.
    /// </summary>
    [Serializable]
    public class SmurfData : BasePlaceableData {
        public bool CanWalk;
    }
}
