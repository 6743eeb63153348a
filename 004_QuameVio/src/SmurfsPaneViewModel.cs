/*
 * Builds one entry for every smurf in the database, using the player's save data. A smurf is
 * unlocked when its id is in unlockedNPCs, and stored when a placemat entry lists it with location
 * "INVENTORY". An unlocked smurf that is not yet in smurfsSeenInventory is marked unseen and
 * becomes the recently unlocked id. The seen list is then overwritten with every unlocked id and
 * saved, so an unseen state shows only on the first build after an unlock. Placement requests go
 * to the constructor's callback, and the info button chains two tutorial popups, each closed
 * before the next opens.
 */
using System;
using System.Collections.Generic;
using QuameVio.Windowing;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;

public class SmurfsPaneViewModel : BaseViewModel, ISmurfsPaneViewModel
{
    private SmurfDatabase m_smurfDb;
    
    private List<SmurfsItemData> m_smurfsList;
    /// <summary>
    /// Ids of the unlocked smurfs; at the end this set becomes the saved seen list.
    /// </summary>
    private HashSet<string> m_unlockedSmurfsList;
    
    /// <summary>
    /// Empty means no smurf is waiting to be badged.
    /// </summary>
    private string m_recentlyUnlockedSmurfId = string.Empty;
    private bool m_shouldBadge;

    /// <summary>
    /// All list building, and the save write, happen inside the constructor.
    /// </summary>
    public SmurfsPaneViewModel(SmurfDatabase _smurfDatabase, bool _shouldBadge, PlayMakerFSM playMakerFsm, Action<Vector3, string> _npcPlaceActionEvent)
    {
        NpcPlaceAction = _npcPlaceActionEvent;
        SmurfDb = _smurfDatabase;
        m_shouldBadge = _shouldBadge;
        CollectionFSM = playMakerFsm;
        
        CreateSmurfsList();
    }

    private SmurfDatabase SmurfDb
    {
        get { return m_smurfDb; }
        set { SetProperty(ref m_smurfDb, value); }
    }
    
    public List<SmurfsItemData> SmurfsList => m_smurfsList;
    public string RecentlyUnlockedSmurfId => m_recentlyUnlockedSmurfId;
    public bool ShouldBadge => m_shouldBadge;
    public PlayMakerFSM CollectionFSM { get; private set; }
    
    private event Action<Vector3, string> NpcPlaceAction;

    private void CreateSmurfsList()
    {
        m_smurfsList = new List<SmurfsItemData>();
        InitializeSmurfs();
    }
    
    private void InitializeSmurfs()
    {
        var saveService = SmurfsSaveService.Instance;
        var smurfDatas = SmurfDb.GetAllSmurfs(); // all smurfs from database
        
        m_unlockedSmurfsList = new HashSet<string>();

        var data = saveService.playerData.placematPositions;

        for (int i = 0; i < smurfDatas.Count; i++)
        {
            var smurfUnlocked = false;
            var isSeen = true;

            if (saveService.playerData.unlockedNPCs.Contains(smurfDatas[i].id))
            {
                smurfUnlocked = true;
                if (!saveService.playerData.smurfsSeenInventory.Contains(smurfDatas[i].id))
                {
                    // When several smurfs are unseen, the last one in database order wins, but
                    // each of them still gets isSeen false.
                    m_recentlyUnlockedSmurfId = smurfDatas[i].id;
                    isSeen = false;
                }
                m_unlockedSmurfsList.Add(smurfDatas[i].id);
            }
            
            var isSmurfStored = false;
            // Linear scan of the placemat entries for each smurf, stopping at the first inventory
            // match.
            for (int j = 0; j < data.npcs.Length; j++)
            {
                if (data.npcs[j].npcId == smurfDatas[i].id && data.npcs[j].location == "INVENTORY")
                {
                    isSmurfStored = true;
                    break;
                }
            }

            var smurfItem = new SmurfsItemData
            {
                smurfId = smurfDatas[i].id,
                isStored = isSmurfStored,
                isUnlocked = smurfUnlocked,
                smurfData = smurfDatas[i],
                isSeenByPlayer = isSeen
            };
			
            m_smurfsList.Add(smurfItem);
        }

        // Replaces the saved list rather than merging, so it ends up holding exactly the currently
        // unlocked ids.
        saveService.playerData.smurfsSeenInventory = new List<string>(m_unlockedSmurfsList);
        saveService.Save();
    }
    
    public void PlaceSmurf(Vector3 position, string npcId)
    {
        // Does nothing when no callback was given.
        if (NpcPlaceAction != null)
            NpcPlaceAction(position, npcId);
    }

    public void InfoButtonClicked()
    {
        var ftuePopup = NewPopupService.Instance.GetPopup<FtueStoreSmurfPopUp>("FtueStoreSmurfPopUp");
        if (ftuePopup != null)
        {
            // Removing before adding keeps a single subscription when the button is pressed
            // repeatedly.
            ftuePopup.CloseEvent -= FtueStoreSmurfPopUpOnCloseEvent;
            ftuePopup.CloseEvent += FtueStoreSmurfPopUpOnCloseEvent;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(ftuePopup);
        }
    }

    /// <summary>
    /// Only the id is cleared; the isSeenByPlayer flags already built stay as they are.
    /// </summary>
    public void ClearRecent()
    {
        m_recentlyUnlockedSmurfId = string.Empty;
    }
    
     private void FtueStoreSmurfPopUpOnCloseEvent()
    {
        var ftuePopup = NewPopupService.Instance.GetPopup<FtueStoreSmurfPopUp>("FtueStoreSmurfPopUp");
        if (ftuePopup != null)
        {
            ftuePopup.CloseEvent -= FtueStoreSmurfPopUpOnCloseEvent;
            NewPopupService.Instance.ClosePopup(ftuePopup);
        }
        // The place popup opens even when the store popup could not be found.
        OpenFtuePlacePopup();
    }

    private void OpenFtuePlacePopup()
    {
        var ftuePopup = NewPopupService.Instance.GetPopup<FtuePlaceSmurfPopup>("FtuePlaceSmurfPopUp");
        if (ftuePopup != null)
        {
            ftuePopup.CloseEvent -= FtuePlaceSmurfPopupOnCloseEvent;
            ftuePopup.CloseEvent += FtuePlaceSmurfPopupOnCloseEvent;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(ftuePopup);
        }
    }

    private void FtuePlaceSmurfPopupOnCloseEvent()
    {
        var ftuePopup = NewPopupService.Instance.GetPopup<FtuePlaceSmurfPopup>("FtuePlaceSmurfPopUp");
        if (ftuePopup != null)
        {
            ftuePopup.CloseEvent -= FtuePlaceSmurfPopupOnCloseEvent;
            NewPopupService.Instance.ClosePopup(ftuePopup);
        }
    }
    
    public class SmurfsItemData
    {
        public bool isUnlocked;
        public bool isStored;
        public string smurfId = string.Empty;
        public SmurfData smurfData;
        public bool isSeenByPlayer;
    }
}
