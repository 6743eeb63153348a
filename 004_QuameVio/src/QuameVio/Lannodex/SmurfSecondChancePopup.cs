/*
 * Shows the price to continue with coins, one character image, an optional bottom text and one
 * highlighted block from a row, all set by Init from the cost, sale price, purchase count and
 * streak, ad and minimap state. Clicks on the two extra buttons are re-raised as FreebeeEvent and
 * WatchAdEvent for outside listeners. Those button listeners are added in OnEnable and removed in
 * OnDisable, so they follow the popup's active state. Callers show or hide each of the two buttons
 * with the Show and Hide methods.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuameVio.Lannodex
{
    public class SmurfSecondChancePopup : ConfirmCancelPopup
    {
        [SerializeField]
        private Button m_freebeeButton;
        public event Action FreebeeEvent;

        [SerializeField]
        private Button m_watchAdButton;
        public event Action WatchAdEvent;

        [SerializeField]
        private Text m_playerCoinText;
        [SerializeField]
        private Text m_buySecondLifeCoinsText;
        [SerializeField]
        private Text m_strikeOutCoinText;
        /// <summary>
        /// Exactly one of these is active, picked by secondChancesBought.
        /// </summary>
        [SerializeField]
        private GameObject[] m_noQuestBlocks;
        [SerializeField]
        private GameObject m_noQuestParent;
        [SerializeField]
        private GameObject m_bottomTextObject;

        [SerializeField]
        private GameObject m_smurfetteImage;

        [SerializeField]
        private GameObject m_kingBrainyImage;

        public Transform attachPoint;

        public Transform FTUEParent;
        public Text FTUEText;
        public Text FTUEName;

        private int coinsCost = 0;

        /// <summary>
        /// ShowNonQuestBlock can lower this value when the block row is shorter than the count.
        /// </summary>
        private int secondChancesBought = 0;
        private bool isAdsActive = false;

        /// <summary>
        /// Bottom-text keys for the ad, streak and minimap cases.
        /// </summary>
        private const string Minimap_SecondChance_Loc_Key = "MiniMap_SecondChance";
        private const string StreakEvent_SecondChance_Loc_Key = "StreakEvent_SecondChance";
        private const string WatchAds_SecondChance_Loc_Key = "Watch_SecondChance";

        protected override void OnEnable()
        {
            base.OnEnable();
            m_freebeeButton.onClick.AddListener(OnFreebeeClicked);
            m_watchAdButton.onClick.AddListener(OnWatchAdClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_freebeeButton.onClick.RemoveListener(OnFreebeeClicked);
            m_watchAdButton.onClick.RemoveListener(OnWatchAdClicked);
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            if (m_playerCoinText)
            {
                // The coin balance is read again from the save each time the intro starts.
                m_playerCoinText.text = Localization.ConvertInt(SmurfsSaveService.Instance.playerData.GetCoins());
            }
        }

        /// <summary>
        /// secondChancesBought must be stored before ShowNonQuestBlock, which reads it.
        /// </summary>
        public void Init(int tempCoinsCost, int tempSaleCoinCost, int tempSecondChancesbought, BoosterDatabase boosterDatabase, int levelIndex, bool isAdsActive)
        {
            coinsCost = tempCoinsCost;
            secondChancesBought = tempSecondChancesbought;

            bool isKingBrainy = false;
            StreakEventData? eventData = StreakEventsManager.GetActiveEvent();
            // A streak counts only when an event is active and this is not a booster FTUE level;
            // the king image also needs positive streak progress.
            bool isStreakActive = eventData.HasValue && !FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(boosterDatabase, levelIndex);
            if(isStreakActive && SmurfsSaveService.Instance.playerData.currentStreakProgress > 0)
            {
                isKingBrainy = true;
            }

            m_smurfetteImage.SetActive(!isKingBrainy);
            m_kingBrainyImage.SetActive(isKingBrainy);

            ShowNonQuestBlock();

            // A sale cost of 0 means no sale. For example, a cost of 100 with a sale of 60 shows
            // 60, and 100 appears struck out.
            m_buySecondLifeCoinsText.text = tempSaleCoinCost != 0 ? Localization.ConvertInt(tempSaleCoinCost) : Localization.ConvertInt(this.coinsCost);

            if (m_strikeOutCoinText != null)
            {
                m_strikeOutCoinText.gameObject.SetActive(tempSaleCoinCost > 0);
                m_strikeOutCoinText.text = Localization.ConvertInt(this.coinsCost);
            }

            if (m_bottomTextObject != null)
            {
                // Priority is ads first, then streak, then minimap, otherwise hidden; this reads
                // the isAdsActive parameter.
                if (isAdsActive)
                {
                    m_bottomTextObject.SetActive(true);
                    m_bottomTextObject.GetComponent<Text>().text = Localization.GetText(WatchAds_SecondChance_Loc_Key, null);
                } else if (isKingBrainy) {
                    m_bottomTextObject.SetActive(true);
                    m_bottomTextObject.GetComponent<Text>().text = Localization.GetText(StreakEvent_SecondChance_Loc_Key, null);
                }
                else if (BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false))
                {
                    m_bottomTextObject.SetActive(true);
                    m_bottomTextObject.GetComponent<Text>().text = Localization.GetText(Minimap_SecondChance_Loc_Key, null);
                    // Minimap levels hide the whole block row.
                    ShowNonQuestBlock(false);
                }
                else
                {
                    m_bottomTextObject.SetActive(false);
                }
            }
        }

        protected virtual void OnFreebeeClicked()
        {
            // Nothing is raised when no handler is subscribed.
            if (FreebeeEvent != null)
            {
                FreebeeEvent();
            }
        }

        protected virtual void OnWatchAdClicked()
        {
            if (WatchAdEvent != null)
            {
                WatchAdEvent();
            }
        }

        public void OnFTUEClicked()
        {
            if (FTUEParent != null)
            {
                this.FTUEParent.gameObject.SetActive(false);
            }
        }

        public void HideFreebee()
        {
            if (m_freebeeButton != null)
            {
                m_freebeeButton.gameObject.SetActive(false);
            }
        }

        public void ShowFreebee()
        {
            if (m_freebeeButton != null)
            {
                m_freebeeButton.gameObject.SetActive(true);
            }
        }

        public void HideWatchAd()
        {
            if (m_watchAdButton != null)
            {
                m_watchAdButton.gameObject.SetActive(false);
            }
        }

        public void ShowWatchAd()
        {
            if (m_watchAdButton != null)
            {
                m_watchAdButton.gameObject.SetActive(true);
            }
        }

        private void ShowNonQuestBlock(bool hideAll = false)
        {
            if (hideAll)
            {
                m_noQuestParent.SetActive(false);
                return;
            }

            m_noQuestParent.SetActive(true);

            // Clamped to the last index; for example, 4 blocks with 6 purchases highlights index
            // 3. The clamped value is written back to the field.
            if (secondChancesBought > m_noQuestBlocks.Length - 1)
            {
                secondChancesBought = m_noQuestBlocks.Length - 1;
            }

            for (int i = 0; i < m_noQuestBlocks.Length; i++)
            {
                if (i == secondChancesBought)
                {
                    m_noQuestBlocks[i].SetActive(true);
                }
                else
                {
                    m_noQuestBlocks[i].SetActive(false);
                }
            }
        }
    }
}
