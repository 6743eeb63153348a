/*
 * PlayMaker action that swaps the collection background to the location id stored in the save
 * data, either at once or behind a fade to black. Both paths turn off HUD scroll input and clear
 * PlacematViewModel.LocationId. They unload three built-in asset bundles, clean the cache and
 * unused assets, and cache skeleton data through the collection controller. Then
 * CollectionViewModel changes the background and the state finishes. The timed path runs as a
 * coroutine and calls Finish only after the fade back in and one more frame.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using HutongGames.PlayMaker;
using QuameVio;
using QuameVio.Lannodex;

public class ChangeCollectionLocationBackgroundAction : CollectionAction
{

    /// <summary>
    /// When true, OnEnter runs the synchronous path and the state finishes in the same frame; when
    /// false, Finish waits for the fade coroutine.
    /// </summary>
    public bool isInstant;

    /// <summary>
    /// Set after the coroutine path first caches skeleton data, so later entries of this action
    /// instance skip that step; the instant path neither reads nor sets it.
    /// </summary>
    private bool isSkeletonDataCached;

    public override void OnEnter()
    {
        if (isInstant)
        {
            BackgroundChange();
        }
        else
        {
            StartCoroutine(BackgroundChangeRoutine());
        }
    }

    private IEnumerator BackgroundChangeRoutine()
    {
        hud.ModifyScrollInput(false);

        yield return StartCoroutine(CollectionViewModel.FadeToBlackRoutine());

        // The target location is read before anything is cleared or unloaded, and it is only used
        // later by ChangeBackgroundRoutine.
        string cachedLocationId = saveService.playerData.CurrentCollectionLocationId;
        PlacematViewModel.LocationId = string.Empty;

        string smurfBundlesPath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath,
                                               "smurf-textures");
        // Each of the three bundle paths is built under the built-in asset bundle folder and
        // handed to UnloadBundleIfExists.
        AssetBundleManager.UnloadBundleIfExists(smurfBundlesPath);

        string localDecorationBundlesPath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath,
                                           "local-collection-object-prefab-models");
        AssetBundleManager.UnloadBundleIfExists(localDecorationBundlesPath);

        string cdnDecorationBundlesPath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath,
                                                       "cdn-collection-object-prefab-models-2.3");
        AssetBundleManager.UnloadBundleIfExists(cdnDecorationBundlesPath);

        // Cleaning comes after the bundle unloads, so assets from those bundles can be released
        // once nothing references them.
        Caching.CleanCache();
        Resources.UnloadUnusedAssets();

        if (!isSkeletonDataCached)
        {
            // Yielding the nested coroutine holds the background change until skeleton caching
            // completes.
            yield return StartCoroutine(collectionController.CacheSkeletonDataRoutine());
            isSkeletonDataCached = true;
        }

        yield return StartCoroutine(CollectionViewModel.ChangeBackgroundRoutine(cachedLocationId));

        yield return StartCoroutine(CollectionViewModel.FadeFromBlackRoutine());

        // Waits one extra frame after the fade-in before the state finishes.
        yield return null;
        Finish();
    }

    private void BackgroundChange()
    {
        hud.ModifyScrollInput(false);

        string smurfBundlesPath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath,
                                               "smurf-textures");
        AssetBundleManager.UnloadBundleIfExists(smurfBundlesPath);

        string localDecorationBundlesPath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath,
                                           "local-collection-object-prefab-models");
        AssetBundleManager.UnloadBundleIfExists(localDecorationBundlesPath);

        string cdnDecorationBundlesPath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath,
                                           "cdn-collection-object-prefab-models-2.3");
        AssetBundleManager.UnloadBundleIfExists(cdnDecorationBundlesPath);

        Caching.CleanCache();
        Resources.UnloadUnusedAssets();

        // Unlike the coroutine path, the location is read here after the bundles are unloaded.
        string zoneName = saveService.playerData.CurrentCollectionLocationId;
        PlacematViewModel.LocationId = string.Empty;
        // Called on every instant run, because the cached flag is used only by the coroutine path.
        collectionController.CacheSkeletonData();
        CollectionViewModel.ChangeBackground(zoneName);
        Finish();
    }

}
