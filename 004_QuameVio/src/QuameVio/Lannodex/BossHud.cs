/*
 * Drives the HUD for boss levels. SetUp checks whether the shooter is a boss shooter, picks one of
 * two head sprites, resets every life meter to full and subscribes to the boss's life changes.
 * HandleBossLifeChanged then pushes each new life fraction into all meters. Begin and Finish start
 * and end the meters and show or hide the head image, and Finish also hides the whole HUD.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class BossHud : MonoBehaviour
    {
        [SerializeField]
        ImageFillMeter[] m_bossLifeMeters;
        [SerializeField]
        Image m_bossImage;

        [SerializeField]
        Sprite m_gargamelHeadImage;
        [SerializeField]
        Sprite m_azraelHeadImage;

        public void SetUp(BubbleShooter.BubbleShooter bubbleShooter)
        {
            var bossBubbleShooter = bubbleShooter as BossBubbleShooter;

            if(bossBubbleShooter)
            {
                // A rainbow chest selects the first head sprite and any other boss selects the
                // second. A missing sprite leaves the image's current sprite unchanged.
                if(bossBubbleShooter.hasRainbowChest)
                {
                    if(m_gargamelHeadImage)
                    {
                        m_bossImage.sprite = m_gargamelHeadImage;
                    }
                }
                else
                {
                    if(m_azraelHeadImage)
                    {
                        m_bossImage.sprite = m_azraelHeadImage;
                    }
                }
            }

            // turn on if boss, off if another type
            bool isBoss = bossBubbleShooter != null;

            for( int i = 0; i < m_bossLifeMeters.Length; i++ )
            {
                if (m_bossLifeMeters [i] == null)
                {
                    Debug.LogWarning (Time.frameCount + 
                        " BossHud had a null m_bossLifeMeters[" + i + "]");
                    continue;
                }

                // Setting both the initial value and the fill amount to 1 makes each meter start
                // full.
                m_bossLifeMeters [i].gameObject.SetActive (isBoss);
                m_bossLifeMeters[i].SetInitialValue (1.0f);
                m_bossLifeMeters[i].fillAmount = 1.0f;
            }

            m_bossImage.gameObject.SetActive (isBoss);

            if (isBoss)
            {
                // Only a boss gets the handler. Nothing here unsubscribes, so calling SetUp twice
                // with the same boss adds the handler twice.
                bossBubbleShooter.BossLifeChanged += HandleBossLifeChanged;
            }
                
            // On a non-boss level the meters and the image are switched off first, and then the
            // whole HUD is hidden.
            this.gameObject.SetActive (isBoss);
        }

        public void HandleBossLifeChanged( float newBossLife )
        {
            for( int i = 0; i < m_bossLifeMeters.Length; i++ )
            {
                m_bossLifeMeters [i].fillAmount = newBossLife;
            }
        }

        internal void Finish()
        {
            for( int i = 0; i < m_bossLifeMeters.Length; i++ )
            {
                m_bossLifeMeters [i].Finish();
            }
                
            m_bossImage.enabled = false;

            this.gameObject.SetActive (false);
        }

        internal void Begin()
        {
            for( int i = 0; i < m_bossLifeMeters.Length; i++ )
            {
                m_bossLifeMeters [i].Begin();
            }
            m_bossImage.enabled = true;
        }
    }
}
