using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// store item data
/// </summary>
public class StoreItemData
{
    public enum DataType
    {
        LTO_BUNDLE = 0,
        BUNDLE,
        COIN_PACK,
        COIN_CONVERSION,
        NONE
    }

    /// <summary>
    /// Not used as of 2.02
    /// </summary>
    [System.ObsoleteAttribute("Not used as of 2.02", false)]
    public bool isEnabled;
    public string id; // = index, must be unique
    public string skuSuffix;
    public string saleSkuSuffix;
    public int ltoSlot = int.MaxValue; //lightning sale slot, lower value get placed first
    public int ltoSlotPriority = int.MaxValue; //lightning sale slot priority, caused by when a lightning sale replace slot by higher value
    public int coinValue;
    public int saleCoinValue;
    public int smurfberryValue;
    public string saleBanner;
    public string storeItemNameKey;

    public Dictionary<BoosterType, int> boosterQuantityData; // smurfball quantity [for iap item display name]
    public List<string> smurfIdList;
    public List<List<string>> smurfIdBackups;
    public string smurfId;
    public string decorationId;
    public Dictionary<string, int> decorationIdList; // decoration item and its qunatity
    public DataType dataType;

    public DateTimeOffset limitedTimeOfferStartTime;
    public DateTimeOffset limitedTimeOfferEndTime;

    public string replaceBundlePackId; // The bundle that this LOT replaces
    public string saleId; // The corresponding sale Bundle pack ID for this LOT.

    public StoreItemData(DataType dataType)
    {
        this.dataType = dataType;
    }

    /// <summary>
    /// Returns true if, for some index i, every backup list (or, without backups, the list itself)
    /// holds an unlocked id at i. As a side effect it overwrites smurfIdList[i] with the last
    /// backup id checked.
    /// </summary>
    public bool HasOwnedMivilin(List<string> unlockedNpcs)
    {
        bool ownedMivilin = false;
        if (smurfIdList != null && smurfIdList.Count > 0)
        {
            //iterate through all npc
            for (int i = 0; i < smurfIdList.Count; i++)
            {
                // Despite its name, this flag becomes true as soon as any backup variant at index
                // i is still locked.
                bool allNpcUnlocked = false;

                //iterate through all alternative variation unless no variantion can unlock npc
                foreach (List<string> backup in smurfIdBackups.Count > 0 ? smurfIdBackups : new List<List<string>> { smurfIdList })
                {
                    // Every backup list must have at least as many entries as smurfIdList; a
                    // shorter one throws here.
                    smurfIdList[i] = backup[i];
                    if (!unlockedNpcs.Contains(backup[i]))
                    {
                        allNpcUnlocked = true;
                        break;
                    }
                }

                //if any one of the npc is unlocked, no need to check others
                if (!allNpcUnlocked)
                {
                    ownedMivilin = true;
                    break;
                }
            }
        }

        return ownedMivilin;
    }
}
