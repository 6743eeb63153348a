/*
 * Lists the contexts a load time can be tracked under, with NONE as zero.
 */
namespace Sony
{
    public enum LoadTimeTrackType
    {
        NONE = 0,
        PAPASQUEST = 1,
        INFINITYMODE = 2,
        FRIENDCOLLECTION = 3,
        LAUNCHPLAY = 4,
        PLAYCOLLECTION = 5,
        COLLECTIONPRELEVEL = 6,
        REPLAYPRELEVEL = 7,
        GAMECOLLECTION = 8
    }
}
