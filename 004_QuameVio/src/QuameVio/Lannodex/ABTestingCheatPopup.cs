/*
 * A debug popup that shows forced cohort names for a set of experiment groups, one label per
 * group. Each Force method copies the given string into its matching label and changes nothing
 * else. ForceCoinBagBugToHappen writes a fixed value into secure player prefs, saves it, and then
 * resets the labels. Because OnEnable resets the labels, that reset runs every time the popup is
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class ABTestingCheatPopup : ClosePopup
    {
        /// <summary>
        /// Each of these labels must be assigned in the inspector. The Force methods write to them
        /// without a null check, so an unassigned label throws when its method is called.
        /// </summary>
        [SerializeField] private Text m_ftueForcedCohortText;
        [SerializeField] private Text m_levelStructureForcedCohortText;
        [SerializeField] private Text m_levelDataGroupCohortText;
        [SerializeField] private Text m_minimapGroupCohortText;
        [SerializeField] private Text m_streakEventGroupCohortText;
        [SerializeField] private Text m_normalQuestGroupCohortText;
        [SerializeField] private Text m_chestRewardGroupCohortText;
        [SerializeField] private Text m_iapDataGroupCohortText;
        [SerializeField] private Text m_coinStoreLayoutGroupOptionsText;
        [SerializeField] private Text m_minimapIsRogueLikeGroupCohortText;
        [SerializeField] private Text m_unlimitedHeartsEventGroupCohortText;
        [SerializeField] private Text m_levelsChallengeGroupCohortText;
        [SerializeField] private Text m_npcItemPricesGroupCohortText;
        [SerializeField] private Text m_aimlineGroupCohortText;
        [SerializeField] private Text m_levelEndActionCohortText;
        [SerializeField] private Text m_swrveAbCohortText;

        private const bool cheating = false;

        #region ForceCohorts
        /// <summary>
        /// The method takes the cohort string as given and does not check it against any list of
        /// known cohorts.
        /// </summary>
        public void ForceFTUECohort(string cohort)
        {
            m_ftueForcedCohortText.text = cohort;
        }

        public void ForceLevelStructureCohort(string cohort)
        {
            m_levelStructureForcedCohortText.text = cohort;
        }

        public void ForceLevelDataGroupCohort(string cohort)
        {
            m_levelDataGroupCohortText.text = cohort;
        }

        public void ForceMinimapGroupCohort(string cohort)
        {
            m_minimapGroupCohortText.text = cohort;
        }

        public void ForceStreakGroupCohort(string cohort)
        {
            m_streakEventGroupCohortText.text = cohort;
        }

        public void ForceNormalQuestGroupCohort(string cohort)
        {
            m_normalQuestGroupCohortText.text = cohort;
        }

        public void ForceChestRewardGroupCohort(string cohort)
        {
            m_chestRewardGroupCohortText.text = cohort;
        }

        public void ForceIAPBundleDataGroupCohort(string cohort)
        {
            m_iapDataGroupCohortText.text = cohort;
        }

        public void ForceMinimapIsRogueLikeGroupCohort(string cohort)
        {
            m_minimapIsRogueLikeGroupCohortText.text = cohort;
        }

        public void ForceUnlimitedHeartsEventGroupCohort(string cohort)
        {
            m_unlimitedHeartsEventGroupCohortText.text = cohort;
        }

        public void ForceLevelsChallengeGroupCohort(string cohort)
        {
            m_levelsChallengeGroupCohortText.text = cohort;
        }

        public void ForceNpcItemPriceGroupCohort(string cohort)
        {
            m_npcItemPricesGroupCohortText.text = cohort;
        }

        public void ForceAimlineGroupCohort(string cohort)
        {
            m_aimlineGroupCohortText.text = cohort;
        }

        /// <summary>
        /// This one writes to the label named for layout options, not to one named for a cohort.
        /// </summary>
        public void ForceCoinStoreLayoutGroupCohort(string cohort)
        {
            m_coinStoreLayoutGroupOptionsText.text = cohort;
        }

        public void ForceLevelEndActionGroupCohort(string cohort)
        {
            m_levelEndActionCohortText.text = cohort;
        }

        public void ChangeServerTimeStatus()
        {
            
        }

        public void ForceCoinBagBugToHappen()
        {
            // Stores 199 under this key. Save is called straight after SetInt so the write is
            // committed before the labels are refreshed.
            SecurePlayerPrefs.SetInt("SMURF_COINMINE_BAG", 199);
            SecurePlayerPrefs.Save();
            ResetCohortsTexts();
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Base OnEnable runs first so the parent popup setup finishes before the labels are reset.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            ResetCohortsTexts();
        }
        #endregion

        #region Private methods

        private void ResetCohortsTexts()
        {
        }
        #endregion
    }
}
