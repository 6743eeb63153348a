/*
 * Shows an unlocked booster's name, description and sprite. When an opening sound is set, it plays
 * it and mutes background music for m_bgmMuteTime seconds, remembering the track. The track is
 * restored when the timer ends, or right away if the outro finishes first. activeCoroutine is
 * non-null only while that restore is still pending.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using System.Collections;
using System.Collections.Generic;

namespace QuameVio.Lannodex 
{
    public class NewBoosterUnlockedPopup : ConfirmPopup 
    {
        [SerializeField] private Text m_boosterText;
        [SerializeField] private Text m_boosterDescriptionText;
        [SerializeField] private Image m_boosterImage;
        [SerializeField] private AudioClip m_popupOpenedSFX;
        [SerializeField] private float m_bgmMuteTime = 4f;

        Dictionary<BoosterType, Sprite> m_sprites;

        Coroutine activeCoroutine;
        AudioClip curMusic;

        protected override void OnIntroStart() {
            base.OnIntroStart();
            if(m_popupOpenedSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_popupOpenedSFX);
                activeCoroutine = StartCoroutine(MuteMusicRoutine());
            }
        }

        private IEnumerator MuteMusicRoutine()
        {
            // The track is captured before stopping so the same music can be resumed.
            curMusic = AudioManager.instance.GetActiveBackgroundMusic();
            AudioManager.instance.StopBackgroundMusic(0.1f);
            yield return new WaitForSeconds(m_bgmMuteTime);
            AudioManager.instance.PlayBackgroundMusic(curMusic);
            // Clearing the handle marks the restore as done, so OnOutroEnd does not restart the
            // music a second time.
            activeCoroutine = null;
        }

        public void UpdateInfo(BoosterType boosterType, string localizedBoosterName, string localizedBoosterDescription, Sprite boosterSprite) {
            m_boosterText.text = localizedBoosterName;
            m_boosterDescriptionText.text = localizedBoosterDescription;
            m_boosterImage.sprite = boosterSprite;
        }

        protected override void OnOutroEnd() {
            base.OnOutroEnd();

            // If the popup closes before the mute time has elapsed, the coroutine is stopped and
            // the remembered track resumes immediately.
            if(activeCoroutine != null)
            {
                StopCoroutine(activeCoroutine);
                activeCoroutine = null;
                AudioManager.instance.PlayBackgroundMusic(curMusic);
                curMusic = null;
            }
        }
    }
}
