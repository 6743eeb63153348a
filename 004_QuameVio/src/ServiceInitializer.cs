/*
 * Before the first scene loads, creates the game's service singletons in two stages. First come
 * those built with no arguments. Then come those that receive the save service, download manager
 * or popup service. The calls run in sequence, so each dependency exists before the services that
 * take it.
 */
using UnityEngine;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using QuameVio.ToolTips;
using QuameVio.Frameworks.Localization;

public class ServiceInitializer
{
	/// <summary>
	/// Unity calls this once, before any scene's objects awake, so scene code can already reach
	/// these instances.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Initialize()
	{
		SmurfsSaveService.CreateInstance();
		DownloadManager.CreateInstance();
		NewPopupService.CreateInstance();
        ToolTipService.CreateInstance();
        CollectionNpcGraphicLoader.CreateInstance();
        IAMSaleManager.CreateInstance();

        // Read only after the CreateInstance calls above, because the services below receive these
        // instances as arguments.
        SmurfsSaveService saveService = SmurfsSaveService.Instance;
        DownloadManager downloadManager = DownloadManager.Instance;
        IPopupService popupService = NewPopupService.Instance;

        MissionService.CreateInstance(saveService);
        NpcItemPriceABTesting.CreateInstance(downloadManager);
        ContentDownloadManager.CreateInstance(downloadManager);
        IAPBundleManager.CreateInstance(downloadManager);
        UnlimitedHeartsEventManager.CreateInstance(downloadManager);
        Localization.CreateInstance(downloadManager);
        EssentialCDNFilesManager.CreateInstance(downloadManager);
        PredownloadAssets.Initialize(downloadManager);
        LevelDatabase.Initialize(downloadManager);
        MinimapEventManager.CreateInstance(saveService, downloadManager);
        RewardSystemService.CreateInstance(saveService, downloadManager);
        ChallengeManager.CreateInstance(saveService, downloadManager);
        SeasonalEventManager.CreateInstance(saveService, downloadManager);
        StreakEventsManager.CreateInstance(saveService, downloadManager);
        // The only service here that takes the popup service.
        FtueManager.CreateInstance(saveService, popupService);
        SmurfsRequestService.CreateInstance(saveService);
        PinnedQuestsManager.CreateInstance(saveService, downloadManager);
        StoreItemManager.CreateInstance(downloadManager);
	}
}
