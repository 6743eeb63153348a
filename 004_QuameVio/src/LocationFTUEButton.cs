/*
 * Switches the collection screen to this button's configured location: it closes every popup,
 * stores the id as the current collection location, adds it once to the seen list, then sends the
 * background-change event to the state machine on the scene object found by name.
 */
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;

public class LocationFTUEButton : MonoBehaviour
{
    [SerializeField]
    private string m_locationID;

    private const string EventName = "LocationBackgroundChange";

    public void OnClick()
    {
        NewPopupService.Instance.CloseAllPopups();

        SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId = m_locationID;
        if (!SmurfsSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationID))
        {
            SmurfsSaveService.Instance.playerData.locationsSeenInventory.Add(m_locationID);
        }

        // Go back to the Collection FSM
        var collectionController = GameObject.Find("CollectionController");
        collectionController.GetComponent<PlayMakerFSM>().SendEvent(EventName);
    }
}
