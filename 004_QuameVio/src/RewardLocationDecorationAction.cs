using System;
using System.Collections;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using Newtonsoft.Json.Utilities;
using QuameVio.Frameworks.Localization;
using UnityEngine;

[ActionCategory("Collection")]
public class RewardLocationDecorationAction : CollectionAction
{

    CinematicPopup m_cinematicPopup;
    string m_placeDecorationId;
    /// <summary>
    /// Tile table indexed by decoration position in the id list. It has three entries, so at most
    /// three decorations with found data can be placed, and the first tile is also where the
    /// dialogue places the first one.
    /// </summary>
    readonly static int2[] s_npcDecorPlacement = new[] { new int2(17, 13), new int2(25, 7), new int2(25, 25) };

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

        if (string.IsNullOrEmpty(unlockedData.RewardedDecorationId))
        {
            Finish();
            return;
        }
        if (SmurfsSaveService.Instance.playerData.RewardedDecorationLocations.Contains(unlockedData.Id))
        {
            Finish();
            return;
        }

        // In "gymLocation" no cinematic runs and the action finishes right away, while the delayed
        // reward coroutine is still pending.
        if (saveService.playerData.CurrentCollectionLocationId == "gymLocation")
        {
            StartCoroutine(DelayRerwardDecoration(0.5f, unlockedData.RewardedDecorationId, unlockedData.Id));
            PlacematViewModel.AddMissingNpcViewModels();
            Finish();
            return;
        }

        CinematicData cinematicData = cinematicDatabase.GetCinematicData("RewardLocationDecorationDialogue");

        // The first dialogue line receives the localized location name as its data.
        cinematicData.dialogueLines[0].data = new[] { Localization.GetText(unlockedData.NameLocalizationId) };

        m_cinematicPopup = popupService.GetPopup<CinematicPopup>("CinematicBottomPopup");
        m_cinematicPopup.ResetPopup();
        m_cinematicPopup.NextDialogueEvent += NextDialogEvent;
        m_cinematicPopup.DoneEvent += CinematicDone;
        m_cinematicPopup.RunCinematic(cinematicData);


        // The reward starts in parallel with the cinematic rather than after it.
        StartCoroutine(DelayRerwardDecoration(0.5f, unlockedData.RewardedDecorationId, unlockedData.Id));

        popupService.OpenAndCloseOthers(m_cinematicPopup);
    }

    IEnumerator DelayRerwardDecoration(float delay, string decorationId, string locationId)
    {
        yield return new WaitForSeconds(delay);

        string[] decorationIds = decorationId.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        NpcPlacematData[] npcs = SmurfsSaveService.Instance.playerData.placematPositions.npcs;
        m_placeDecorationId = decorationIds[0];

        for (int i = 0; i < decorationIds.Length; i++)
        {
            DecorationData data = null;
            if (smurfDatabase.TryGetDecorationData(decorationIds[i], out data))
            {
                // The code treats the last array entry as the new decoration and re-reads the
                // array after each add, because adding can replace it.
                SmurfsSaveService.Instance.playerData.AddNpcToInventory(decorationIds[i], smurfDatabase, false);
                npcs = SmurfsSaveService.Instance.playerData.placematPositions.npcs;
                NpcPlacematData newDecoration = npcs[npcs.Length - 1];
                // The first decoration goes to INVENTORY, since the dialogue places it; later ones
                // go straight to the current location. For example, "desk,lamp" gives desk in
                // INVENTORY at (17,13) and lamp at the current location at (25,7).
                newDecoration.location = i == 0 ? "INVENTORY" : SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
                newDecoration.tilePosition = s_npcDecorPlacement[i];
                npcs[npcs.Length - 1] = newDecoration;
            }
        }

        SmurfsSaveService.Instance.playerData.placematPositions.npcs = npcs;

        // AddDistinct keeps the location from being recorded twice, and together with the check in
        // OnEnter it keeps the reward from being granted again.
        CollectionUtils.AddDistinct(SmurfsSaveService.Instance.playerData.RewardedDecorationLocations, locationId);
        SmurfsSaveService.Instance.Save(false);

        yield return new WaitForSeconds(delay);

        // After a second delay, views are built for the placemat entries added above.
        PlacematViewModel.AddMissingNpcViewModels();
    }

    void CinematicDone()
    {
        m_cinematicPopup.DoneEvent -= CinematicDone;
        m_cinematicPopup.NextDialogueEvent -= NextDialogEvent;
        popupService.ClosePopup(m_cinematicPopup);
        m_cinematicPopup = null;

        Finish();
    }

    void NextDialogEvent(int dialogIndex)
    {
        if (dialogIndex == 1)
        {
            PanesController.PlaceNpc(m_placeDecorationId, s_npcDecorPlacement[0]);
        }
    }
}
