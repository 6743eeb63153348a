/*
 * Drives a tappable coin bag. Init stores the tap callback, NPC id and coin count, and resets the
 * count label. A tap plays the bag's animator state and a rising, growing, fading "+count" label,
 * and only then calls the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

namespace QuameVio.Lannodex
{
    public class CoinBag : MonoBehaviour
    {
        public int coinCount { get; set; }
        public string NpcId { get; private set; }

        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private string m_animatorTrigger = "Pop";


        [SerializeField]
        private Text m_coinBagCountText;

        public void CallTapEvent()
        {
            this.AnimateBagAway();
            if (OnTapEvent != null)
            {
                OnTapEvent(this);
            }
        }

        public void AnimateBagAway()
        {
            this.AnimateCoinBagCountText();
            m_animator.SetBool(m_animatorTrigger, true);
        }

        
        /// <summary>
        /// Init must run before a tap, because it supplies the callback and coin count. It also
        /// resets the label that a previous tap moved and faded, so a reused bag starts clean.
        /// </summary>
        public void Init(Action<CoinBag> onTap, string npcId, int coinsInBag = 10)
        {
            // The assignment replaces any earlier callback, so only the latest one is invoked.
            OnTapEvent = onTap;

            if (m_coinBagCountText != null)
            {
                m_coinBagCountText.rectTransform.anchoredPosition = Vector2.zero;
                m_coinBagCountText.CrossFadeAlpha(1f, 0.01f, true);
                m_coinBagCountText.text = string.Empty;
            }

            this.coinCount = coinsInBag;

            // An empty npcId is logged, and NpcId keeps whatever value it held before.
            if (string.IsNullOrEmpty(npcId))
            {
                LogIt.Error(this, "null or empty npcId");
            }
            else
            {
                this.NpcId = npcId;
            }
        }

        private event Action<CoinBag> OnTapEvent;

        private void AnimateCoinBagCountText()
        {
            m_coinBagCountText.text = "+" + this.coinCount;

            // The label rises 150 units over 3 seconds while fading out over the same time; the
            // scale-up to 1.5 takes 2 seconds.
            m_coinBagCountText.rectTransform.DOAnchorPosY(150, 3, false);
            m_coinBagCountText.rectTransform.DOScale(1.5f, 2f).SetEase(Ease.OutBack).SetLoops(1, LoopType.Yoyo);
            m_coinBagCountText.DOFade(0, 3f);
        }

        
    }
}
