/*
 * Holds the display state of one NPC entry, such as its price, stored count and unlock and seen
 * flags, and passes place and buy clicks back to callbacks supplied at construction. Every
 * property has a private setter and is set only in a constructor, so the state is fixed once
 * built. A buy click without a positive price opens a tooltip instead of reaching the buy
 * callback.
 */
using UnityEngine;
using System;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using QuameVio.Frameworks.Localization;
using QuameVio.ToolTips;

public class NpcItemViewModel : BaseViewModel, INpcItemViewModel
{
    #region Events

	/// <summary>
	/// Both events hold the constructor's callbacks directly. Either may be null, and each click
	/// method checks before invoking.
	/// </summary>
	private event Action<Vector3, string> PlaceClickedEvent;

    private event Action BuyButtonClickedEvent;

    #endregion

	#region Model properties

    public BasePlaceableData NpcData { get; private set; }

    public NpcType NpcType { get; private set; }

    public int NpcPrice { get; private set; }

	public bool IsStored { get; private set; }

	public int QuantityStored { get; private set; }

	public bool IsUnlocked { get; private set; }

    public bool IsRecentlyUnlocked { get; private set; }

    public bool isBuyable { get; private set; }

    public bool IsSeenByPlayer { get; private set; }

	public bool IsQuestObject { get; private set; }

    
    #endregion

    #region Constructor

    /// <summary>
    /// In this shorter overload QuantityStored stays 0 and IsQuestObject stays false.
    /// </summary>
    public NpcItemViewModel(BasePlaceableData _npcData, NpcType _npcType, int _npcItemPrice, bool _isStored, bool _isUnlocked, bool _isBuyable, bool _isRecentlyUnlocked, bool _isSeenByPlayer,
                                Action<Vector3, string> _placeClickedCallbackAction, Action _buyClickedCallbackAction)
    {
        this.NpcData = _npcData;
        this.NpcType = _npcType;
        this.NpcPrice = _npcItemPrice;
        this.IsStored = _isStored;
        this.IsUnlocked = _isUnlocked;
        this.isBuyable = _isBuyable;
        this.IsRecentlyUnlocked = _isRecentlyUnlocked;
        this.IsSeenByPlayer = _isSeenByPlayer;

        this.PlaceClickedEvent = _placeClickedCallbackAction;
        this.BuyButtonClickedEvent = _buyClickedCallbackAction;
    }

	/// <summary>
	/// This overload also fills the quest flag and the stored quantity; the other values are copied
	/// the same way.
	/// </summary>
	public NpcItemViewModel(BasePlaceableData npcData, NpcType npcType, int _npcItemPrice, bool _isStored, bool _isQuestObject, int quantityStored, bool _isUnlocked, bool _isBuyable, bool _isRecentlyUnlocked, bool _isSeenByPlayer,
							Action<Vector3, string> _placeClickedCallbackAction, Action _buyClickedCallbackAction)
	{
		this.NpcData = npcData;
		this.NpcType = npcType;
		this.NpcPrice = _npcItemPrice;
		this.IsStored = _isStored;
		this.QuantityStored = quantityStored;
		this.IsUnlocked = _isUnlocked;
		this.isBuyable = _isBuyable;
		this.IsQuestObject = _isQuestObject;
		this.IsRecentlyUnlocked = _isRecentlyUnlocked;
		this.IsSeenByPlayer = _isSeenByPlayer;

		this.PlaceClickedEvent = _placeClickedCallbackAction;
		this.BuyButtonClickedEvent = _buyClickedCallbackAction;
	}

    #endregion

    #region INpcItemViewModelModel implementation

    public void PlaceClicked(Vector3 position, string npcId)
	{
		if (this.PlaceClickedEvent != null)
		{
			this.PlaceClickedEvent(position, npcId);
		}
	}

    public void BuyClicked(Vector3 toolTipPosition)
    {
        // A price of zero or below, for example 0, takes the tooltip path. The text tooltip
        // fetched as "MaxMivilinText" gets its text id replaced and opens at toolTipPosition, and
        // the buy callback is not called.
        if(NpcPrice <= 0)
        {
            ToolTipText toolTipText = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
            toolTipText.toolTipText.id = "PurchaseUniqueNPC_DecorationPaneItem";
            ToolTipService.instance.OpenAt(toolTipText, toolTipPosition);
            return;
        }
        if (this.BuyButtonClickedEvent != null)
            this.BuyButtonClickedEvent();
    }

    #endregion
}
