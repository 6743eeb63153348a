/*
 * Selects string similarity measures, plus case sensitivity, and tolerance levels from Strong to
 * Manual.
 */
namespace FuzzyString
{
    /// <summary>
    /// The values are sequential and are not bit flags. OR-ing UseJaccardDistance (1) with
    /// UseJaroDistance (2) gives 3, which is UseJaroWinklerDistance.
    /// </summary>
    public enum FuzzyStringComparisonOptions
    {
        UseHammingDistance = 0,
        UseJaccardDistance = 1,
        UseJaroDistance = 2,
        UseJaroWinklerDistance = 3,
        UseLevenshteinDistance = 4,
        UseLongestCommonSubsequence = 5,
        UseLongestCommonSubstring = 6,
        UseNormalizedLevenshteinDistance = 7,
        UseOverlapCoefficient = 8,
        UseRatcliffObershelpSimilarity = 9,
        UseSorensenDiceDistance = 10,
        UseTanimotoCoefficient = 11,
        CaseSensitive = 12
    }

    public enum FuzzyStringComparisonTolerance
    {
        Strong = 0,
        Normal = 1,
        Weak = 2,
        Manual = 3
    }
}
