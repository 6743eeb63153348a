/// <summary>
/// Declares cell match states, player gift kinds, reward sequence sources, load-time tracking of
/// moves between scenes, and texture formats.
/// </summary>
internal enum MatchState
{
    HasSymbol = 1,
    HasMatch = 2,
    /// <summary>
    /// 3 equals HasSymbol (1) combined with HasMatch (2), so these values work as bits.
    /// </summary>
    HasSymbolAndMatch = 3
}

public enum PlayerGiftType
{
    COINS,
    HEARTS
}

public enum RewardSequenceType
{
    DAILYGIFT,
    PAPAQUEST,
    HEFTYSCHALLENGE,
    SEASONAL,
    MISSION,
    MINIMAP,
    IAP,
    VIDEO_AD,
    SECONDCHANCE,
    OTHER,
    LEVEL
}

public enum LoadTimeTrackType
{
    NONE,
    LAUNCH_TITLE,
    TITLE_COLLECTION,
    COLLECTION_GAME,
    COLLECTION_MINIMAP,
    COLLECTION_FRIEND,
    GAME_GAME,
    GAME_COLLECTION,
    GAME_MINIMAP,
    MINIMAP_GAME,
    MINIMAP_COLLECTION,
    FRIEND_COLLECTION
}

public enum TextureType
{
    UNKNOWN,
    PNG,
    JPG
}
