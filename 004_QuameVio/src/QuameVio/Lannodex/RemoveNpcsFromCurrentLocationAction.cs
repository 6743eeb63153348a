/*
 * Rearranges the placemat so that only the listed NPCs stand at the current location. Every
 * non-decoration NPC whose id is listed is moved to the location's center tile, and every unlisted
 * one is sent to INVENTORY. NPCs with an empty id and decorations are left untouched. The action
 * finishes in the same call.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class RemoveNpcsFromCurrentLocationAction : CollectionAction
    {
        public string[] npcsToShowArray;

        List<string> npcsToShow = new List<string>();

        public override void OnEnter()
        {
            base.OnEnter();

            // npcsToShowArray must not be null, because the List constructor throws on a null
            // collection. An empty array leaves every non-decoration NPC unlisted.
            npcsToShow = new List<string>(npcsToShowArray);

            int i = 0;
            foreach (NpcPlacematData npcPlacematData in PlacematViewModel.Model.Npcs)
            {
                if (!string.IsNullOrEmpty(npcPlacematData.npcId) &&
                    smurfDatabase.GetNpcType(npcPlacematData.npcId) != NpcType.DECORATION)
                {
                    // First pass: listed NPCs placed anywhere but INVENTORY move to the center
                    // tile, and unlisted ones at the current location go to INVENTORY keeping
                    // their tile.
                    if (npcPlacematData.location != "INVENTORY" &&
                        npcsToShow.Contains(npcPlacematData.npcId))
                    {
                        PlacematViewModel.SetNpcLocationInData(npcPlacematData.uniqueNpcId, PlacematViewModel.Model.LocationId, PlacematViewModel.GetCenterTile());
                    }
                    else if (npcPlacematData.location == PlacematViewModel.Model.LocationId &&
                             !npcsToShow.Contains(npcPlacematData.npcId))
                    {
                        PlacematViewModel.SetNpcLocationInData(npcPlacematData.uniqueNpcId, "INVENTORY", npcPlacematData.tilePosition);
                    }

                    // Second pass: listed NPCs in INVENTORY are brought to the center tile, and
                    // any unlisted NPC is set to INVENTORY at tile int2(0).
                    if (npcPlacematData.location == "INVENTORY" && npcsToShow.Contains(npcPlacematData.npcId))
                    {
                        PlacematViewModel.SetNpcLocationInData(npcPlacematData.uniqueNpcId, PlacematViewModel.Model.LocationId, PlacematViewModel.GetCenterTile());
                    }
                    else if (!npcsToShow.Contains(npcPlacematData.npcId))
                    {
                        PlacematViewModel.SetNpcLocationInData(npcPlacematData.uniqueNpcId, "INVENTORY", new int2(0));
                    }
                }

                i++;
            }

            Finish();
        }
    }
}
