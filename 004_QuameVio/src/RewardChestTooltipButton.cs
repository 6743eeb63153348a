/*
 * Toggles a reward-chest tooltip when this object is clicked, and opening one tooltip closes all
 * the others through a static set shared by every instance. Awake uses the assigned tooltip or, if
 * none is set, instantiates one from Resources under the attach point and fills it with the
 * possible rewards for the chest type. Either way the tooltip joins the shared set, and OnDestroy
 * removes it again. A click sets a per-frame flag that keeps Update's mouse-release check from
 * closing the tooltip, and LateUpdate clears that flag. Starting a drag closes the tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

[RequireComponent(typeof(EventTrigger))]
public class RewardChestTooltipButton : MonoBehaviour, IPointerClickHandler, IBeginDragHandler
{
    /// <summary>
    /// Entries whose objects were destroyed compare equal to null and are skipped when other
    /// tooltips are closed.
    /// </summary>
    static HashSet<RewardChestTooltip> s_tooltips = new HashSet<RewardChestTooltip>();

    #region Serialized fields

    [SerializeField] ChestType m_chestType;
    [SerializeField] Transform m_tooltipAttachPoint;
    [SerializeField] RewardChestTooltip m_tooltipInstance;

    #endregion

    #region Private fields

    RewardChestTooltip m_tooltip;
    bool m_wasClicked;

    #endregion

    #region Properties

    /// <summary>
    /// Returns whether or not the tooltip is on.
    /// </summary>
    public bool isTooltipOn
    {
        get;
        set;
    }

    #endregion

    #region Monobehaviour methods

    void Awake()
    {
        // An assigned tooltip is used as it is: its content is not filled here, only later by
        // SetChestType.
        m_tooltip = m_tooltipInstance;
        if (m_tooltip == null)
        {
            var prefab = Resources.Load<RewardChestTooltip>("RewardChestTooltip");
            m_tooltip = Instantiate(prefab, m_tooltipAttachPoint);
            // Resetting scale and position places the new tooltip exactly on the attach point,
            // whatever transform the prefab was saved with.
            m_tooltip.transform.localScale = Vector3.one;
            m_tooltip.transform.localPosition = Vector3.zero;
            m_tooltip.gameObject.SetLayerForChildren(m_tooltipAttachPoint.gameObject.layer);

            var rewards = RewardSystemService.Instance.GetPossibleRewardsForChestType(m_chestType);
            m_tooltip.SetContent(rewards.minCoins, rewards.maxCoins, rewards.minUnlimitedHearts, rewards.maxUnlimitedHearts, rewards.minAnyBooster, rewards.maxAnyBooster, rewards.hasNpc, rewards.minSmurfberries, rewards.maxSmurfberries);
        }
        
        s_tooltips.Add(m_tooltip);
    }

    /// <summary>
    /// Sets the chest type.
    /// and update tooltip content
    /// </summary>
    /// <param name="chestType">The chest type.</param>
    public void SetChestType(ChestType chestType)
    {
        // Relies on Awake having already set m_tooltip.
        m_chestType = chestType;

        var rewards = RewardSystemService.Instance.GetPossibleRewardsForChestType(m_chestType);
        m_tooltip.SetContent(rewards.minCoins, rewards.maxCoins, rewards.minUnlimitedHearts, rewards.maxUnlimitedHearts, rewards.minAnyBooster, rewards.maxAnyBooster, rewards.hasNpc, rewards.minSmurfberries, rewards.maxSmurfberries);
    }

    void OnDestroy()
    {
        if (m_tooltip)
        {
            s_tooltips.Remove(m_tooltip);
        }
    }
    #endregion

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        m_wasClicked = true;
        
		if (!m_tooltip.isOn)
		{
			m_tooltip.isOn = true;
            DisableOtherTooltips();
        }
		else
		{
			m_tooltip.isOn = false;
		}
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        m_tooltip.isOn = false;
    }

	#region Private/Protected methods
	
    void Update()
    {
        // this is to be able to close the tooltip from other gui buttons which would override this click. this is a hack but it works ok.
        if (Input.GetMouseButtonUp(0) && !m_wasClicked)
        {
            // Any left-button release closes the tooltip unless this button's click has already
            // set m_wasClicked in the current frame.
            m_tooltip.isOn = false;
        }
    }

    void LateUpdate()
    {
        m_wasClicked = false;
    }

    void DisableOtherTooltips()
    {
        foreach (var tooltip in s_tooltips)
        {
            // Skips destroyed entries and this button's own tooltip.
            if (tooltip == null || tooltip == m_tooltip)
            {
                continue;
            }

            tooltip.isOn = false;
        }
    }

    #endregion
}
