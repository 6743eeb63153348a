/// <summary>
/// Every reward and booster the store, the chests and the events can grant. Parsed by name from
/// the remote settings and the data files, so the names must stay as they are.
/// </summary>
public enum BoosterType
{
    None,
    RainbowBubble,
    MoreBubbles,
    MoreBubblesInGame,
    SuperFill,
    SuperFillInLevel,
    StarShower,
    HorizontalZap,
    VerticalZap,
    ColorClear,
    QueueExtend,
    IncreasedSuperFillRate,
    Twinkle,
    CoinsSingle,
    SmurfberrySingle,
    UnlimitedHearts,
    ExtraHearts,
    NPCUnlock
}
