/*
 * Keeps a Tapjoy offerwall placement loaded and shows it on request. Init hooks the placement
 * events, connects, and starts Cacher. Cacher waits for game constants, applies the minor and
 * enabled gates, and waits for connection and cloud sync. After that it polls every frame,
 * requesting content whenever none is ready or loading. The event handlers flip the two flags that
 * drive that loop, and mute background music while content is on screen.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using LitJson;

using TapjoyUnity;
using QuameVio.Lannodex;

public class TapjoyOfferwallManager : MonoBehaviour
{
    /// <summary>
    /// Set by Init. IsOfferwallReady and Show dereference it, so Init must run first.
    /// </summary>
    private static TapjoyOfferwallManager instance;

	private TJPlacement offerwallPlacement;
	private bool offerwallContentReady;
	private bool loadingOfferwall;
	private float bgmVol;

	public void Init() 
	{
        instance = this;

		TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
		TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
		TJPlacement.OnContentReady += HandlePlacementContentReady;
		TJPlacement.OnContentShow += HandlePlacementContentShow;
		TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;

		if(!Tapjoy.IsConnected)
		{
			Tapjoy.Connect();
		}

		StartCoroutine(Cacher());
	}

	private IEnumerator Cacher()
	{
		while(!GameConstants.ConstantsLoaded)
        {
            yield return null;
        }

        //cruel, but it's policy
		if(GameConstants.GetInt("CHILDLOCK_OFFERWALL") == 1 && CoppaCompliance.IsMinor)
		{
		    Debug.Log("\nCannot show offerwall to minors.");
		    yield break;
		}

        int enabled = 0;
        GameConstants.TryGetInt("OFFERWALL_ENABLED", out enabled);
        if(enabled == 0)
        {
            yield break;
        }

		while(!Tapjoy.IsConnected)
        {
            yield return null;
        }
		// Checks once a second. The Tapjoy user ID comes from player data that is only used after
		// sync succeeds.
		while(!SmurfsSaveService.cloudSyncSuccessful)
		{
			yield return new WaitForSeconds(1f);
		}
		Tapjoy.SetUserID(SmurfsSaveService.Instance.playerData.playerId);

		offerwallPlacement = TapjoyUnity.TJPlacement.CreatePlacement("Offerwall");

        // Never exits. A failure clears loadingOfferwall and a dismissal clears
        // offerwallContentReady, so either one triggers a new request on the next frame.
        while(true)
        {
			if(!offerwallContentReady && !loadingOfferwall)
			{
                loadingOfferwall = true;
		        offerwallPlacement.RequestContent();
			}
            yield return null;
        }
	}

	public static bool IsOfferwallReady()
	{
		return instance.offerwallContentReady;
	}

	public static void Show()
    {
		if(instance.offerwallContentReady)
        {
            instance.offerwallPlacement.ShowContent();
        }
    }

	public void HandlePlacementRequestSuccess(TJPlacement placement)
	{
	}

	public void HandlePlacementRequestFailure(TJPlacement placement, string error)
	{
        loadingOfferwall = false;
	}

	public void HandlePlacementContentReady(TJPlacement placement)
	{
        offerwallContentReady = true;
        loadingOfferwall = false;
	}

	public void HandlePlacementContentShow(TJPlacement placement)
	{
		// Saves the current volume so dismissal can restore it after muting.
		bgmVol = AudioManager.instance.bgmVolume;
		AudioManager.instance.SetBackgroundMusicVolume(0);
	}

	public void HandlePlacementContentDismiss(TJPlacement placement)
	{
		offerwallContentReady = false;
		AudioManager.instance.SetBackgroundMusicVolume(bgmVol);
	}
}
