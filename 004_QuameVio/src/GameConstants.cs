using System;
using System.Collections.Generic;
using System.Globalization;
using SwrveUnity.ResourceManager;
using UnityEngine;

/// <summary>
/// The remote settings, read from the Swrve resources each time they update: every resource with
/// a "value" attribute is a constant (its value a string, and also an int and a float where it
/// parses as one); STORE_ITEM_BUNDLE_PACKn / STORE_ITEM_COIN_PACKn / STORE_ITEM_COIN_CONVERSIONn
/// (n from 1 up to the first missing; while none is served the built-in catalogue
/// GameConstantsUtils.StubStoreItemData stands), STORE_ITEM_LAYOUT, IAM_SALE_INFO and
/// NOTIFICATION_RULES.
/// </summary>
public class GameConstants : MonoBehaviour
{
	public const string MINIMAP_EVENT_GROUP = "MINIMAP_EVENT_GROUP";
	public const string AB_COHORT_1 = "AB_COHORT_1";
	public const string AB_COHORT_2 = "AB_COHORT_2";
	public const string AB_COHORT_3 = "AB_COHORT_3";
	public const string AB_COHORT_4 = "AB_COHORT_4";
	public const string AB_COHORT_5 = "AB_COHORT_5";
	public const string AB_COHORT_6 = "AB_COHORT_6";
	public const string AB_COHORT_7 = "AB_COHORT_7";
	public const string AB_COHORT_8 = "AB_COHORT_8";
	public const string AB_COHORT_9 = "AB_COHORT_9";
	public const string AB_COHORT_10 = "AB_COHORT_10";
	public const string AB_COHORT_11 = "AB_COHORT_11";
	public const string AB_COHORT_12 = "AB_COHORT_12";
	public const string AB_COHORT_13 = "AB_COHORT_13";
	public const string AB_COHORT_14 = "AB_COHORT_14";
	public const string AB_COHORT_15 = "AB_COHORT_15";
	public const string AB_COHORT_16 = "AB_COHORT_16";
	public const string AB_COHORT_17 = "AB_COHORT_17";
	public const string AB_COHORT_18 = "AB_COHORT_18";
	public const string AB_COHORT_19 = "AB_COHORT_19";
	public const string AB_COHORT_20 = "AB_COHORT_20";

	/// <summary>
	/// The order here is the order of StoreItemDataInfos: all bundle packs, then coin packs, then
	/// coin conversions.
	/// </summary>
	private static readonly string[] s_storeItemResourcePrefixes = { "STORE_ITEM_BUNDLE_PACK", "STORE_ITEM_COIN_PACK", "STORE_ITEM_COIN_CONVERSION" };

	private static GameConstants s_instance;

	public static Dictionary<string, int> ints = new Dictionary<string, int>();
	public static Dictionary<string, string> strings = new Dictionary<string, string>();
	public static Dictionary<string, float> floats = new Dictionary<string, float>();

	/// <summary>
	/// Until the first load these hold the built-in catalogue and a layout of empty lists.
	/// CoinpackInfos is built from StoreItemDataInfos, so these two initializers must stay in this
	/// order.
	/// </summary>
	public static List<StoreItemData> StoreItemDataInfos = new List<StoreItemData>(GameConstantsUtils.StubStoreItemData);
	public static List<IapResource> CoinpackInfos = StoreItemDataInfos.ConvertAll(ToIapResource);
	public static ShortStoreLayout StoreItemLayout = ReadStoreItemLayout(null);
	public static IamSaleInfo iamSaleInfo;
	public static NotificationRules NotificationRules = new NotificationRules();

	public static bool ConstantsLoaded { get; private set; }

	/// <summary>
	/// Raised after every load of the constants.
	/// </summary>
	public static event Action ConstantsLoadedEvent;

	public void Init()
	{
		// TryGetProductIdSuffix receives s_instance, which stays null until Init runs.
		s_instance = this;
	}

	public static void OnSwrveResourcesUpdated()
	{
		SwrveResourceManager resources = SwrveComponent.Instance.SDK.ResourceManager;
		// All three tables are rebuilt from scratch, so a constant no longer served disappears
		// instead of keeping its old value.
		ints.Clear();
		strings.Clear();
		floats.Clear();
		foreach (KeyValuePair<string, SwrveResource> resource in resources.UserResources)
		{
			string value;
			int intValue;
			float floatValue;
			if (!resource.Value.Attributes.TryGetValue("value", out value))
				continue;
			strings[resource.Key] = value;
			// Invariant culture keeps the parsing the same on every device locale. "3" lands in
			// strings, ints and floats; "1.5" in strings and floats; "abc" in strings only.
			if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
				ints[resource.Key] = intValue;
			if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
				floats[resource.Key] = floatValue;
		}
		// An empty set is only logged. The store items, layout, sale and rules below are still
		// read.
		if (strings.Count == 0)
			LogIt.Error("GameConstants", "The Swrve resources hold no constants.");

		var storeItems = new List<StoreItemData>();
		foreach (string prefix in s_storeItemResourcePrefixes)
		{
			SwrveResource item;
			// Numbering stops at the first gap: PACK1, PACK2 and PACK4 give only PACK1 and PACK2.
			for (int i = 1; (item = resources.GetResource(prefix + i)) != null; i++)
			{
				storeItems.Add(ReadStoreItem(prefix + i, item));
			}
		}
		// The built-in catalogue is used only when none of the three families is served. It is
		// copied into a new list rather than used as is.
		StoreItemDataInfos = storeItems.Count > 0 ? storeItems : new List<StoreItemData>(GameConstantsUtils.StubStoreItemData);
		// Rebuilt after StoreItemDataInfos so the two always describe the same items.
		CoinpackInfos = StoreItemDataInfos.ConvertAll(ToIapResource);
		StoreItemLayout = ReadStoreItemLayout(resources.GetResource("STORE_ITEM_LAYOUT"));
		iamSaleInfo = ReadIamSaleInfo(resources.GetResource("IAM_SALE_INFO"));
		// Every public field of NotificationRules is set to a bool, so every public field must be
		// a bool. With no resource, all are true. A field is false only when its attribute reads
		// "false" in any case; a missing attribute leaves it true.
		NotificationRules = new NotificationRules();
		SwrveResource rules = resources.GetResource("NOTIFICATION_RULES");
		foreach (var field in typeof(NotificationRules).GetFields())
		{
			field.SetValue(NotificationRules, rules == null || rules.GetAttribute(field.Name, "true").ToLowerInvariant() != "false");
		}

		// Set only after every table is filled, and the event is raised last, so listeners see a
		// complete set. The event fires on every update, not just the first.
		ConstantsLoaded = true;
		LogIt.Log("GameConstants", "Loaded " + strings.Count + " constants and " + StoreItemDataInfos.Count + " store items.");
		ConstantsLoadedEvent?.Invoke();
	}

	public static bool TryGetInt(string name, out int outValue)
	{
		return ints.TryGetValue(name, out outValue);
	}

	public static bool TryGetString(string name, out string outValue)
	{
		return strings.TryGetValue(name, out outValue);
	}

	public static bool TryGetIntRange(string name, out IntRange outValue)
	{
		string text;
		// Only text holding a '-' is read as a range. Anything else gives null and false.
		outValue = TryGetString(name, out text) && text.Contains("-") ? new IntRange(text) : null;
		return outValue != null;
	}

	public static int GetInt(string name)
	{
		int value;
		if (!TryGetInt(name, out value))
			LogIt.Warn("GameConstants", "No int constant " + name);
		// A missing constant logs a warning and returns 0.
		return value;
	}

	public static float GetFloat(string name)
	{
		float value;
		if (!floats.TryGetValue(name, out value))
			LogIt.Warn("GameConstants", "No float constant " + name);
		return value;
	}

	public static string GetString(string name)
	{
		string value;
		if (!TryGetString(name, out value))
			LogIt.Warn("GameConstants", "No string constant " + name);
		// Never null: a missing constant gives an empty string.
		return value ?? string.Empty;
	}

	/// <summary>
	/// MAX_LEVEL, or the levels shipped with the client when it is not set.
	/// </summary>
	public static int GetMaxLevel()
	{
		int maxLevel;
		// MAX_LEVEL counts only when it parses as an int.
		return TryGetInt("MAX_LEVEL", out maxLevel) ? maxLevel : MaxPlayableLevel.MaxLevelNumberIncludedWithClient;
	}

	/// <summary>
	/// Days without interstitials after buying the product: INTERSTITIAL_GRACE_PERIOD_&lt;SKU
	/// SUFFIX&gt;, else INTERSTITIAL_GRACE_PERIOD, else none.
	/// </summary>
	public static int GetInterstitialGracePeriod(string productId)
	{
		string skuSuffix;
		int days;
		// The suffix is upper-cased for the key: suffix "gold" looks up
		// INTERSTITIAL_GRACE_PERIOD_GOLD.
		if (GameConstantsUtils.TryGetProductIdSuffix(s_instance, productId, out skuSuffix) && TryGetInt("INTERSTITIAL_GRACE_PERIOD_" + skuSuffix.ToUpperInvariant(), out days))
			return days;
		return TryGetInt("INTERSTITIAL_GRACE_PERIOD", out days) ? days : 0;
	}

	/// <summary>
	/// The store item sold under the product id (its sku suffix or sale sku suffix); null if none.
	/// </summary>
	public static StoreItemData GetStoreItemDataInfo(string productId)
	{
		string skuSuffix;
		if (!GameConstantsUtils.TryGetProductIdSuffix(s_instance, productId, out skuSuffix))
			return null;
		// Matches either suffix, ignoring case. The first match in catalogue order wins.
		return StoreItemDataInfos.Find(x => string.Equals(x.skuSuffix, skuSuffix, StringComparison.OrdinalIgnoreCase) || string.Equals(x.saleSkuSuffix, skuSuffix, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// What the product grants; a product the settings do not know grants nothing.
	/// </summary>
	public static IapResource GetInfoForIap(string productId)
	{
		string skuSuffix;
		// The result is not checked. An unknown product falls through to the zero-grant resource
		// below.
		GameConstantsUtils.TryGetProductIdSuffix(s_instance, productId, out skuSuffix);
		// Never null.
		return CoinpackInfos.Find(x => string.Equals(x.skuSuffix, skuSuffix, StringComparison.OrdinalIgnoreCase)) ?? new IapResource(skuSuffix, 0, string.Empty, 0);
	}

	public static int GetCoinQuantityForIap(string productId)
	{
		return GetInfoForIap(productId).coinAmount;
	}

	private static StoreItemData ReadStoreItem(string id, SwrveResource resource)
	{
		StoreItemData.DataType dataType;
		// The dataType attribute is matched ignoring case. When it is absent or unknown, the type
		// comes from the resource id's prefix.
		if (!Enum.TryParse(resource.GetAttribute("dataType", string.Empty), true, out dataType))
			dataType = id.StartsWith("STORE_ITEM_COIN_PACK") ? StoreItemData.DataType.COIN_PACK : id.StartsWith("STORE_ITEM_COIN_CONVERSION") ? StoreItemData.DataType.COIN_CONVERSION : StoreItemData.DataType.BUNDLE;

		var item = new StoreItemData(dataType) {
			id = id,
			skuSuffix = resource.GetAttribute("skuSuffix", string.Empty),
			saleSkuSuffix = resource.GetAttribute("saleSkuSuffix", string.Empty),
			saleBanner = resource.GetAttribute("saleBanner", string.Empty),
			storeItemNameKey = resource.GetAttribute("storeItemNameKey", string.Empty),
			coinValue = resource.GetAttribute("coinValue", 0),
			saleCoinValue = resource.GetAttribute("saleCoinValue", 0),
			smurfberryValue = resource.GetAttribute("smurfberryValue", 0),
			ltoSlot = resource.GetAttribute("ltoSlot", int.MaxValue),
			ltoSlotPriority = resource.GetAttribute("ltoSlotPriority", int.MaxValue),
			replaceBundlePackId = resource.GetAttribute("replaceBundlePackId", string.Empty),
			saleId = resource.GetAttribute("saleId", string.Empty),
			boosterQuantityData = GameConstantsUtils.GetBoostersQuantityFromDictionary(resource.Attributes),
			decorationIdList = GameConstantsUtils.GetDecorationQuantityFromString(resource.GetAttribute("decorations", string.Empty)),
			smurfIdList = SplitList(resource.GetAttribute("smurfIds", string.Empty)),
			smurfIdBackups = new List<string>(resource.GetAttribute("smurfIdBackups", string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)).ConvertAll(SplitList)
		};
		DateTimeOffset date;
		// A date without an offset is read as UTC. A missing or unparsable date leaves the field
		// at its default.
		if (DateTimeOffset.TryParse(resource.GetAttribute("limitedTimeOfferStartTime", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
			item.limitedTimeOfferStartTime = date;
		if (DateTimeOffset.TryParse(resource.GetAttribute("limitedTimeOfferEndTime", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
			item.limitedTimeOfferEndTime = date;
		return item;
	}

	private static IapResource ToIapResource(StoreItemData item)
	{
		var resource = new IapResource(item.skuSuffix, item.coinValue, item.saleBanner, 0);
		resource.smurfberries = item.smurfberryValue;
		// Only the first smurf id becomes the unlock.
		if (item.smurfIdList != null && item.smurfIdList.Count > 0)
			resource.npcUnlock = item.smurfIdList[0];
		if (item.boosterQuantityData == null)
			return resource;
		// Booster types without a case below are not carried over.
		foreach (KeyValuePair<BoosterType, int> booster in item.boosterQuantityData)
		{
			switch (booster.Key)
			{
				case BoosterType.MoreBubbles: resource.moreBubbles = booster.Value; break;
				case BoosterType.RainbowBubble: resource.rainbowBubble = booster.Value; break;
				case BoosterType.SuperFill: resource.superFill = booster.Value; break;
				case BoosterType.UnlimitedHearts: resource.unlimitedHearts = booster.Value; break;
				case BoosterType.ExtraHearts: resource.extraHearts = booster.Value; break;
				case BoosterType.HorizontalZap: resource.horizontalZap = booster.Value; break;
				case BoosterType.VerticalZap: resource.verticalZap = booster.Value; break;
				case BoosterType.ColorClear: resource.colorClear = booster.Value; break;
				case BoosterType.StarShower: resource.starShower = booster.Value; break;
			}
		}
		return resource;
	}

	/// <summary>
	/// Each list is comma-separated store item ids; a missing resource or attribute gives an empty list.
	/// </summary>
	private static ShortStoreLayout ReadStoreItemLayout(SwrveResource resource)
	{
		// With a null resource every list is empty. This is how the layout is set before the first
		// load.
		Func<string, string[]> ids = name => SplitList(resource != null ? resource.GetAttribute(name, string.Empty) : string.Empty).ToArray();
		return new ShortStoreLayout {
			shortBundleIds = ids("shortBundleIds"),
			longBundleIds = ids("longBundleIds"),
			shortCoinIds = ids("shortCoinIds"),
			longCoinIds = ids("longCoinIds"),
			ltoBundleIds = ids("ltoBundleIds")
		};
	}

	/// <summary>
	/// Null when the resource is missing or its dates do not parse.
	/// </summary>
	private static IamSaleInfo ReadIamSaleInfo(SwrveResource resource)
	{
		DateTimeOffset startDate, endDate;
		if (resource == null
			|| !DateTimeOffset.TryParse(resource.GetAttribute("startDate", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out startDate)
			|| !DateTimeOffset.TryParse(resource.GetAttribute("endDate", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out endDate))
			return null;
		// maxPurchases is 0 when absent.
		return new IamSaleInfo { startDate = startDate, endDate = endDate, maxPurchases = resource.GetAttribute("maxPurchases", 0) };
	}

	private static List<string> SplitList(string text)
	{
		// Empty entries are dropped before trimming: " a ,b,,c" gives [a,b,c], but "a, ,b" keeps
		// an empty "" entry.
		return new List<string>(text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).ConvertAll(x => x.Trim());
	}
}
