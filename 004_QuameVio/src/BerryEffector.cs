/// <summary>
/// Why the berry count changed, as sent to the analytics.
/// </summary>
public enum BerryEffector
{
    IGNORE,
    OTHER,
    NEWPLAYER,
    BUSH,
    LEVELWIN,
    VIDEO_AD,
    BUYBERRIES,
    COINCONVERSION,
    DECORPURCHASE,
    ONETIMECHANGE,
    HEFTYCHALLENGE,
    GIFTSEASONAL,
    DAILYGIFT,
    NORMALPAPAQUESTV2REWARD,
    MINIMAP
}
