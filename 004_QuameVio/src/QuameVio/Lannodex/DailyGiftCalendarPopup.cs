/*
 * Shows a seven-day gift calendar. The gift days before today appear already collected at once,
 * and today's gift plays its collect animation when the intro ends.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class DailyGiftCalendarPopup : ClosePopup
    {
        [SerializeField]
        private Animator[] m_giftAnimators;

        private int m_dailyGiftDay;

        #region Properties
        public int dailyGiftDay
        {
            get { return m_dailyGiftDay; }
            // Wraps the value into days 1 to 7 for non-negative input: 0 gives 1, 6 gives 7, 7
            // gives 1 again.
            set { m_dailyGiftDay = 1 + (value % 7); }
        }
        #endregion Properties

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Assumes at least seven animators. For day 3, gifts 0 and 1 are set collected; every
            // gift is set instant so nothing animates yet.
            for (int i = 0; i < 7; ++i)
            {
                m_giftAnimators[i].SetBool("IsCollected", (i < m_dailyGiftDay - 1));
                m_giftAnimators[i].SetBool("IsInstant", true);
            }
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();

            // Turning IsInstant off first makes today's gift animate as it becomes collected.
            m_giftAnimators[m_dailyGiftDay - 1].SetBool("IsInstant", false);
            m_giftAnimators[m_dailyGiftDay - 1].SetBool("IsCollected", true);
        }
    }
}
