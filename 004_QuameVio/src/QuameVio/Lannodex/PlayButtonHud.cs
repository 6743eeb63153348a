/*
 * A HUD play button that shows the current level number and a streak crown. Clicks reach
 * PlayGameplayRequested subscribers through a listener that is added in OnEnable and removed in
 * OnDisable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class PlayButtonHud : MonoBehaviour
    {
        public event Action PlayGameplayRequested;

        [SerializeField] private Text m_levelText;
        [SerializeField] private Button m_playButton;
        [SerializeField] private Image m_streakCrownImage;
        [SerializeField] private IconDatabase m_iconDb;

        /// <summary>
        /// -1 until a level is assigned. The label text changes only through the setter, not from
        /// this initial value.
        /// </summary>
        private int m_level = -1;


        public int level
        {
            get { return m_level; }
            set
            {
                m_level = value;
                string levelStr = value.ToString();

                if (m_levelText != null)
                    m_levelText.text = levelStr;
            }
        }


        /// <summary>
        /// The button stays non-interactable until something else re-enables it, because this class
        /// never sets interactable back to true.
        /// </summary>
        public void DisableButton()
        {
            m_playButton.interactable = false;

        }


        /// <summary>
        /// The crown is hidden on each enable and stays hidden until UpdateStreakLevel is called
        /// with a positive level.
        /// </summary>
        private void OnEnable()
        {
            if(m_streakCrownImage)
                m_streakCrownImage.gameObject.SetActive(false);
            m_playButton.onClick.AddListener(HandleOnClick);
        }

        private void OnDisable()
        {
            m_playButton.onClick.RemoveListener(HandleOnClick);
        }

        /// <summary>
        /// A level of 0 or below hides the crown. A positive level shows it and takes the sprite
        /// from m_iconDb, which must be assigned in that case.
        /// </summary>
        public void UpdateStreakLevel(int streakLevel)
        {
            if (m_streakCrownImage == null) return;
            if (streakLevel <= 0)
            {
                m_streakCrownImage.gameObject.SetActive(false);
               return;
            }

            m_streakCrownImage.gameObject.SetActive(true);
            m_streakCrownImage.sprite = m_iconDb.GetIconForStreak(streakLevel);
        }

        private void HandleOnClick()
        {
            if (PlayGameplayRequested != null)
                PlayGameplayRequested();
        }
    }

    
}
