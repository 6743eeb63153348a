/*
 * Moves the listed NPCs to one given collection location, placing each at the placemat's center
 * tile. An empty locationId, or one not in the player's unlocked locations, only logs a warning
 * and finishes.
 */
using HutongGames.PlayMaker;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.Lannodex;

namespace QuameVio
{
    namespace Smurfs
    {
        [ActionCategory("Collection")]
        public class SetNPCLocationAction : CollectionAction
        {
            public string[] npcIds;
            public string locationId = string.Empty;

            public override void OnEnter()
            {
                base.OnEnter();

                if (string.IsNullOrEmpty(locationId) || !SmurfsSaveService.Instance.playerData.UnlockedCollectionLocations.Contains(locationId))
                {
                    LogIt.Warn(this, "Cant set location for npc. Either not unlocked location or empty location id");
                    Finish();
                    return;
                }

                // npcIds must not be null here, because the HashSet constructor throws on null.
                // Duplicate ids collapse into one, and every placemat entry whose npcId matches is
                // moved by its uniqueNpcId.
                HashSet<string> tempIds = new HashSet<string>(npcIds);
                foreach (NpcPlacematData npc in saveService.playerData.placematPositions.npcs)
                {
                    if (!tempIds.Contains(npc.npcId))
                    {
                        continue;
                    }

                    PlacematViewModel.SetNpcLocationInData(npc.uniqueNpcId, locationId, PlacematViewModel.GetCenterTile());
                }

                Finish();
            }
        }
    }
}
