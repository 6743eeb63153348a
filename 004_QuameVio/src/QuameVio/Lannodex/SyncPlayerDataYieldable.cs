/*
 * Lets a coroutine yield until the save service reports that player data sync has finished, and
 * then read whether it succeeded.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SyncPlayerDataYieldable : CustomYieldInstruction
    {
        public SyncPlayerDataYieldable(SmurfsSaveService saveService)
        {
            // The sync starts when this object is constructed, not when it is first yielded.
            saveService.SyncPlayerData(delegate(bool isSuccessful)
            {
                this.isSuccessful = isSuccessful;
                isDone = true;
            });
        }

        public bool isDone { get; private set; }
        public bool isSuccessful { get; private set; }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }
    }
}
