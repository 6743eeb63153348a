/*
 * Fills the prize window's reward slots from the current event's reward data the first time this
 * component is enabled. Slot i shows booster i when one exists and is cleared with null otherwise.
 * If no data or no boosters come back, the slots are left as they were, yet the loaded flag is
 * still set, so later enables do not query again.
 */
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SmurfsMinimapEventPrizeWindowPopup : MonoBehaviour
    {
        #region SF Fields

        //Serialized fields
        [SerializeField]
        private SingleItemRewardHud[] m_singleItemRewards;
        #endregion

        #region Private Fields
        private RewardData m_rewardData;
        private bool m_rewardDataLoaded = false;
        #endregion
        #region Monobehaviour
        //MonoBehaviour Methods
        private void OnEnable()
        {
            if (!m_rewardDataLoaded)
            {
                //Get reward data
                m_rewardData = QuameVio.MinimapEvent.MinimapEventManager.Instance.GetRewardDataForCurrentEvent();
                if (m_rewardData != null && m_rewardData.boosters.Count > 0)
                {
                    for (int i = 0; i < m_singleItemRewards.Length; i++)
                    {
                        if (i < m_singleItemRewards.Length)
                        {
                            if (i < m_rewardData.boosters.Count)
                            {
                                // E.g. with four slots and two boosters, slots 0 and 1 get data
                                // and slots 2 and 3 get null.
                                m_singleItemRewards[i].UpdateData(m_rewardData.boosters[i]);
                            }
                            else
                            {
                                m_singleItemRewards[i].UpdateData(null);
                            }
                        }
                    }
                }
                m_rewardDataLoaded = true;
            }
        }
        #endregion
    }
}
