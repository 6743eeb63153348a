/*
 * Places the first decoration rewarded by the location unlocked at the player's highest completed
 * level on the placemat at tile (20, 13). The action finishes 1.75 seconds later so the placement
 * can play out, and finishes at once when there is no such location or decoration.
 */
using System.Collections;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using UnityEngine;

[ActionCategory("Collection")]
public class RewardDecorationLocationFTUEAction : CollectionAction
{
    public override void OnEnter()
    {
        base.OnEnter();

        CollectionLocationDatabase locationDatabase = CollectionLocationDatabase.Instance;
        int levelIndex = saveService.playerData.highestLevelCompletedIndex;
        CollectionLocationData unlockedData;
        if (!locationDatabase.TryGetLocationUnlockedAtLevelIndex(levelIndex, out unlockedData))
        {
            Finish();
            return;
        }

        // A null id counts as empty, and blank entries are dropped: "a,,b" splits into ["a", "b"],
        // and only "a" is placed.
        string[] decorationsToPlace = (unlockedData.RewardedDecorationId ?? string.Empty).Split(new[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
        if (decorationsToPlace.Length == 0)
        {
            Finish();
            return;
        }

        PanesController.PlaceNpc(decorationsToPlace[0], new int2(20, 13));
        StartCoroutine(DelayFinish(1.75f));
    }

    IEnumerator DelayFinish(float delay)
    {
        yield return new WaitForSeconds(delay);
        Finish();
    }
}
