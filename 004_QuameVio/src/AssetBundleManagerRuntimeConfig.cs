/*
 * At startup, selects "hd" asset bundle variants, or "sd" on low-end devices, with "sd" as
 * fallback.
 */
using UnityEngine;
using QuameVio;

public class AssetBundleManagerRuntimeConfig {
	[RuntimeInitializeOnLoadMethod]
	static void SetAssetBundleManagerRuntimeConfig() {
		AssetBundleManager.preferredVariant = QualitySettingsManager.IsLowEndDevice ? "sd" : "hd";
		AssetBundleManager.fallbackVariant = "sd";
	}
}
