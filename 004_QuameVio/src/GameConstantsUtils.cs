/*
 * Defines plain data holders for notification switches, sale windows, in-app purchase rewards,
 * store layout id lists and integer ranges, plus a static helper class for store data.
 * GameConstantsUtils holds a stub store catalog and turns store definitions into lists of
 * BoosterTouple reward entries, either from an IapResource's per-booster counts or from a
 * StoreItemData's booster map, decoration counts and smurf ids. It also parses booster names,
 * booster quantity maps from string dictionaries or Hashtables, decoration lists written as
 * "Name(count)", and strips the SKU prefix from product ids. The helpers are static and share no
 * state, and the collection-building ones each return a new collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sony;
using UnityEngine;


/// <summary>
/// Every flag starts as true, so each notification kind stays allowed until a caller sets its flag
/// to false.
/// </summary>
public class NotificationRules
{
    public bool allow4hrRetention = true;
    public bool allowHeartsRefilled = true;
    public bool allowCoinsReady = true;
    public bool allowCoinBagReady = true;
    public bool allowPassedFriend = true;
    public bool allowSendHearts = true;
    public bool allowUnlockedSmurf = true;
    public bool allowHeartsRequested = true;
    public bool allowLteStarted = true;
    public bool allowNewFriendPlaying = true;
}

/// <summary>
/// Start and end are DateTimeOffset values, so comparisons between them treat each as an absolute
/// instant whatever offset it carries.
/// </summary>
public class IamSaleInfo
{
    public int maxPurchases;
    public DateTimeOffset startDate;
    public DateTimeOffset endDate;
}

/// <summary>
/// The constructor sets only the SKU, coin, banner and discount values; the booster counts and
/// npcUnlock are filled in afterwards and read by CreateBoosterToupleInIapResource, which treats
/// zero or less as "not included".
/// </summary>
public class IapResource
{
    public string skuSuffix;
    public int coinAmount;
    public string saleBanner;
    public int discount;

    /// <summary>
    /// Each count becomes one reward entry only when it is greater than zero.
    /// </summary>
    public int smurfberries;
    public int moreBubbles;
    public int rainbowBubble;
    public int superFill;
    public int unlimitedHearts;
    public int extraHearts;
    public int horizontalZap;
    public int verticalZap;
    public int colorClear;
    public int starShower;
    /// <summary>
    /// An empty or null value means no unlock; otherwise it adds one NPCUnlock entry carrying this
    /// id.
    /// </summary>
    public string npcUnlock;

    /// <summary>
    /// The int fields would be zero by default anyway; npcUnlock would otherwise be null and is set
    /// to an empty string here.
    /// </summary>
    public IapResource(string skuSuffix, int coinAmount, string saleBanner, int discount)
    {
        this.skuSuffix = skuSuffix;
        this.coinAmount = coinAmount;
        this.saleBanner = saleBanner;
        this.discount = discount;

        smurfberries = 0;
        moreBubbles = 0;
        rainbowBubble = 0;
        superFill = 0;
        unlimitedHearts = 0;
        extraHearts = 0;
        horizontalZap = 0;
        verticalZap = 0;
        colorClear = 0;
        starShower = 0;
        npcUnlock = string.Empty;
    }

    /// <summary>
    /// Produces semicolon-separated KEY=value pairs in a fixed order, for example
    /// "SKU=coinpack1;COINS=148000;SALE_BANNER=;DISCOUNT_%=0;..." for a resource with no banner or
    /// boosters.
    /// </summary>
    public override string ToString()
    {
        return string.Format(
            "SKU={0};COINS={1};SALE_BANNER={2};DISCOUNT_%={3};SMURFBERRIES={4};MORE_BUBBLES={5};RAINBOW_BUBBLE={6};SUPER_FILL={7};UNLI_HEARTS={8};EXTRA_HEARTS={9};HORIZONTAL_ZAP={10};VERTICAL_ZAP={11};COLOR_CLEAR={12};STAR_SHOWER={13};NPC_UNLOCK={14}",
            skuSuffix,
            coinAmount,
            saleBanner,
            discount,
            smurfberries,
            moreBubbles,
            rainbowBubble,
            superFill,
            unlimitedHearts,
            extraHearts,
            horizontalZap,
            verticalZap,
            colorClear,
            starShower,
            npcUnlock);
    }
}

/// <summary>
/// Each array is null until assigned; nothing here fills or checks them.
/// </summary>
public class ShortStoreLayout
{
    public string[] shortBundleIds;
    public string[] longBundleIds;
    public string[] shortCoinIds;
    public string[] longCoinIds;

    public string[] ltoBundleIds;
}

/// <summary>
/// Parses a "min-max" string where either side may be left empty for an open bound, and keeps Min
/// no greater than Max.
/// </summary>
public class IntRange
{
    /// <summary>
    /// Examples: "5-" gives 5..int.MaxValue, "-10" gives int.MinValue..10, and "10-3" is swapped to
    /// 3..10. A string without "-" yields one token, so reading tokens[1] throws
    /// IndexOutOfRangeException, and a non-numeric side makes int.Parse throw FormatException.
    /// Since "-" is the separator, "-5-3" reads as an open minimum with Max 5; tokens after the
    /// second are ignored.
    /// </summary>
    public IntRange(string range)
    {
        var tokens = range.Split("-".ToCharArray());
        Min = !string.IsNullOrEmpty(tokens[0]) ? int.Parse(tokens[0]) : int.MinValue;
        Max = !string.IsNullOrEmpty(tokens[1]) ? int.Parse(tokens[1]) : int.MaxValue;
        if (Min > Max)
        {
            var temp = Min;
            Min = Max;
            Max = temp;
        }
    }

    public int Min { get; private set; }

    public int Max { get; private set; }

    /// <summary>
    /// Both ends are inclusive: the range 3..10 contains 3 and 10 but not 11.
    /// </summary>
    public bool Contains(int value)
    {
        return Min <= value && value <= Max;
    }
}

public class GameConstantsUtils
{
    /// <summary>
    /// A built-in catalog of 16 BUNDLE entries, one LTO_BUNDLE, six COIN_PACK and three
    /// COIN_CONVERSION entries; the coin conversion entries set no skuSuffix. The LTO offer window
    /// is taken from DateTimeOffset.UtcNow when the static field is initialized, so it runs for two
    /// days from that moment. Being a public static array of objects, any change to an entry is
    /// seen by every reader.
    /// </summary>
    public static StoreItemData[] StubStoreItemData = new StoreItemData[]
    {
	    //BUNDLES
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    // Literals written as 000000 are plain decimal zero in C#; leading zeros do not make
		    // an integer literal octal.
		    id = "STORE_ITEM_BUNDLE_PACK17",
		    isEnabled = true,
		    saleBanner = string.Empty,
		    skuSuffix = "bundlepack17",
		    coinValue = 000000,
		    smurfberryValue = 000000,
		    smurfIdList = new List<string> {"WinterSmurfette"},
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {  }
	    },
	
	    // LTO Featured Bundle
	    new StoreItemData(StoreItemData.DataType.LTO_BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK1",
		    isEnabled = true,
		    saleBanner = "BESTVALUE",
		    skuSuffix = "bundlepack1",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    limitedTimeOfferStartTime = DateTimeOffset.UtcNow,
		    limitedTimeOfferEndTime = DateTimeOffset.UtcNow.AddDays(2),
		    replaceBundlePackId = "STORE_ITEM_BUNDLE_PACK2",
		    saleId = "LTO_SALE_02-12-2019",
		    smurfIdList = new List<string> { "ArchaeologistSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {  }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK2",
		    isEnabled = true,
		    saleBanner = "MOSTPOPULAR",
		    skuSuffix = "bundlepack2",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK3",
		    isEnabled = true,
		    saleBanner = "BESTDEAL",
		    skuSuffix = "bundlepack3",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.RainbowBubble , 99},
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK4",
		    isEnabled = true,
		    saleBanner = "SPECIALOFFER",
		    skuSuffix = "bundlepack4",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf", "BakerSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {  }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK5",
		    isEnabled = true,
		    saleBanner = "SALE",
		    skuSuffix = "bundlepack5",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf", "BakerSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK6",
		    isEnabled = true,
		    skuSuffix = "bundlepack6",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf", "BakerSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.RainbowBubble , 99},
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK7",
		    isEnabled = true,
		    skuSuffix = "bundlepack7",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    decorationIdList = new Dictionary<string, int>() {{ "TulipPeachDecor", 1 }},
		    boosterQuantityData = new Dictionary<BoosterType, int> {  }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK8",
		    isEnabled = true,
		    skuSuffix = "bundlepack8",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    decorationIdList = new Dictionary<string, int>() {{ "TulipPeachDecor", 1 }},
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK9",
		    isEnabled = true,
		    skuSuffix = "bundlepack9",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    decorationIdList = new Dictionary<string, int>() {{ "BigMushroom", 1 }},
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.RainbowBubble , 99},
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK10",
		    isEnabled = true,
		    skuSuffix = "bundlepack10",
		    coinValue = 148000,
		    smurfberryValue = 000000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf", "BakerSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    decorationIdList = new Dictionary<string, int>() {{ "BigMushroom", 1 }},
		    boosterQuantityData = new Dictionary<BoosterType, int> {  }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK11",
		    isEnabled = true,
		    skuSuffix = "bundlepack11",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf", "BakerSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    decorationIdList = new Dictionary<string, int>() {{ "BigMushroom", 1 }},
		    boosterQuantityData = new Dictionary<BoosterType, int> {  }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK12",
		    isEnabled = true,
		    skuSuffix = "bundlepack12",
		    coinValue = 000000,
		    smurfberryValue = 000000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf", "BakerSmurf", "BarberSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    decorationIdList = new Dictionary<string, int>() {{ "BigMushroom", 3 }, { "TulipPeachDecor", 12 }},
		    boosterQuantityData = new Dictionary<BoosterType, int> {  }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK13",
		    isEnabled = true,
		    skuSuffix = "bundlepack13",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK14",
		    isEnabled = true,
		    skuSuffix = "bundlepack14",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> { "ArchaeologistSmurf" },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.RainbowBubble , 99},
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK15",
		    isEnabled = true,
		    skuSuffix = "bundlepack15",
		    coinValue = 148000,
		    smurfberryValue = 148000,
		    smurfIdList = new List<string> {  },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.RainbowBubble , 99},
			    { BoosterType.HorizontalZap , 99},
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    new StoreItemData(StoreItemData.DataType.BUNDLE) {
		    id = "STORE_ITEM_BUNDLE_PACK16",
		    isEnabled = true,
		    skuSuffix = "bundlepack16",
		    coinValue = 000000,
		    smurfberryValue = 000000,
		    smurfIdList = new List<string> {  },
		    smurfIdBackups = new List<List<string>> {  },
		    boosterQuantityData = new Dictionary<BoosterType, int> {
			    { BoosterType.RainbowBubble , 99},
			    { BoosterType.HorizontalZap , 99},
			    { BoosterType.VerticalZap , 99},
			    { BoosterType.MoreBubbles , 99},
			    { BoosterType.StarShower , 99},
			    { BoosterType.UnlimitedHearts , 24}
		    }
	    },
	
	    //COIN PACKS
	    new StoreItemData(StoreItemData.DataType.COIN_PACK) {
		    id = "STORE_ITEM_COIN_PACK1",
		    isEnabled = true,
		    skuSuffix = "coinpack1",
		    coinValue = 148000
	    },
	
	    new StoreItemData(StoreItemData.DataType.COIN_PACK) {
		    id = "STORE_ITEM_COIN_PACK2",
		    isEnabled = true,
		    skuSuffix = "coinpack2",
		    coinValue = 148000
	    },
	
	    new StoreItemData(StoreItemData.DataType.COIN_PACK) {
		    id = "STORE_ITEM_COIN_PACK3",
		    isEnabled = true,
		    skuSuffix = "coinpack3",
		    coinValue = 148000
	    },
	
	    new StoreItemData(StoreItemData.DataType.COIN_PACK) {
		    id = "STORE_ITEM_COIN_PACK4",
		    isEnabled = true,
		    skuSuffix = "coinpack4",
		    coinValue = 148000
	    },
	
	    new StoreItemData(StoreItemData.DataType.COIN_PACK) {
		    id = "STORE_ITEM_COIN_PACK5",
		    isEnabled = true,
		    skuSuffix = "coinpack5",
		    coinValue = 148000
	    },
	
	    new StoreItemData(StoreItemData.DataType.COIN_PACK) {
		    id = "STORE_ITEM_COIN_PACK6",
		    isEnabled = true,
		    skuSuffix = "coinpack6",
		    coinValue = 148000
	    },
	
	    new StoreItemData(StoreItemData.DataType.COIN_CONVERSION) {
		    id = "STORE_ITEM_COIN_CONVERSION1",
		    isEnabled = true,
		    coinValue = 148000,
		    smurfberryValue = 148000
	    },
	
	    new StoreItemData(StoreItemData.DataType.COIN_CONVERSION) {
		    id = "STORE_ITEM_COIN_CONVERSION2",
		    isEnabled = true,
		    coinValue = 148000,
		    smurfberryValue = 148000
	    },
	
	    new StoreItemData(StoreItemData.DataType.COIN_CONVERSION) {
		    id = "STORE_ITEM_COIN_CONVERSION3",
		    isEnabled = true,
		    coinValue = 148000,
		    smurfberryValue = 148000
	    }
    };

    /// <summary>
    /// Checks each booster count in a fixed order and adds one tuple per positive count, so the
    /// list order follows these checks, not the field values. For example rainbowBubble 99 and
    /// unlimitedHearts 24 give [(RainbowBubble, 99), (UnlimitedHearts, 24)], and a resource
    /// straight from the constructor gives an empty list. A null resource throws
    /// NullReferenceException.
    /// </summary>
    public static List<BoosterTouple> CreateBoosterToupleInIapResource(IapResource iapResource)
    {
        List<BoosterTouple> boosterTouplesOut = new List<BoosterTouple>();
        if (iapResource.moreBubbles > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.MoreBubbles, iapResource.moreBubbles));
        }

        if (iapResource.rainbowBubble > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.RainbowBubble, iapResource.rainbowBubble));
        }

        if (iapResource.superFill > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.SuperFill, iapResource.superFill));
        }

        if (iapResource.unlimitedHearts > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.UnlimitedHearts, iapResource.unlimitedHearts));
        }

        if (iapResource.extraHearts > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.ExtraHearts, iapResource.extraHearts));
        }

        if (iapResource.horizontalZap > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.HorizontalZap, iapResource.horizontalZap));
        }

        if (iapResource.verticalZap > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.VerticalZap, iapResource.verticalZap));
        }

        if (iapResource.colorClear > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.ColorClear, iapResource.colorClear));
        }

        if (iapResource.starShower > 0)
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.StarShower, iapResource.starShower));
        }

        // The NPC unlock always comes last and carries quantity 1 with the id as its third
        // argument.
        if (!string.IsNullOrEmpty(iapResource.npcUnlock))
        {
            boosterTouplesOut.Add(new BoosterTouple(BoosterType.NPCUnlock, 1, iapResource.npcUnlock));
        }

        return boosterTouplesOut;
    }

    /// <summary>
    /// Builds the reward list in three passes: booster pairs in the dictionary's enumeration order,
    /// then decorations, then smurf ids, each as one NPCUnlock tuple. Booster values are copied as
    /// they are, with no greater-than-zero filter as in the IapResource version. A null collection
    /// is skipped, so a coin pack with none of them gives an empty list. For
    /// STORE_ITEM_BUNDLE_PACK12, decorations BigMushroom 3 and TulipPeachDecor 12 give 15 tuples
    /// and its three smurf ids give three more, 18 in all.
    /// </summary>
    public static List<BoosterTouple> CreateBoosterToupleInStoreItemData(StoreItemData storeItemData)
    {
        List<BoosterTouple> boosterTouplesOut = new List<BoosterTouple>();
        if (storeItemData.boosterQuantityData != null)
        {
            foreach (var pair in storeItemData.boosterQuantityData)
            {
                boosterTouplesOut.Add(new BoosterTouple(pair.Key, pair.Value));
            }
        }

        if (storeItemData.decorationIdList != null)
        {
            foreach (var pair in storeItemData.decorationIdList)
            {
                // Each decoration is expanded to one tuple per unit rather than one tuple with a
                // count; a count of zero or less adds nothing.
                for (int i = 0; i < pair.Value; i++)
                {
                    boosterTouplesOut.Add(new BoosterTouple(BoosterType.NPCUnlock, 1, pair.Key));
                }
            }
        }

        if (storeItemData.smurfIdList != null)
        {
            foreach (var smurfId in storeItemData.smurfIdList)
            {
                boosterTouplesOut.Add(new BoosterTouple(BoosterType.NPCUnlock, 1, smurfId));
            }
        }

        return boosterTouplesOut;
    }

    /// <summary>
    /// Matches enum names ignoring case, so "rainbowbubble" gives RainbowBubble; null, empty or
    /// unknown text gives None. Enum.Parse also accepts a numeric string, so "3" yields
    /// (BoosterType)3 rather than None.
    /// </summary>
    public static BoosterType GetBoosterTypeFromString(string boosterType)
    {
        if (string.IsNullOrEmpty(boosterType))
        {
            return BoosterType.None;
        }
        
        BoosterType type = BoosterType.None;
        try
        {
            type = (BoosterType) Enum.Parse(typeof (BoosterType), boosterType, true);
        } catch
        {
            type = BoosterType.None;
        }

        return type;
    }

    /// <summary>
    /// Keeps only entries whose key names a booster other than None or NPCUnlock and whose value
    /// parses to a non-zero int; negative values are kept. For example {"rainbowbubble":"99",
    /// "NPCUnlock":"1", "foo":"2", "StarShower":"x"} gives {RainbowBubble: 99}. Two keys that
    /// differ only in case map to the same type, and the second Add throws ArgumentException. A
    /// null dictionary throws NullReferenceException.
    /// </summary>
    public static Dictionary<BoosterType, int> GetBoostersQuantityFromDictionary(Dictionary<string, string> dictionary)
    {
        var boosters = new Dictionary<BoosterType, int>();
        foreach (var pair in dictionary)
        {
            var boosterType = GetBoosterTypeFromString(pair.Key);
            if (boosterType == BoosterType.None)
            {
                continue;
            }

            if (boosterType == BoosterType.NPCUnlock)
            {
                continue;
            }

            var quantity = 0;
            if (!int.TryParse(pair.Value, out quantity) || quantity == 0)
            {
                continue;
            }

            boosters.Add(boosterType, quantity);
        }

        return boosters;
    }

    /// <summary>
    /// Reads a list such as "BigMushroom(3), TulipPeachDecor" into {BigMushroom: 3,
    /// TulipPeachDecor: 1}. A null string throws NullReferenceException, and a repeated name makes
    /// Add throw ArgumentException.
    /// </summary>
    public static Dictionary<string, int> GetDecorationQuantityFromString(string data)
    {
        var decorations = new Dictionary<string, int>();
        // Entries are split on commas with or without surrounding spaces (the longest separator
        // first, since Split takes the first that matches). Empty entries, as from ",,", are removed.
        var parsedData = data.Split(new [] { " , ", ", ", " ,", "," }, StringSplitOptions.RemoveEmptyEntries);
        if (parsedData != null)
        {
            foreach (var tokenData in parsedData)
            {
                var quantity = 0;
                // Closing brackets are removed and the entry is split at "(" or " (", so "Big (3)"
                // gives ["Big", "3"]. An entry with more than two parts or a count that is not an
                // int is dropped without error.
                var tokens = tokenData.Replace(")", String.Empty).Split(new [] { "(", " (" }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 1)
                {
                    decorations.Add(tokens[0], 1);
                }
                else if (tokens.Length == 2 && int.TryParse(tokens[1], out quantity))
                {
                    decorations.Add(tokens[0], quantity);
                }
            }
        }

        return decorations;
    }

    /// <summary>
    /// Looks up every BoosterType name as a key, so matching depends on the Hashtable's key
    /// comparison, which is case-sensitive by default. String values are skipped and other values
    /// go through Convert.ToInt32, where a null value converts to 0 and is skipped, a double is
    /// rounded to the nearest int, and an object that is not convertible throws. Unlike the
    /// string-dictionary version, None and NPCUnlock keys are not excluded here.
    /// </summary>
    public static Dictionary<BoosterType, int> GetBoostersQuantityFromHashtable(Hashtable hashtable)
    {
        var boosters = new Dictionary<BoosterType, int>();

        foreach (var enumName in Enum.GetNames(typeof (BoosterType)))
        {
            if (!hashtable.ContainsKey(enumName) || (hashtable[enumName] is string))
            {
                continue;
            }

            var quantity = Convert.ToInt32(hashtable[enumName]);
            if (quantity == 0)
            {
                continue;
            }

            boosters.Add(GetBoosterTypeFromString(enumName), quantity);
        }
        
        return boosters;
    }

    /// <summary>
    /// Returns false only for a null or empty productId, with skuSuffix empty. For any other id it
    /// returns true: either the lower-cased id with the prefix removed, or the id unchanged when
    /// the prefix is not found. For example, if formatting gives the prefix "x.", then
    /// "x.CoinPack1" becomes "coinpack1".
    /// </summary>
    public static bool TryGetProductIdSuffix(object instance, string productId, out string skuSuffix)
    {
        skuSuffix = string.Empty;

        if (string.IsNullOrEmpty(productId))
        {
	        GarriVan.Error(instance, "Received null or empty productId");
            return false;
        }

        skuSuffix = productId;
        // Formatting SKU_FORMAT with an empty argument leaves only its fixed text, which is the
        // part matched and stripped below.
        string prefix = string.Format(QuameVio.Lannodex.CoinStorePopupV2.SKU_FORMAT, string.Empty);

        // An unrecognized id still reaches the final return true, after GarriVan.Error is called,
        // and keeps the full productId as its suffix.
        if (!productId.Contains (prefix)) {
            GarriVan.Error(instance, "Unable to recognize productId " + productId);
        }
        else {
            skuSuffix = productId.ToLower ().Replace (prefix, string.Empty);
        }

        return true;
    }
}
