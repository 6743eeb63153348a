/*
 * Holds the location pane's state: the location list from the database, the state machine and the
 * first-time-user flag given at construction. It also keeps dictionaries from location id to item
 * views and item view models, which start empty and are exposed by reference so callers can fill
 * them. Clicks are forwarded to a callback supplied at construction.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using QuameVio;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;

public class LocationsPaneViewModel : BaseViewModel, ILocationsPaneViewModel
{
    private Dictionary<string, LocationItemView> m_locationItemViews;
    private Dictionary<string, ILocationItemViewModel> m_locationItemViewModels;
    private PlayMakerFSM m_collectionFSM;

    private bool m_shouldShowFTUELocation;

    public LocationsPaneViewModel(PlayMakerFSM _collectionFsm, bool _shouldShowFtueLocation, Action _locationClickedAction)
    {
        LocationClickedEvent = _locationClickedAction;
        m_collectionFSM = _collectionFsm;
        m_locationItemViews = new Dictionary<string, LocationItemView>();
        m_locationItemViewModels = new Dictionary<string, ILocationItemViewModel>();
        m_shouldShowFTUELocation = _shouldShowFtueLocation;
    }

    public Dictionary<string, LocationItemView> LocationItemViews
    {
        get { return m_locationItemViews; }
    }

    public Dictionary<string, ILocationItemViewModel> LocationItemViewModels
    {
        get { return m_locationItemViewModels; }
    }

    public CollectionLocationData[] GetAllLocations()
    {
        return CollectionLocationDatabase.Instance.GetAllLocations();
    }

    public PlayMakerFSM CollectionFSM
    {
        get { return m_collectionFSM; }
    }

    public bool ShouldShowFTUELocation
    {
        get { return m_shouldShowFTUELocation; }
    }

    private event Action LocationClickedEvent;
    

    public void HandleLocationClicked()
    {
        if (LocationClickedEvent != null)
        {
            LocationClickedEvent();
        }
    }
    
    public void FtueButtonClicked()
    {
        // Requires an entry keyed "winterLocation", or the dictionary indexer throws
        // KeyNotFoundException. The entry's own click throttle and same-location check still
        // apply.
        LocationItemViewModels["winterLocation"].GoToLocation(); 
    }
    
    public void SaveLocationSeen(string locationId)
    {
        // Adds the id only if it is absent; it does not save.
        SmurfsSaveService.Instance.playerData.locationsSeenInventory.AddDistinct(locationId);
    }
}
