/*
 * Shows quest progress entries one at a time from a queue filled by InitData. Open takes the head
 * entry, sets the title and "current/total" text, and slides the panel down into place. When the
 * slide finishes, the meter fills and the Complete flag may be set; after a one-second hold the
 * panel fades out. When the fade ends, the head entry is removed and Open runs again if more
 * entries wait. m_isActive keeps a second Open from starting while a cycle runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class QuestProgressToolTip : ToolTipBase
    {
        [SerializeField] private RectTransform m_rectTransform;
        [SerializeField] private Animator progressToolTipAnimator;
        [SerializeField] private Text m_titleText;
        [SerializeField] private Text m_progressText;
        [SerializeField] private BubbleShooter.ImageFillMeter m_progressFillMeter;

        /// <summary>
        /// This event is separate from ToolTipBase.OnOpen and is raised only when the slide-in
        /// tween finishes.
        /// </summary>
        public event Action OnOpen;

        /// <summary>
        /// Entry 0 is the one being shown; it is removed only once its fade completes.
        /// </summary>
        private List<QuestProgressToolTipData> m_questProgressDataList;
        private QuestProgressToolTipData m_currentQuestProgressData;

        private bool m_isActive;

        public void InitData(QuestProgressToolTipData _questProgressToolTipData)
        {
            // The queue is created only here, so InitData must run before Open or Open will throw
            // on the null list.
            if (null == m_questProgressDataList)
            {
                m_questProgressDataList = new List<QuestProgressToolTipData>();
                m_isActive = false;
            }

            m_questProgressDataList.Add(_questProgressToolTipData);
        }

        /// <summary>
        /// The start position is ignored; the panel always uses the fixed screen spot computed in
        /// Open.
        /// </summary>
        public override void OpenAt(Vector3 startPosition)
        {
            Open();
        }

        public override void Open()
        {
            // While a cycle is running, later calls return at once, and entries queued meanwhile
            // wait for the current fade to end.
            if (false != m_isActive)
                return;

            // With an empty queue, the previously shown entry (or a default struct on first use)
            // is displayed again.
            if(m_questProgressDataList.Count > 0)
                m_currentQuestProgressData = m_questProgressDataList[0];

            m_isActive = true;

            parentCanvasGroup.alpha = 1;

            // The target is the horizontal centre, 100 pixels below the top of the screen,
            // converted through the popup camera and then set to the tooltip canvas's depth.
            Vector3 screenPosition = NewPopupService.Instance.PopupupCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height - 100));
            screenPosition.z = ToolTipService.instance.TargetCanvas.transform.position.z;

            // The panel starts 10 units above the target, so the tween below slides it down into
            // place.
            m_rectTransform.position = screenPosition + new Vector3(0f, 10f, 0f);

            m_titleText.text = Localization.GetText(m_currentQuestProgressData.titleLocId, null);

            StringBuilder progressString = new StringBuilder();
            progressString.Append(m_currentQuestProgressData.currentProgress).Append("/").Append(m_currentQuestProgressData.totalProgress);

            m_progressText.text = progressString.ToString();

            if(m_progressFillMeter)
            {
                // The meter starts at the previous fraction, e.g. previous 3 of total 10 gives
                // 0.3. The current fraction is applied only after the slide-in.
                if (m_currentQuestProgressData.previousProgress > 0)
                    m_progressFillMeter.SetInitialValue((float)m_currentQuestProgressData.previousProgress / (float)m_currentQuestProgressData.totalProgress);
                else 
                    m_progressFillMeter.SetInitialValue(0f);
            }

            // A 0.7-second move with an OutBack ease; its completion starts the second stage.
            m_rectTransform.DOMove(screenPosition, 0.7f, false)
                .OnComplete(HandleToolTipShownEvent)
                .SetEase(Ease.OutBack);
        }

        private void HandleToolTipShownEvent()
        {
            if (null != OnOpen)
                OnOpen();

            if (m_progressFillMeter)
            {
                if (m_currentQuestProgressData.currentProgress > 0)
                    m_progressFillMeter.fillAmount = (float)m_currentQuestProgressData.currentProgress / (float)m_currentQuestProgressData.totalProgress;
                else
                    m_progressFillMeter.fillAmount = 0f;
            }

            // At or past the total, e.g. 10/10, Complete is set on the animator; it is cleared
            // when the fade ends.
            if(m_currentQuestProgressData.currentProgress >= m_currentQuestProgressData.totalProgress)
                progressToolTipAnimator.SetBool("Complete", true);

            // The panel holds for 1 second, then fades to transparent over 0.5 seconds.
            parentCanvasGroup
                .DOFade(0f, 0.5f)
                .SetDelay(1f)
                .OnComplete(HandleToolTipFadeComplete);
        }

        private void HandleToolTipFadeComplete()
        {
            progressToolTipAnimator.SetBool("Complete", false);

            m_titleText.text = string.Empty;
            m_progressText.text = string.Empty;
            m_isActive = false;
            // m_isActive is cleared before this removal, so the Open call below is not blocked by
            // the guard.
            m_questProgressDataList.RemoveAt(0);

            if(m_questProgressDataList.Count > 0)
                Open();
        }
    }

    /// <summary>
    /// One queued progress snapshot: previousProgress seeds the meter, currentProgress is the fill
    /// it moves to, and totalProgress is the divisor for both.
    /// </summary>
    public struct QuestProgressToolTipData
    {
        public int previousProgress;
        public int currentProgress;
        public int totalProgress;
        public string titleLocId;

        public QuestProgressToolTipData(int _previousProgress, int _currentProgress, int _totalProgress, string _titleLocId)
        {
            previousProgress = _previousProgress;
            currentProgress = _currentProgress;
            totalProgress = _totalProgress;
            titleLocId = _titleLocId;
        }
    }
}
