/*
 * Builds a debug menu with one button per AdNet value, each requesting a rewarded video from that
 * network through the scene's AdService. Start wires the open and close buttons to show or hide
 * menu, then clones buttonPrefab under buttonParent for each enum value and labels it with the
 * value's name. A click passes the network's ad unit id and name, and the callback logs whether
 * the ad should be rewarded.
 */
using System.Collections.Generic;
using Sony;
using UnityEngine;
using UnityEngine.UI;

public class AdNetworksCheatTest : MonoBehaviour
{
    public Button openMenuButton;
    public Button closeMenuButton;
    public Transform menu;
    public Transform buttonParent;
    public Button buttonPrefab;

    enum AdNet
    {
        ADCOLONY,
        ADMOB,
        APPLOVIN,
        FACEBOOK,
        IRONSOURCE,
        TAPJOY,
        UNITYADS
    }

    AdService adService;

    /// <summary>
    /// Clicks index this dictionary directly, so every AdNet value needs an entry or the lookup
    /// throws KeyNotFoundException.
    /// </summary>
    Dictionary<AdNet, string> adUnitIds = new Dictionary<AdNet, string>
    {
        {AdNet.ADCOLONY, "YOUR_ADCOLONY_AD_UNIT_ID"},
        {AdNet.ADMOB, "YOUR_ADMOB_AD_UNIT_ID"},
        {AdNet.APPLOVIN, "YOUR_APPLOVIN_AD_UNIT_ID"},
        {AdNet.FACEBOOK, "YOUR_FACEBOOK_AD_UNIT_ID"},
        {AdNet.IRONSOURCE, "YOUR_IRONSOURCE_AD_UNIT_ID"},
        {AdNet.TAPJOY, "YOUR_TAPJOY_AD_UNIT_ID"},
        {AdNet.UNITYADS, "YOUR_UNITYADS_AD_UNIT_ID"}
    };

    void Start()
    {
        adService = FindObjectOfType<AdService>();
        openMenuButton.onClick.AddListener(() => { ToggleDebugMenu(true); });
        closeMenuButton.onClick.AddListener(() => { ToggleDebugMenu(false); });
        // Since C# 5 each foreach iteration gets its own adnet, so each click delegate keeps its
        // own network.
        foreach (AdNet adnet in System.Enum.GetValues(typeof(AdNet)))
        {
            Button button = Instantiate(buttonPrefab, buttonParent);
            button.GetComponentInChildren<Text>().text = adnet.ToString();
            button.onClick.AddListener(
                delegate
                {
                    Debug.Log("\n\n\nAd Network to play: " + adnet.ToString());
                    adService.RequestSpecificRewardedVideo(adUnitIds[adnet], adnet.ToString(),
                        (bool shouldRewardAd) => { Debug.LogErrorFormat("Result of Ad {0}: {1}", adnet.ToString(), shouldRewardAd); });
                });
            button.gameObject.SetActive(true);
        }
    }

    void ToggleDebugMenu(bool enabled)
    {
        menu.gameObject.SetActive(enabled);
    }
}
