/*
 * Declares ad event stages, ad placement locations, an IAMState enum, and three rule structs with
 * daily view limits, timers, minimum levels and install-age gates.
 */
namespace Sony
{
    public enum AdEventType
    {
        REQUESTED,
        STARTED,
        SKIPPED,
        REWARDED
    }

    /// <summary>
    /// Implicit values run from ANYREWARDED at 0 to INTERSTITIAL_POSTLVL at 9, so reordering
    /// renumbers any stored value.
    /// </summary>
    public enum AdLocation
    {
        ANYREWARDED,
        OUTOFHEARTS,
        PRELEVELBOOSTER,
        PRERANDOMBOOSTER,
        INGAMEBOOSTER,
        SECONDCHANCE,
        COLLECTIONCOINS,
        POSTLEVELDOUBLESMURFBERRY,
        INTERSTITIAL_PRELVL,
        INTERSTITIAL_POSTLVL
    }

    public enum IAMState
    {
        IDLE,
        CHECKING,
        DISPLAYED
    }

    /// <summary>
    /// Every field defaults to zero or false, so a default InterstitialRules has enabled set to
    /// false.
    /// </summary>
    public struct InterstitialRules
    {
        public bool enabled;
        public int minimumLevel;
        public int minimumAgeInDays;
        public int playsPerView;
        public int maxViewsPerDay;
        /// <summary>
        /// A plain int rather than an enum, so no compile-time check limits its range.
        /// </summary>
        public int location;
        public int iapGracePeriod;
        public int iapPriceRequirement;
    }

    public struct RewardedAdRules
    {
        public int sharedViewsPerDay;
        public int sharedTimer;
        public int minHrsSinceInstallToView;
        public int minimumLevel;
        public bool allowOutOfHearts;
        public bool allowPrelevelBooster;
        public bool allowIngameBooster;
        public bool allowSecondChance;
        public bool allowCollectionCoins;
        public bool allowEndLevelDoubleSmurfberry;
        public bool useInGameBanners;
        public int collectionTimer;
        public int collectionMaxViews;
        public int collectionMinimumLevel;
    }

    /// <summary>
    /// Repeats the first four fields of RewardedAdRules with the same names and types.
    /// </summary>
    public struct SmurfberryAdRules
    {
        public int sharedViewsPerDay;
        public int sharedTimer;
        public int minHrsSinceInstallToView;
        public int minimumLevel;
    }
}
