/*
 * Holds one flash sale offer's settings and decides whether it may be shown, checking the view and
 * purchase counters kept in PlayerPrefs against its limits and the current UTC time against its
 * active window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlashSaleIAMData
{
    public DateTimeOffset activeStartDate;

    public DateTimeOffset activeEndDate;

    public string sku;

    public int coins;

    public string discountKey;

    public Dictionary<BoosterType, int> boosterRewards;

    public int maxViewCount;

    public int maxPuchaseCount;

    /// <summary>
    /// Both window bounds are inclusive; a limit of 0 hides the offer, since the stored counters
    /// start at 0 and are only ever incremented.
    /// </summary>
    public bool IsAllowedToBeShown()
    {
        return (maxViewCount > PlayerPrefs.GetInt("FlashSaleIAMViewCount", 0))
            && (activeStartDate <= DateTimeOffset.UtcNow)
            && (activeEndDate >= DateTimeOffset.UtcNow)
            && (maxPuchaseCount > PlayerPrefs.GetInt("FlashSaleIAMPurchaseCount", 0));
    }
}
