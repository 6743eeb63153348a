/*
 * Singleton that picks the active flash sale offer from Swrve resources each time game constants
 * finish loading. LoadIAMFromSwrve checks resources named FLASH_SALE_IAM_1, _2 and so on until one
 * is missing, skips those that are disabled or whose dates are unparsed or do not cover the
 * current time, and keeps the first one that passes. When that offer's start date differs from the
 * stored sale id, the PlayerPrefs view and purchase counters are reset, so each new sale starts
 * with fresh limits.
 */
using System;
using SwrveUnity.ResourceManager;
using UnityEngine;

public class IAMSaleManager : MonoBehaviour
{
    private static IAMSaleManager s_instance;

    public static IAMSaleManager Instance { get { return s_instance; } }

    public FlashSaleIAMData ActiveFlashSaleIAM { get; private set; }

    /// <summary>
    /// Instance stays null until this runs. Unity calls OnEnable during AddComponent, so the
    /// constants-loaded subscription is already in place when this returns.
    /// </summary>
    public static void CreateInstance()
    {
        GameObject go = new GameObject("IAMSaleManager");
        s_instance = go.AddComponent<IAMSaleManager>();
        GameObject.DontDestroyOnLoad(go);
    }

    private void OnEnable()
    {
        GameConstants.ConstantsLoadedEvent += LoadIAMFromSwrve;
    }

    private void OnDisable()
    {
        GameConstants.ConstantsLoadedEvent -= LoadIAMFromSwrve;
    }

    private void LoadIAMFromSwrve()
    {
        SwrveResourceManager resourceManager = SwrveComponent.Instance.SDK.ResourceManager;

        bool isLoadingIAM = true;
        int iamTryCount = 1;

        // Cleared first, so if no resource qualifies the property stays null and no flash sale
        // popup is shown.
        ActiveFlashSaleIAM = null;

        while (isLoadingIAM)
        {
            SwrveResource resource = resourceManager.GetResource($"FLASH_SALE_IAM_{iamTryCount}");
            if (resource == null)
            {
                isLoadingIAM = false;
                break;
            }

            // A missing isEnabled attribute counts as "false"; any other value, in any case,
            // counts as enabled.
            if (resource.GetAttribute("isEnabled", "false").ToLower().Equals("false"))
            {
                iamTryCount++;
                continue;
            }

            DateTimeOffset startDate;
            // When TryParse fails, the out value is default(DateTimeOffset), which equals
            // MinValue; the checks below treat that as "no date".
            DateTimeOffset endDate = DateTimeOffset.MinValue;
            if (DateTimeOffset.TryParse(resource.GetAttribute("startDate", string.Empty), out startDate))
            {
                // ToOffset changes only the offset shown, not the instant, so the comparisons are
                // unaffected; it does change the text of the sale key built below.
                startDate = startDate.ToOffset(new TimeSpan(-8, 0, 0));
            }

            if (DateTimeOffset.TryParse(resource.GetAttribute("endDate", string.Empty), out endDate))
            {
                endDate = endDate.ToOffset(new TimeSpan(-8, 0, 0));
            }

            // A start date in the future or missing moves on to the next index rather than ending
            // the search, so a later resource can still become active.
            if (startDate == DateTimeOffset.MinValue || startDate > DateTimeOffset.UtcNow)
            {
                iamTryCount++;
                continue;
            }
            else if (endDate == DateTimeOffset.MinValue || endDate < DateTimeOffset.UtcNow)
            {
                iamTryCount++;
                continue;
            }

            FlashSaleIAMData iamData = new FlashSaleIAMData();
            iamData.activeStartDate = startDate;
            iamData.activeEndDate = endDate;
            iamData.sku = resource.GetAttribute("sku", string.Empty);
            iamData.coins = resource.GetAttribute("coins", 0);
            iamData.maxViewCount = resource.GetAttribute("maxViewCount", 0);
            iamData.boosterRewards = GameConstantsUtils.GetBoostersQuantityFromDictionary(resource.Attributes);
            iamData.discountKey = resource.GetAttribute("discountKey", "NO_DISCOUNT_KEY");
            iamData.maxPuchaseCount = resource.GetAttribute("maxPurchaseCount", 0);

            ActiveFlashSaleIAM = iamData;

            // The sale is identified by its start date text, so any change to the start date
            // resets both counters, and reloading the same sale keeps them.
            string key = "SALE_" + iamData.activeStartDate.ToString();
            if (PlayerPrefs.GetString("FlashSaleIAMId", string.Empty) != key)
            {
                PlayerPrefs.SetString("FlashSaleIAMId", key);
                PlayerPrefs.SetInt("FlashSaleIAMPurchaseCount", 0);
                PlayerPrefs.SetInt("FlashSaleIAMViewCount", 0);
                PlayerPrefs.Save();
            }

            // The first qualifying resource wins; higher indexes are not checked.
            break;
        }
    }
}
