/*
 * Backs one entry in the location list. At construction it snapshots whether the location is
 * locked and whether it is the player's current location. A click switches the current location:
 * it closes all popups, saves, writes the new current location id, records the location as seen,
 * saves again and sends the background-change event to the state machine it was given. The seen
 * and first-seen flags are read live from the save data instead of being cached.
 */
using System;
using JetBrains.Annotations;
using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;

public class LocationItemViewModel : BaseViewModel, ILocationItemViewModel
{
    private string m_locationNameLocalizationId;
    private bool m_locationIsLocked;
    private bool m_isCurrentLocation;
    private string m_thumbnailFilename;
    private CollectionLocationData m_locationData;
    public event Action LocationClickedEvent;
    private int m_unlockLevelNumber;
    // Local var to tell us if this is a placeholder prop for "Coming soon" locations from previous version builds
    private bool m_isComingSoonObject;
    /// <summary>
    /// Static, so it is shared by every entry. The 50-frame guard therefore throttles clicks across
    /// all locations: if one click is accepted at frame 100, any click on any entry before frame
    /// 150 is ignored.
    /// </summary>
    private static int lastClickedFrame;

    /// <summary>
    /// PlayMaker FSM to control UI location transitions and backgrounds
    /// </summary>
    private readonly PlayMakerFSM m_collectionFsm;

    public LocationItemViewModel(
        CollectionLocationData locationData,
        PlayMakerFSM collectionFsm,
        bool isComingSoonObject)
    {
        m_locationData = locationData;
        m_collectionFsm = collectionFsm;

        LocationNameLocalizationId = m_locationData.NameLocalizationId;
        // Computed once here; unlocking the location later does not change this value.
        LocationIsLocked = !CollectionLocationDatabase.IsUnlocked(locationData, SmurfsSaveService.Instance.playerData);
        IsCurrentLocation = GetIsCurrentLocation();
        ThumbnailFilename = m_locationData.ThumbnailFilename;
        UnlockLevelNumber = m_locationData.RequiredLevelNumber;
        m_isComingSoonObject = isComingSoonObject;
    }

    public string LocationNameLocalizationId
    {
        get { return m_locationNameLocalizationId; }
        private set { SetProperty(ref m_locationNameLocalizationId, value); }
    }

    public bool LocationIsLocked
    {
        get { return m_locationIsLocked; }
        private set
        {
            LogIt.Garth(this, "Setting LocationisLocked for " + m_locationData.Id + " to " + value);
            SetProperty(ref m_locationIsLocked, value);
        }
    }

    public bool IsCurrentLocation
    {
        get { return m_isCurrentLocation; }
        private set { SetProperty(ref m_isCurrentLocation, value); }
    }

    public string ThumbnailFilename
    {
        get { return m_thumbnailFilename; }
        private set { SetProperty(ref m_thumbnailFilename, value); }
    }

    public bool IsLocationSeen
    {
        get { return SmurfsSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id); }
    }

    public bool IsLocationSeenFirstTime
    {
        get { return SmurfsSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Contains(m_locationData.Id); }
        // The assigned value is ignored. Any assignment, false included, adds the id once.
        set
        {
            if (!SmurfsSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Contains(m_locationData.Id))
            {
                SmurfsSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Add(m_locationData.Id);
            }
        }
    }

    public void GoToLocation()
    {
        if (Time.frameCount < lastClickedFrame + 50) {
            LogIt.Log("LocationItemViewModel", "Clicking way too early.");
            return;
        }

        lastClickedFrame = Time.frameCount;

        // Raised before the same-location check, so clicking the current location still notifies
        // listeners but changes nothing else.
        if (this.LocationClickedEvent != null)
        {
            this.LocationClickedEvent();
        }

        if (SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId == m_locationData.Id)
        {
            return;
        }

        NewPopupService.Instance.CloseAllPopups();
        SmurfsSaveService.Instance.Save();

        SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId = m_locationData.Id;

        if (!SmurfsSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id))
        {
            SmurfsSaveService.Instance.playerData.locationsSeenInventory.Add(m_locationData.Id);
        }

        SmurfsSaveService.Instance.Save();

        const string EventName = "LocationBackgroundChange";
        m_collectionFsm.SendEvent(EventName);
    }

    private bool GetIsCurrentLocation()
    {
        // Logs an error and returns false when the save data or the location id is missing.
        if (SmurfsSaveService.Instance == null || SmurfsSaveService.Instance.playerData == null)
        {
            LogIt.Error(this, "cannot find playerData");
            return false;
        }

        string locationId = m_locationData.Id;
        if (string.IsNullOrEmpty(locationId))
        {
            LogIt.Error(this, "missing locationId");
            return false;
        }

        string currentLocationId = SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;

        return locationId == currentLocationId;
    }

    public int UnlockLevelNumber
    {
        get { return m_unlockLevelNumber; }
        private set { SetProperty(ref m_unlockLevelNumber, value); }
    }

    public bool IsComingSoon
    {
        get { return m_isComingSoonObject; }
    }
}
