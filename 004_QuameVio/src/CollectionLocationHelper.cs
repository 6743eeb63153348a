/*
 * Starts a timed sale for a collection location in the player's save data, unless one is already
 * running. The stored location id and end time (kept as DateTime ticks) are checked against the
 * server clock. A new sale is written only when no sale is active and the LOCATION_SALE_TIME
 * constant gives a positive number of hours. The new end time is server time plus that many hours.
 * Bad arguments are logged; the other early exits return without logging.
 */
using System;
using UnityEngine;

public static class CollectionLocationHelper
{
    const string TAG = "CollectionLocationHelper";

    public static void StartLocationSaleIfNoneRunning(string newLocationIdForSale, QuameVio.Lannodex.SmurfsSaveService saveService)
    {
        if(string.IsNullOrEmpty(newLocationIdForSale))
        {
            LogIt.Error(TAG, "Cannot start a new location sale for a missing newLocationIdForSale");
            return;
        }
        
        if(saveService == null || saveService.playerData == null)
        {
            LogIt.Error(TAG, "Cannot start a new location sale with missing playerData");
            return;
        }

        bool hasLocationSaleSet = !string.IsNullOrEmpty(saveService.playerData.NewLocationIdForSale);
        DateTime newLocationSaleEndTime = new DateTime(saveService.playerData.NewLocationSaleEndTime);
        DateTime serverTime = ServerTime.GetCurrentServerDateTime();
        bool checkSaleTimeEnded = serverTime > newLocationSaleEndTime;
        // An existing sale blocks a new one only when its id is set and its end time is still
        // ahead of server time; an expired sale is simply overwritten.
        bool saleRunning = hasLocationSaleSet && !checkSaleTimeEnded;
        if(saleRunning)
        {
            return;
        }

        if(!GameConstants.ConstantsLoaded)
        {
            return;
        }

        if(!GameConstants.TryGetInt("LOCATION_SALE_TIME", out int newLocationSaleDurationHours))
        {
            return;
        }

        TimeSpan newLocationSaleDuration = new TimeSpan(newLocationSaleDurationHours, 0, 0);
        if(newLocationSaleDuration <= TimeSpan.Zero)
        {
            return;
        }

        // Set a new sale
        saveService.playerData.NewLocationIdForSale = newLocationIdForSale;
        newLocationSaleEndTime = serverTime + newLocationSaleDuration;
        saveService.playerData.NewLocationSaleEndTime = newLocationSaleEndTime.Ticks;

        LogIt.Garth(TAG, $"Set new location sale for {newLocationIdForSale} to end at {newLocationSaleEndTime}");
    }


}
