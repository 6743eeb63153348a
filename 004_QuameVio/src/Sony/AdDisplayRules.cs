/*
 * Holds ad display settings as plain public fields: view limits, timers, a minimum install age in
 * hours, a minimum level, and on/off switches for several places where an ad may be shown.
 */
namespace Sony{
    public struct AdDisplayRules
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
        public bool useInGameBanners;
        public int collectionTimer;
        public int collectionMaxViews;
        public bool collectionResetsAtMidnight;
    }
}
