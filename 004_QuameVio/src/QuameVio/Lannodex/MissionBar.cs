/*
 * Drives a mission progress bar. It sets the fill meter to progress divided by total, shows
 * "progress / total" text, and sets the Animator's "Complete" flag once progress reaches total.
 * UpdateProgress is meant to be called in steps. The first step starts a filling sound, and the
 * last step hooks the meter's TransitionDoneEvent to stop that sound and, if the goal is met, play
 * a completion sound. Each hooked handler unsubscribes itself after it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class MissionBar : MonoBehaviour
    {
        [SerializeField] ImageFillMeter m_imageFill;
        [SerializeField] private Image m_objectiveImage;
        [SerializeField] private Text m_progressText;
        [SerializeField] private GameObject m_completedObject;
        [SerializeField] private Animator m_missionBarAnimator;
        [SerializeField] AudioClip m_sfxFilling;
        [SerializeField] private CanvasGroup m_missionBarCanvasGroup;
        /// <summary>
        /// The instance id of the playing fill sound. It is set only when PlaySoundEffect reports
        /// success, so StopFillingSfx has nothing to stop if playback never started.
        /// </summary>
        private int? m_sfxFillingId;
        [SerializeField] AudioClip m_sfxFillCompleted;

        private int m_total;
        private int m_progress;

        public Animator missionBarAnimator
        {
            get { return m_missionBarAnimator; }
        }

        public CanvasGroup missionBarCanvasGroup
        {
            get { return m_missionBarCanvasGroup; }
        }

        public RectTransform iconTransform
        {
            get { return ((m_objectiveImage != null) ? m_objectiveImage.rectTransform : null); }
        }

        public Sprite icon
        {
            get { return ((m_objectiveImage != null) ? m_objectiveImage.sprite : null); }
            set
            {
                if (m_objectiveImage != null)
                    m_objectiveImage.sprite = value;
            }
        }

        /// <summary>
        /// Each setter redraws the bar at once. Setting total and then progress redraws twice, and
        /// the first redraw uses the old progress.
        /// </summary>
        public int total
        {
            get { return m_total; }
            set
            {
                m_total = value;
                UpdateMissionBar();
            }
        }

        public int progress
        {
            get { return m_progress; }
            set
            {
                m_progress = value;
                UpdateMissionBar();
            }
        }

        /// <summary>
        /// Moves the meter straight to a proportion through its SetInitialValue. m_completedObject
        /// is not null-checked, so it must be assigned. It is shown for any proportion of 1 or
        /// more.
        /// </summary>
        public void SetInitialValue(float proportion)
        {
            if (m_imageFill == null)
                LogIt.Error("MissionBar", "SnapTo has a null m_imageFill");
            if (m_imageFill != null)
                m_imageFill.SetInitialValue(proportion);
            m_completedObject.SetActive(proportion >= 1f);
        }

        /// <summary>
        /// Only the stored progress changes here. The first and last flags choose whether a fill
        /// sound starts and whether the end-of-transition handlers are hooked.
        /// </summary>
        public void UpdateProgress(int amount, bool first, bool last)
        {
            m_progress = amount;

            if (first && m_sfxFilling != null)
            {
                int instanceId;
                if (AudioManager.instance.PlaySoundEffect(m_sfxFilling, out instanceId))
                    m_sfxFillingId = instanceId;
            }

            UpdateMissionBar(last);
        }

        private void UpdateMissionBar(bool last = false)
        {
            if (m_imageFill == null)
            {
                LogIt.Error("MissionBar", "UpdateMissionBar has a null m_imageFill");
            }
            else
            {
                // Total is raised to at least 1 to avoid dividing by zero, and progress is clamped
                // into 0..total. With total 10 and progress 4, the fill is 0.4. With total 0 and
                // progress 3, it becomes 1/1 = 1.0, while the text still shows the raw "3 / 0".
                var total = Mathf.Max(1, m_total);
                var progress = Mathf.Clamp(m_progress, 0, total);
                float proportion = progress / (float)total;
                m_imageFill.fillAmount = proportion;
            }

            if (last && m_imageFill != null)
            {
                m_imageFill.TransitionDoneEvent += StopFillingSfx;

                if (m_progress >= m_total)
                {
                    m_imageFill.TransitionDoneEvent += PlayCompleteSfx;
                }
            }

            // This check uses the raw values, so total 0 with progress 0 already counts as
            // complete. This class only sets the flag to true and never back to false.
            if (m_progress >= m_total)
            {
                missionBarAnimator.SetBool("Complete", true);
            }

            if (m_progressText == null)
                LogIt.Error("MissionBar", "null m_progressText");
            else
                m_progressText.text = m_progress + " / " + m_total;
        }

        /// <summary>
        /// Runs once when the meter's transition ends, then detaches itself so a later transition
        /// does not call it again.
        /// </summary>
        private void StopFillingSfx(float ignore)
        {
            if (m_sfxFillingId != null && m_sfxFillingId.HasValue)
            {
                AudioManager.instance.StopSoundEffect(m_sfxFillingId.Value);
            }

            m_imageFill.TransitionDoneEvent -= StopFillingSfx;
        }

        /// <summary>
        /// Detaches itself after one run, the same way StopFillingSfx does.
        /// </summary>
        private void PlayCompleteSfx(float ignore)
        {
            if (m_sfxFillCompleted != null)
                AudioManager.instance.PlaySoundEffect(m_sfxFillCompleted);

            m_imageFill.TransitionDoneEvent -= PlayCompleteSfx;
        }
    }
}
