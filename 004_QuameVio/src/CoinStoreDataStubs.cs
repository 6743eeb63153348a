/*
 * Holds hard-coded store catalogue data in two parallel forms: JSON strings grouped by offer kind
 * (bundles, coin packs, coin-to-smurfberry conversions) and a ready-built list of StoreItemData
 * objects for the same offers. Every field is public static and is set up once, when the class is
 * first used, so all readers share the same arrays and the same list instance. No code here
 * parses, converts or checks the data, so callers pick whichever form they need. Every coin and
 * smurfberry amount is 148000 and every booster quantity is 99, so entries differ only in their
 * identifiers and in which optional keys they carry.
 */
using System.Collections.Generic;

/// <summary>
/// The class has no instance members and only holds its static fields, so creating an instance
/// gives nothing beyond them.
/// </summary>
public class CoinStoreDataStubs
{
    /// <summary>
    /// Six bundle offers as JSON object strings, one per sku from bundlepack1 to bundlepack6. Each
    /// has coin and smurfberry amounts, one quantity per booster name, an empty saleBanner and an
    /// empty bundleNameKey. Only the first three also carry NPCUnlock and DecorUnlock keys, so any
    /// reader of these strings has to treat those two keys as optional. The field is not readonly,
    /// so assigning to it anywhere replaces the array for every later reader.
    /// </summary>
    public static string[] BundleItemData =
    {
        "{\"sku\":\"bundlepack1\",\"coins\":148000,\"smurfberries\":148000,\"UnlimitedHearts\":99,\"RainbowBubble\":99,\"HorizontalZap\":99,\"MoreBubbles\":99,\"VerticalZap\":99,\"ColorClear\":99,\"NPCUnlock\":\"ArchaeologistSmurf\",\"DecorUnlock\":\"RuinWallWithHieroglyphicsDecor\",\"saleBanner\":\"\",\"bundleNameKey\":\"\"}",
        "{\"sku\":\"bundlepack2\",\"coins\":148000,\"smurfberries\":148000,\"UnlimitedHearts\":99,\"RainbowBubble\":99,\"HorizontalZap\":99,\"MoreBubbles\":99,\"VerticalZap\":99,\"ColorClear\":99,\"NPCUnlock\":\"ArchaeologistSmurf\",\"DecorUnlock\":\"RuinWallWithHieroglyphicsDecor\",\"saleBanner\":\"\",\"bundleNameKey\":\"\"}",
        "{\"sku\":\"bundlepack3\",\"coins\":148000,\"smurfberries\":148000,\"UnlimitedHearts\":99,\"RainbowBubble\":99,\"HorizontalZap\":99,\"MoreBubbles\":99,\"VerticalZap\":99,\"ColorClear\":99,\"NPCUnlock\":\"ArchaeologistSmurf\",\"DecorUnlock\":\"RuinWallWithHieroglyphicsDecor\",\"saleBanner\":\"\",\"bundleNameKey\":\"\"}",
        "{\"sku\":\"bundlepack4\",\"coins\":148000,\"smurfberries\":148000,\"UnlimitedHearts\":99,\"RainbowBubble\":99,\"HorizontalZap\":99,\"MoreBubbles\":99,\"VerticalZap\":99,\"ColorClear\":99,\"saleBanner\":\"\",\"bundleNameKey\":\"\"}",
        "{\"sku\":\"bundlepack5\",\"coins\":148000,\"smurfberries\":148000,\"UnlimitedHearts\":99,\"RainbowBubble\":99,\"HorizontalZap\":99,\"MoreBubbles\":99,\"VerticalZap\":99,\"ColorClear\":99,\"saleBanner\":\"\",\"bundleNameKey\":\"\"}",
        "{\"sku\":\"bundlepack6\",\"coins\":148000,\"smurfberries\":148000,\"UnlimitedHearts\":99,\"RainbowBubble\":99,\"HorizontalZap\":99,\"MoreBubbles\":99,\"VerticalZap\":99,\"ColorClear\":99,\"saleBanner\":\"\",\"bundleNameKey\":\"\"}"
    };

    /// <summary>
    /// Six coin pack offers, coinpack1 to coinpack6, each with only a sku, a coin amount and an
    /// empty saleBanner, and no smurfberry or booster data. Element order follows the pack number,
    /// so index 0 holds coinpack1.
    /// </summary>
    public static string[] CoinItemData =
    {
        "{\"sku\":\"coinpack1\",\"coins\":148000,\"saleBanner\":\"\"}",
        "{\"sku\":\"coinpack2\",\"coins\":148000,\"saleBanner\":\"\"}",
        "{\"sku\":\"coinpack3\",\"coins\":148000,\"saleBanner\":\"\"}",
        "{\"sku\":\"coinpack4\",\"coins\":148000,\"saleBanner\":\"\"}",
        "{\"sku\":\"coinpack5\",\"coins\":148000,\"saleBanner\":\"\"}",
        "{\"sku\":\"coinpack6\",\"coins\":148000,\"saleBanner\":\"\"}"
    };

    /// <summary>
    /// Three conversion offers with no sku and no banner, only a coin amount and a smurfberry
    /// amount. All three strings are identical, so they can be told apart only by their position in
    /// the array.
    /// </summary>
    public static string[] CoinConversionData =
    {
        "{\"coins\":148000,\"smurfberries\":148000}",
        "{\"coins\":148000,\"smurfberries\":148000}",
            "{\"coins\":148000,\"smurfberries\":148000}"
    };

    /// <summary>
    /// Typed default catalogue of fifteen entries in a fixed order: six BUNDLE entries at indices 0
    /// to 5, six COIN_PACK entries at 6 to 11 and three COIN_CONVERSION entries at 12 to 14. The
    /// DataType goes to the constructor and the object initialiser then assigns fields, so a value
    /// the constructor sets can be overwritten here. All readers share one List instance, so
    /// adding, removing or editing an entry through it changes what every other reader of
    /// StoreItemDataDefault sees.
    /// </summary>
    public static List<StoreItemData> StoreItemDataDefault = new List<StoreItemData>()
    {
        new StoreItemData(StoreItemData.DataType.BUNDLE)
        {
            // Each bundle sets id, skuSuffix, smurfId, decorationId, both currency values, a
            // six-entry booster dictionary and empty strings for banner and name key. The coin
            // packs further down set only id, skuSuffix and coinValue, and the conversions only
            // id, coinValue and smurfberryValue, so every other field keeps whatever StoreItemData
            // gives it by default.
            id = "BUNDLE_DEAL1",
            skuSuffix = "bundlepack1",
            smurfId = "ArchaeologistSmurf",
            decorationId = "RuinWallWithHieroglyphicsDecor",
            coinValue = 148000,
            smurfberryValue = 148000,
            boosterQuantityData = new Dictionary<BoosterType, int>()
            {
                {BoosterType.UnlimitedHearts, 99},
                {BoosterType.RainbowBubble, 99},
                {BoosterType.HorizontalZap, 99},
                {BoosterType.MoreBubbles, 99},
                {BoosterType.VerticalZap, 99},
                {BoosterType.ColorClear, 99}
            },
            saleBanner = "",
            storeItemNameKey = ""
        },
        new StoreItemData(StoreItemData.DataType.BUNDLE)
        {
            id = "BUNDLE_DEAL2",
            skuSuffix = "bundlepack2",
            smurfId = "ArchaeologistSmurf",
            decorationId = "RuinWallWithHieroglyphicsDecor",
            coinValue = 148000,
            smurfberryValue = 148000,
            boosterQuantityData = new Dictionary<BoosterType, int>()
            {
                {BoosterType.UnlimitedHearts, 99},
                {BoosterType.RainbowBubble, 99},
                {BoosterType.HorizontalZap, 99},
                {BoosterType.MoreBubbles, 99},
                {BoosterType.VerticalZap, 99},
                {BoosterType.ColorClear, 99}
            },
            saleBanner = "",
            storeItemNameKey = ""
        },
        new StoreItemData(StoreItemData.DataType.BUNDLE)
        {
            id = "BUNDLE_DEAL3",
            skuSuffix = "bundlepack3",
            smurfId = "ArchaeologistSmurf",
            decorationId = "RuinWallWithHieroglyphicsDecor",
            coinValue = 148000,
            smurfberryValue = 148000,
            boosterQuantityData = new Dictionary<BoosterType, int>()
            {
                {BoosterType.UnlimitedHearts, 99},
                {BoosterType.RainbowBubble, 99},
                {BoosterType.HorizontalZap, 99},
                {BoosterType.MoreBubbles, 99},
                {BoosterType.VerticalZap, 99},
                {BoosterType.ColorClear, 99}
            },
            saleBanner = "",
            storeItemNameKey = ""
        },
        new StoreItemData(StoreItemData.DataType.BUNDLE)
        {
            id = "BUNDLE_DEAL4",
            skuSuffix = "bundlepack4",
            smurfId = "ArchaeologistSmurf",
            decorationId = "RuinWallWithHieroglyphicsDecor",
            coinValue = 148000,
            smurfberryValue = 148000,
            boosterQuantityData = new Dictionary<BoosterType, int>()
            {
                {BoosterType.UnlimitedHearts, 99},
                {BoosterType.RainbowBubble, 99},
                {BoosterType.HorizontalZap, 99},
                {BoosterType.MoreBubbles, 99},
                {BoosterType.VerticalZap, 99},
                {BoosterType.ColorClear, 99}
            },
            saleBanner = "",
            storeItemNameKey = ""
        },
        new StoreItemData(StoreItemData.DataType.BUNDLE)
        {
            id = "BUNDLE_DEAL5",
            skuSuffix = "bundlepack5",
            smurfId = "ArchaeologistSmurf",
            decorationId = "RuinWallWithHieroglyphicsDecor",
            coinValue = 148000,
            smurfberryValue = 148000,
            boosterQuantityData = new Dictionary<BoosterType, int>()
            {
                {BoosterType.UnlimitedHearts, 99},
                {BoosterType.RainbowBubble, 99},
                {BoosterType.HorizontalZap, 99},
                {BoosterType.MoreBubbles, 99},
                {BoosterType.VerticalZap, 99},
                {BoosterType.ColorClear, 99}
            },
            saleBanner = "",
            storeItemNameKey = ""
        },
        new StoreItemData(StoreItemData.DataType.BUNDLE)
        {
            id = "BUNDLE_DEAL6",
            skuSuffix = "bundlepack6",
            smurfId = "ArchaeologistSmurf",
            decorationId = "RuinWallWithHieroglyphicsDecor",
            coinValue = 148000,
            smurfberryValue = 148000,
            boosterQuantityData = new Dictionary<BoosterType, int>()
            {
                {BoosterType.UnlimitedHearts, 99},
                {BoosterType.RainbowBubble, 99},
                {BoosterType.HorizontalZap, 99},
                {BoosterType.MoreBubbles, 99},
                {BoosterType.VerticalZap, 99},
                {BoosterType.ColorClear, 99}
            },
            saleBanner = "",
            storeItemNameKey = ""
        },
        new StoreItemData(StoreItemData.DataType.COIN_PACK)
        {
            id = "COIN_PACK1",
            skuSuffix = "coinpack1",
            coinValue = 148000
        },
        new StoreItemData(StoreItemData.DataType.COIN_PACK)
        {
            id = "COIN_PACK2",
            skuSuffix = "coinpack2",
            coinValue = 148000
        },
        new StoreItemData(StoreItemData.DataType.COIN_PACK)
        {
            id = "COIN_PACK3",
            skuSuffix = "coinpack3",
            coinValue = 148000
        },
        new StoreItemData(StoreItemData.DataType.COIN_PACK)
        {
            id = "COIN_PACK4",
            skuSuffix = "coinpack4",
            coinValue = 148000
        },
        new StoreItemData(StoreItemData.DataType.COIN_PACK)
        {
            id = "COIN_PACK5",
            skuSuffix = "coinpack5",
            coinValue = 148000
        },
        new StoreItemData(StoreItemData.DataType.COIN_PACK)
        {
            id = "COIN_PACK6",
            skuSuffix = "coinpack6",
            coinValue = 148000
        },
        new StoreItemData(StoreItemData.DataType.COIN_CONVERSION)
        {
            id = "COIN_CONVERSION1",
            coinValue = 148000,
            smurfberryValue = 148000
        },
        new StoreItemData(StoreItemData.DataType.COIN_CONVERSION)
        {
            id = "COIN_CONVERSION2",
            coinValue = 148000,
            smurfberryValue = 148000
        },
        new StoreItemData(StoreItemData.DataType.COIN_CONVERSION)
        {
            id = "COIN_CONVERSION3",
            coinValue = 148000,
            smurfberryValue = 148000
        }
    };
}
