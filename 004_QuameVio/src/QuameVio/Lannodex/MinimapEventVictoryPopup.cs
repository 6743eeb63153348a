/*
 * Drives the victory popup's progress meter for the minimap event, animating from the progress
 * before the finished level to the current progress. When the intro starts, the stored progress
 * minus one is written to the text and set as the meter's start value. When the intro ends,
 * UpdateData tweens an integer counter from that value to the current progress. The minimap button
 * only forwards its click through MinimapButtonClicked.
 */
using System;
using QuameVio.BubbleShooter;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class MinimapEventVictoryPopup : ClosePopup
    {
        #region SF & Delegates
        //Serialized Fields
        [SerializeField] private Text m_progressText;
        [SerializeField] private ImageFillMeter m_progressMeter;
        [SerializeField] private AudioClip m_meterFillingSFX;
        public event Action MinimapButtonClicked;
        #endregion
        
        #region Private Fields
        private int m_qProgressBeforeLevel;
        #endregion
        
        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            
            // Assumes the manager's progress already counts the level just won, so subtracting one
            // gives the starting point; e.g. progress 3 of 5 starts the meter at 2/5 = 0.4.
            m_qProgressBeforeLevel = QuameVio.MinimapEvent.MinimapEventManager.Instance.GetCurrentEventProgress()-1;
            var startingFillAmount = m_qProgressBeforeLevel / (float)QuameVio.MinimapEvent.MinimapEventManager.numberOfLevels;
            
            m_progressText.text = m_qProgressBeforeLevel + "/" + QuameVio.MinimapEvent.MinimapEventManager.numberOfLevels;

            m_progressMeter.SetInitialValue(startingFillAmount);
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();

            UpdateData();
        }

        //Callbacks from popup buttons
        public void HandleMinimapButtonClick()
        {
            MinimapButtonClicked?.Invoke();
        }

        private void UpdateData()
        {
            int progressFill = m_qProgressBeforeLevel;
            int progressTo   = QuameVio.MinimapEvent.MinimapEventManager.Instance.GetCurrentEventProgress();
            int progressTotal  = QuameVio.MinimapEvent.MinimapEventManager.numberOfLevels;
            
            //Adding a filling sound on tweening
            if (progressFill < progressTo && m_meterFillingSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
            }
            
            //Animate filling from before -> to the current progress
            DOTween.To(() => progressFill, x => progressFill = x, progressTo, 0.5f).OnUpdate(() =>
            {
                m_progressMeter.fillAmount = progressFill / (float)progressTotal;
                m_progressText.text = string.Empty + progressFill + "/" + progressTotal;
            });
        }
    }
}
