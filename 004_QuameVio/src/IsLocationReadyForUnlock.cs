using QuameVio.Lannodex;
using HutongGames.PlayMaker;
using System.Collections.Generic;
using QuameVio.Lannodex.Collection;

public class IsLocationReadyForUnlock : CollectionAction
{
	public FsmEvent yesEvent;
	public FsmEvent noEvent;

	private const string FirstLocationId = "villageLocation";

    public override void OnEnter()
    {
        // highestLevelCompletedIndex is zero-based, so this is the 1-based number of the next
        // level to play.
        var currentLevel = saveService.playerData.highestLevelCompletedIndex + 2;
        List<string> unlocked = saveService.playerData.UnlockedCollectionLocations;
        CollectionLocationData[] locations = CollectionLocationDatabase.Instance.GetAllLocations();
        int? nextRequiredLevel = null;
        string nextLocationIdToReachRequiredLevel = null;

        for(int i = 0; i < locations.Length; i++)
        {
            string locationId = locations[i].Id;

            // The first location is always treated as unlocked and is added to the save list here.
            // It never counts as ready.
            if(locationId == FirstLocationId)
            {
                if(!unlocked.Contains(locationId))
                {
                    unlocked.Add(locationId);
                }
                continue;
            }

            if(locations[i].RequiredLevelNumber > currentLevel)
            {
                // skip the locationas the level is not reached yet
                continue;
            }

            if(unlocked.Contains(locationId))
            {
                // skip location if already unlocked in save data
                continue;
            }

            // if we reach this, we know that this level is NOT in currentLevel
            // and has NOT been unlocked before.
            // now we get the location with the lowest level, excluding
            // the locations that are in save data, or the first location.
            if(!nextRequiredLevel.HasValue || locations[i].RequiredLevelNumber < nextRequiredLevel.Value)
            {
                nextRequiredLevel = locations[i].RequiredLevelNumber;
                nextLocationIdToReachRequiredLevel = locations[i].Id;
            }
        }

        // yesEvent fires when at least one reachable location is not yet in the unlocked list.
        FsmEvent fsmEventToFire = !string.IsNullOrEmpty(nextLocationIdToReachRequiredLevel)
            ? yesEvent
            : noEvent;

        Fsm.Event(fsmEventToFire);
    }

}
