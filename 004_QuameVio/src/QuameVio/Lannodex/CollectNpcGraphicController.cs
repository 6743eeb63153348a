/*
 * Drives a character's UI graphic. It shows or hides the Image depending on whether a sprite has
 * been set, and it tints the image. It plays or freezes clips on a child Animator when one exists,
 * and remembers the last clip name requested.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex {

    public class CollectNpcGraphicController : MonoBehaviour {
        [SerializeField]
        private Image m_graphicImage;

        private bool m_hasSprite;

        [SerializeField]
        private string m_idleAnimName;

        private string m_currentAnimName;

        public string NpcIdleAnim => m_idleAnimName;

        public string GetCurrentAnimationName() {
            return m_currentAnimName;
        }

        /// <summary>
        /// Plays the clip on the graphic's Animator, when it has one; the clip's own settings make it loop.
        /// </summary>
        public void PlayLoopingAnimation(string animName) {
            Animator animator = GetComponentInChildren<Animator>();
            if (animator != null) {
                animator.Play(animName);
            }
            // Recorded even when no Animator is found, so GetCurrentAnimationName reports the
            // requested clip either way.
            m_currentAnimName = animName;
        }

        public void FreezeNPC(bool freeze) {
            Animator animator = GetComponentInChildren<Animator>();
            if (animator != null) {
                // Speed 0 holds the current pose, and unfreezing always restores speed 1 rather
                // than any earlier speed.
                animator.speed = freeze ? 0f : 1f;
            }
        }

        private void Awake() {
            // Reapplies the visibility that SetSprite chose. m_hasSprite is not serialized, so
            // with no sprite set yet it is false and the image starts hidden.
            m_graphicImage.gameObject.SetActive(m_hasSprite);
        }

        public void SetColor(Color _color) {
            if (m_graphicImage == null) {
                // Falls back to the first child Image when none was assigned; SetSprite has no
                // such fallback.
                m_graphicImage = GetComponentInChildren<Image>();
            }

            if (m_graphicImage != null) {
                m_graphicImage.color = _color;
            }
        }

        public void SetSprite(Sprite npcSprite) {
            if (npcSprite != null) {
                m_graphicImage.gameObject.SetActive(true);
                m_graphicImage.sprite = npcSprite;
                m_hasSprite = true;
            } else {
                m_graphicImage.gameObject.SetActive(false);
                m_hasSprite = false;
            }
        }
    }
}
