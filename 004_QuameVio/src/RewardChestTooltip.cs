using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

/// <summary>
/// Base class for a UI tooltip defining animations and setting chest info.
/// </summary>
public class RewardChestTooltip : MonoBehaviour
{
    /// <summary>
    /// Animator bool parameter name; must match the tooltip's animator controller.
    /// </summary>
    const string isOnKey = "IsOn";

    #region Serialized fields

    [SerializeField] Animator m_animator;
    [SerializeField] GameObject m_coinsGameObject;
    [SerializeField] GameObject m_unlimitedHeartsGameObject;
    [SerializeField] GameObject m_boostersGameObject;
    [SerializeField] GameObject m_npcGameObject;
    [SerializeField] GameObject m_smurfberriesGameObject;

    [SerializeField] Text m_coinsText;
    [SerializeField] Text m_smurfberriesText;
    [SerializeField] Text m_boostersText;
    [SerializeField] Text m_unlimitedHeartsText;

    #endregion

    #region Private fields

    bool m_isOn;
   
    #endregion

    #region Properties

    /// <summary>
    /// Whether or not this tooltip is on.
    /// </summary>
    public bool isOn
    {
        get {
            return m_isOn;
        }
        
        // Every assignment pushes the value to the animator, even when it is unchanged.
        set {
            var wasOn = m_isOn;
            
            m_isOn = value;
            m_animator.SetBool(isOnKey, m_isOn);

            // recalculate layout groups if going from off to on
            if (wasOn != m_isOn && m_isOn)
            {
                RecalculateLayoutGroups();
            }
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Sets the rewards that can be displayed on this tooltip.
    /// </summary>
    /// <param name="minCoins">The min no. of coins.</param>
    /// <param name="maxCoins">The max no. of coins.</param>
    /// <param name="minUnlimitedHearts">The min no. of unlimited hearts.</param>
    /// <param name="maxUnlimitedHearts">The max no. of unlimited hearts.</param>
    /// <param name="minBoosters">The min no. of boosters.</param>
    /// <param name="maxBoosters">The max no. of boosters.</param>
    /// <param name="hasNpc">Whether or not it has an npc.</param>
    public void SetContent(int minCoins, int maxCoins, int minUnlimitedHearts, int maxUnlimitedHearts, int minBoosters, int maxBoosters, bool hasNpc, int minSmurfberries, int maxSmurfberries)
    {
        m_coinsGameObject.SetActive(minCoins > 0 || maxCoins > 0);
        m_boostersGameObject.SetActive(minBoosters > 0 || maxBoosters > 0);
        m_unlimitedHeartsGameObject.SetActive(minUnlimitedHearts > 0 || maxUnlimitedHearts > 0);
        m_npcGameObject.SetActive(hasNpc);
       
        //Set smurfberries visibility.
        m_smurfberriesGameObject.SetActive(minSmurfberries > 0 || maxSmurfberries > 0);

        // set coins
        m_coinsText.text = minCoins != maxCoins ? string.Format("x{0}-{1}", minCoins, maxCoins) : string.Format("x{0}", minCoins);

        // set smurfberries
        m_smurfberriesText.text = minSmurfberries != maxSmurfberries ? string.Format("x{0}-{1}", minSmurfberries, maxSmurfberries) :
                                                                   string.Format("x{0}", minSmurfberries);

        // set boosters
        m_boostersText.text = minBoosters != maxBoosters ? string.Format("x{0}-{1}", minBoosters, maxBoosters) :
                                                           string.Format("x{0}", minBoosters);

        // set unlimited hearts
        m_unlimitedHeartsText.text = minUnlimitedHearts != maxUnlimitedHearts ? string.Format("{0}-{1}{2}", minUnlimitedHearts, 
                                                                                              maxUnlimitedHearts, 
                                                                                              Localization.GetText("HoursAbbreviation")):
                                                                              string.Format("{0}{1}", minUnlimitedHearts, Localization.GetText("HoursAbbreviation"));
    }

    public void SetContent(PossibleRewards rewards)
    {
        SetContent(rewards.minCoins, rewards.maxCoins, rewards.minUnlimitedHearts, rewards.maxUnlimitedHearts, rewards.minAnyBooster, rewards.maxAnyBooster, rewards.hasNpc, rewards.minSmurfberries ,rewards.maxSmurfberries);
    }
    
    #endregion

    #region Private/Protected methods

    /// <summary>
    /// Force recalculation of internal layout groups.
    /// </summary>
    void RecalculateLayoutGroups()
    {
        // Includes inactive children only if active; hidden rows are skipped by
        // GetComponentsInChildren.
        var layoutGroups = GetComponentsInChildren<ILayoutGroup>();

        foreach (var layoutGroup in layoutGroups)
        {
            var mono = layoutGroup as MonoBehaviour;
            if (mono)
            {
                // Toggling enabled forces the layout group to mark itself dirty and rebuild with
                // the newly shown rows.
                mono.enabled = false;
                mono.enabled = true;
            }
        }
    }

    #endregion
}
