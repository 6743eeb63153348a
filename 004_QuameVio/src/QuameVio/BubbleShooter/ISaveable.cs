/*
 * Writes state to a dictionary of objects keyed by string and reads it back from one.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace QuameVio.BubbleShooter
{
    public interface ISaveable
    {
        [PublicAPI]
        Dictionary<string, object> GetSaveData();

        [PublicAPI]
        void Load(Dictionary<string, object> saveData);
    }
}
