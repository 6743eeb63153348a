/*
 * Drives the lose popup: it shows filled or empty hearts, chooses between a streak-event view and
 * a plain view, sets the main button text and plays a one-shot lose sting when the intro starts.
 * UpdateData must be called before the intro begins, because OnIntroStart reads the stored streak
 * values to choose the view. OnIntroEnd passes those same values to the streak animator only when
 * that view was chosen.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    using QuameVio.BubbleShooter;
    using QuameVio.Frameworks.Localization;
    using UnityEngine.UI;

    public class SmurfLosePopup : ConfirmCancelPopup
    {
        [SerializeField] public Image[] m_heartSprites;
        [SerializeField] public AudioClip m_loseMusic;
        [SerializeField] private Text m_buttonText;

        [SerializeField] private GameObject m_closeButtonObject;

        [SerializeField] private GameObject m_noEventObject;
        [SerializeField] private GameObject m_streakEventObject;

        [SerializeField] private Animator m_streakAnimator;

        private int m_heartCount;
        public int heartCount
        {
            get { return m_heartCount; }
            set
            {
                m_heartCount = value;
                // Sprites below the count turn white and the rest black. With five sprites and
                // heartCount 2, indices 0 and 1 are white and 2 to 4 are black; a count of 0 or
                // less blacks out all of them.
                for (int i = 0; i < m_heartSprites.Length; i++)
                {
                    m_heartSprites[i].color = (i < m_heartCount) ? Color.white : Color.black;
                }
            }
        }

        private bool m_isStreakEventActive;
        private int m_previousStreakProgress;
        private int m_currentStreakProgress;

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // mini-maps: no streak event.
            if (BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false))
            {
                m_streakEventObject.SetActive(false);
                m_noEventObject.SetActive(true);
                m_buttonText.text = Localization.GetText("MiniMap_BackToMap", null);
                m_closeButtonObject.SetActive(false);
            }
            else
            {
                // The streak view needs previous progress above zero, so with previous progress 0
                // the plain view shows even while the event is active.
                if (m_isStreakEventActive && m_previousStreakProgress > 0)
                {
                    m_streakEventObject.SetActive(true);
                    m_noEventObject.SetActive(false);
                }
                else
                {
                    m_noEventObject.SetActive(true);
                    m_streakEventObject.SetActive(false);
                }

                m_buttonText.text = Localization.GetText("replay_text", null);
                m_closeButtonObject.SetActive(true);
            }

            if (m_loseMusic != null)
            {
                AudioClipConfiguration config = new AudioClipConfiguration { loop = false, isSting = true};
                int outIndex;
                // The clip plays as a non-looping sting, and the returned index is not kept.
                AudioManager.instance.PlaySoundEffect(m_loseMusic, config, out outIndex);
            }
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();

            // streak event.
            if (m_streakEventObject.activeSelf)
            {
                // activeSelf reflects the view chosen in OnIntroStart, so the From and To values
                // and the Reset trigger reach the animator only for the streak view.
                m_streakAnimator.SetInteger("From", m_previousStreakProgress);
                m_streakAnimator.SetInteger("To", m_currentStreakProgress);
                m_streakAnimator.SetTrigger("Reset");
            }
        }

        public void UpdateData(bool isStreakEventActive, int previousStreakProgress, int currentStreakProgress)
        {
            m_isStreakEventActive = isStreakEventActive;
            m_previousStreakProgress = previousStreakProgress;
            m_currentStreakProgress = currentStreakProgress;
        }
    }
}
