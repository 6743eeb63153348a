/*
 * Displays one active quest as a UI row. Init fills in the title, description, progress text,
 * reward chest icons and a fill meter. It then picks an animator state by comparing current
 * progress with the progress last shown for that quest, which is stored in PlayerPrefs. The
 * collect button stays disabled until a completion state is reached. Reset and collect clicks are
 * forwarded through events that carry this item, so a listener can read its quest.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using System.Text.RegularExpressions;

namespace QuameVio.Lannodex
{
    public class ActiveQuestItem : MonoBehaviour
    {
        [SerializeField]
        private Animator m_animator = null;
        [SerializeField]
        private Text m_titleText = null;
        [SerializeField]
        private Text m_descriptionText = null;
        [SerializeField]
        private Text m_progressText = null;
        [SerializeField]
        private BubbleShooter.ImageFillMeter m_fillImage = null;
        [SerializeField]
        private Image m_rewardImage = null;
        [SerializeField]
        private Image m_rewardImageOpen = null;
        [SerializeField]
        private IconDatabase m_iconDatabase = null;
        [SerializeField]
        private Button m_resetButton = null;
        [SerializeField]
        private RewardChestTooltipButton m_toolTipButton = null;
        [SerializeField]
        private Button m_collectButton = null;
        [SerializeField]
        private AudioClip m_newQuestSfx = null;
        
        public Quest quest { get; private set; }
        public event Action<ActiveQuestItem> ResetEvent;
        public event Action<ActiveQuestItem> CollectEvent;

        private void Start()
        {
            m_resetButton.onClick.AddListener(OnResetClicked);
            m_collectButton.onClick.AddListener(OnCollectClicked);
        }

        public void Init(Quest quest)
        {
            this.quest = quest;

            m_titleText.text = Localization.GetText(quest.questData.titleLocalizationId);

            // Decoration quests fill the "[x]" and "[itemName]" placeholders with the goal amount
            // and the decoration's localized name. If the decoration lookup fails, the description
            // text is left as it was.
            if (quest.questData.questType == QuestType.placeDecoration)
            {
                DecorationData decorationData;
                if (SmurfDatabase.Instance.TryGetDecorationData(this.quest.questData.decorationId, out decorationData))
                {
                    string name = Localization.GetText(decorationData.nameLocalizationId);
                    m_descriptionText.text = Localization.GetText(quest.questData.descriptionLocalizationId).Replace("[x]", this.quest.questData.goalAmount.ToString())
                                                                                        .Replace("[itemName]", name);
                }
            }
            else
            {
                string str = Localization.GetText(quest.questData.descriptionLocalizationId);

                // The pattern needs at least two digits, optionally split by one space. In "Pop 1
                // 000 bubbles" with goal 2500, "1 000" is replaced by the localized 2500. A lone
                // single digit such as "5" does not match and stays.
                var regex = new Regex("([0-9]){1,}( )?([0-9]){1,}");
                var parameterLocalized = Localization.ConvertInt(quest.questData.goalAmount);
                str = regex.Replace(str, parameterLocalized, 1); //Replace original with parameter, only first occurence

                m_descriptionText.text = str;
            }

            m_progressText.text = $"{quest.progress}/{quest.questData.goalAmount}";

            SetRewardIcon(quest.questData.rewardType);
            m_toolTipButton.SetChestType(quest.questData.rewardType);

            // This is the progress last displayed for this quest id, defaulting to 0, and the
            // meter animates from it to the current value. For example, 3 then 5 with goal 10
            // gives 0.3 to 0.5, and the float cast keeps 3/10 from becoming 0.
            int previousProgress = PlayerPrefs.GetInt("lastSeenProgress_" + quest.questData.id, 0);
            m_fillImage.SetInitialValue((float)previousProgress / quest.questData.goalAmount);
            m_fillImage.fillAmount = (float)quest.progress / quest.questData.goalAmount;
            // Saving now means the next Init starts the meter from this value instead of replaying
            // the same gain.
            PlayerPrefs.SetInt("lastSeenProgress_" + quest.questData.id, quest.progress);

            m_collectButton.interactable = false;

            // Order matters here. A drop below the saved value plays the reset animation, and a
            // saved value already at the goal jumps straight to the completed state. Only a goal
            // reached since the last display plays Complete, delayed 0.5 s through Invoke by
            // method name.
            if (quest.progress < previousProgress)
            {
                ResetAnimation();
            }
            else if (previousProgress >= quest.questData.goalAmount)
            {
                InstantComplete();
            }
            else if (quest.progress >= quest.questData.goalAmount)
            {
                Invoke(nameof(Complete), 0.5f);
            }
        }

        public void SetCanReset(bool canReset)
        {
            m_resetButton.gameObject.SetActive(canReset);
        }

        private void SetRewardIcon(ChestType chestType)
        {
            // Chest types not listed here leave both sprites as they were; Jeweled uses the event
            // chest icons.
            if (chestType == ChestType.Wood)
            {
                m_rewardImage.sprite = m_iconDatabase.GetIcon("WoodChest");
                m_rewardImageOpen.sprite = m_iconDatabase.GetIcon("WoodChest_Open");
            }
            else if (chestType == ChestType.Silver)
            {
                m_rewardImage.sprite = m_iconDatabase.GetIcon("SilverChest");
                m_rewardImageOpen.sprite = m_iconDatabase.GetIcon("SilverChest_Open");
            }
            else if (chestType == ChestType.Gold)
            {
                m_rewardImage.sprite = m_iconDatabase.GetIcon("GoldChest");
                m_rewardImageOpen.sprite = m_iconDatabase.GetIcon("GoldChest_Open");
            }
            else if (chestType == ChestType.Jeweled)
            {
                m_rewardImage.sprite = m_iconDatabase.GetIcon("EventChest");
                m_rewardImageOpen.sprite = m_iconDatabase.GetIcon("EventChest_Open");
            }
        }
        public void Close()
        {
            m_animator.SetTrigger("Close");
        }

        public void SetNewQuest(bool isNew)
        {
            m_animator.SetBool("NewQuest", isNew);
            // The sound plays only when the flag is turned on, not when it is cleared.
            if (isNew)
                AudioManager.instance.PlaySoundEffect(m_newQuestSfx);
        }

        public void ResetAnimation()
        {
            m_animator.SetTrigger("Reset");
        }

        /// <summary>
        /// Both completion paths enable collection and stop the closed-chest image from receiving
        /// pointer raycasts.
        /// </summary>
        private void Complete()
        {
            m_animator.SetTrigger("Complete");
            m_collectButton.interactable = true;
            m_rewardImage.raycastTarget = false;
        }

        private void InstantComplete()
        {
            m_animator.SetTrigger("InstantComplete");
            m_collectButton.interactable = true;
            m_rewardImage.raycastTarget = false;
        }

        private void OnResetClicked()
        {
            ResetEvent?.Invoke(this);
        }

        private void OnCollectClicked()
        {
            CollectEvent?.Invoke(this);
        }
    }
}
