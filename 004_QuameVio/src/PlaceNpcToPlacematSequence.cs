/*
 * Moves a newly collected character or decoration from its collect animation onto the placemat
 * grid, or into inventory when the grid has no room, then records it in the placemat model.
 * StartSequence stores its collaborators in fields and starts TweenAnimToPlacemat through
 * CoroutineRunner. That coroutine picks the target tile, animates, calls AddNpcToModel, publishes
 * a quest event for decorations placed on the grid, clears fields and raises SequenceDoneEvent.
 * The fields serve one sequence at a time, so a second StartSequence before SequenceDoneEvent
 * overwrites them mid-animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.Lannodex;
using UnityEngine;

public class PlaceNpcToPlacematSequence : MonoBehaviour
{
    [SerializeField]
    private AudioClip m_placedClip;

    private PlacematViewModel placematViewModel;
    private CollectionPanesController collectionPanesController;
    private BasePlaceableData npcData;
    private NpcType npcType;
    private CollectNpcAnimController npcAnimation;
    private CollectionHudManager hud;

    private string locationId;
    private int2 tilePosition;

    public event Action SequenceDoneEvent;

    public void StartSequence(
        PlacematViewModel placematViewModel, 
        CollectionPanesController collectionPanesController, 
        CollectionHudManager hud, 
        BasePlaceableData npcData, 
        NpcType npcType, 
        CollectNpcAnimController npcAnimation)
    {
        this.placematViewModel = placematViewModel;
        this.collectionPanesController = collectionPanesController;
        this.npcData = npcData;
        this.npcType = npcType;
        this.npcAnimation = npcAnimation;
        this.hud = hud;

        CoroutineRunner.Instance.StartCoroutine(this.TweenAnimToPlacemat());
    }

    private void Cleanup()
    {
        this.placematViewModel = null;
        this.npcData = null;
        this.npcAnimation = null;
        this.collectionPanesController = null;
    }

    /// <summary>
    /// Targets the grid tile nearest the screen centre that is free for the item's tile size.
    /// Scroll input stays off for the whole animation and is switched back on before the model is
    /// updated.
    /// </summary>
    private IEnumerator TweenAnimToPlacemat()
    {
        float elapsedTime = 0;
        float totalTime = 1.25f;
        this.hud.ModifyScrollInput(false);

        Vector3 startPosition = this.npcAnimation.transform.position;
        Vector3 finalPosition = new Vector3(
            (Screen.width / 2),
            (Screen.height / 2),
            Camera.main.nearClipPlane
        );
        // The world point under the screen centre sits at the camera's near clip plane, and its z
        // is replaced below with the start z so the move stays in the animation's plane.
        Vector3 endPosition = Camera.main.ScreenToWorldPoint(finalPosition);

        int2 centerTilePosition = this.placematViewModel.GetTilePosition(endPosition, this.npcData.tileSize);
        HashSet<int2> blockedPositions = new HashSet<int2>();
        BasePlacematGrid.FillBlockedTilePositions(ref blockedPositions, this.placematViewModel.Model);
        int2? tilePosition = BasePlacematGrid.GetNearestVacantTilePosition(
            centerTilePosition, 
            this.npcData.tileSize, 
            this.placematViewModel.GridSize, 
            blockedPositions);

        // With no vacant tile, the item goes to inventory instead of the mat.
        if (tilePosition != null)
        {
            this.tilePosition = (int2)tilePosition;
            endPosition = this.placematViewModel.GetWorldCenterPosition((int2)tilePosition, this.npcData.tileSize);
        }

        endPosition.z = startPosition.z;

        this.locationId = this.placematViewModel.LocationId;
        int npcsAlreadyOnGrid = this.placematViewModel.GetNpcsCountOnGrid();
        // Goes onto the grid only when a vacant tile exists and the grid would hold at most 32
        // entries counted by GetNpcsCountOnGrid afterwards; otherwise the item goes to inventory.
        if ((npcsAlreadyOnGrid + 1) <= 32 && tilePosition != null)
        {
            // Unparenting keeps the world position, so the localPosition written in the loop acts
            // as a world position from here on.
            this.npcAnimation.transform.SetParent(null, true);
            this.npcAnimation.SetSortingLayer("Foreground");
            Vector3 startScale = this.npcAnimation.transform.localScale;

            Vector3 targetScale = Vector3.one * 0.153125f;

            // Scale rises with an ease-out for the first third of 1.25 s (about 0.42 s) from
            // startScale to startScale + 0.153125. Over the remaining two thirds it eases in down
            // to a uniform 0.153125, while position follows Interpolate.Linear over the full 1.25
            // s.
            Vector3 maxScale = startScale + targetScale;
           

            while (elapsedTime < totalTime)
            {
                if (elapsedTime < 0.33333334f * totalTime)
                {
                    float totalDuration = 0.33333334f * totalTime;

                    float progress = Interpolate.EaseOutQuad(0, 1, elapsedTime, totalDuration);


                    this.npcAnimation.transform.localScale = Vector3.Lerp(startScale, maxScale, progress);
                }
                else
                {
                    float totalDuration = 0.6666667f * totalTime;
                    float currentTime = elapsedTime - (0.33333334f * totalTime);

                    float progress = Interpolate.EaseInQuad(0, 1, currentTime, totalDuration);

                    this.npcAnimation.transform.localScale = Vector3.Lerp(maxScale, targetScale,progress);
                }

                float t = Interpolate.Linear(0, 1, elapsedTime, totalTime);
                Vector3 updatedPosition = Vector3.Lerp(startPosition, endPosition,t);

                this.npcAnimation.transform.localPosition = updatedPosition;

                elapsedTime += Time.deltaTime;

                yield return null;
            }

            AudioManager.instance.PlaySoundEffect(this.m_placedClip);
            this.npcAnimation.gameObject.SetLayerForChildren(LayerMask.NameToLayer("Default"));
            this.npcAnimation.SetSortingLayer("Default");
        }
        else
        {
            // Inventory path: tweens to 0.7 units right of the Smurfs tab for SMURF type, or of
            // the Decorations tab otherwise, while shrinking to 0.01 over 0.8 s. The animation
            // object is then destroyed, and "INVENTORY" becomes the saved location id.
            var offset = Vector3.right * 0.7f;

            Vector3 targetPosition;
            if (this.npcType == NpcType.SMURF)
            {
                targetPosition = this.collectionPanesController.GetTransformOfSmurfsTab().position;
            }
            else
            {
                targetPosition = this.collectionPanesController.GetTransformOfDecorationsTab().position;
            }
            DG.Tweening.Tween customTween = this.npcAnimation.transform.DOMove(targetPosition + offset, 1.0f);
            this.npcAnimation.transform.DOScale(0.01f, 0.8f);
            customTween.easePeriod = 1;
            customTween.easeOvershootOrAmplitude = 1;

            this.locationId = "INVENTORY";

            yield return customTween.WaitForCompletion();
            Destroy(this.npcAnimation.gameObject);
        }

        this.hud.ModifyScrollInput(true);
        // Must run before Cleanup, which nulls placematViewModel, npcData and npcAnimation, all of
        // which AddNpcToModel reads.
        this.AddNpcToModel();

        // Only decorations that landed on the grid count towards the placeDecoration quest.
        if (this.locationId != "INVENTORY" && this.npcType == NpcType.DECORATION)
        {
            QuestEventBus.Publish((int)QuestType.placeDecoration, 1, this.npcData.id);
        }

        this.Cleanup();

        if (this.SequenceDoneEvent != null)
        {
            this.SequenceDoneEvent();
        }
    }

    /// <summary>
    /// Copies the model's array into one a slot longer, or a one-slot array when the model has
    /// none, fills the last slot, and creates its view with the animation object before assigning
    /// the array back. Decorations get their base id plus the first 10 characters of a new Guid
    /// string, so copies of one decoration stay distinct. Smurfs keep their own id, and the base id
    /// goes in as the second argument either way.
    /// </summary>
    private void AddNpcToModel()
    {
        var npcCache = this.placematViewModel.Model.Npcs;
        NpcPlacematData[] npcs;
        if (npcCache == null)
        {
            npcs = new NpcPlacematData[1];
        }
        else
        {
            npcs = new NpcPlacematData[npcCache.Length + 1];
            npcCache.CopyTo(npcs, 0);
        }

        string mLocationId = this.locationId;
        string npcId = this.npcData.id;
        if (this.npcType == NpcType.DECORATION)
        {
            npcId = this.npcData.id + System.Guid.NewGuid().ToString().Substring(0, 10);
        }
        npcs[npcs.Length - 1] = new NpcPlacematData(npcId, this.npcData.id, mLocationId, this.tilePosition, false);
        this.placematViewModel.CreateNpc(npcs[npcs.Length - 1], this.npcAnimation);
        this.placematViewModel.Model.Npcs = npcs;
    }
}
