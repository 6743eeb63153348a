/*
 * Win popup that fills a meter and counts up from 0 to the total given to PopuplateData over 0.5
 * seconds once the intro ends. Each intro start resets the meter and text, so a reopened popup
 * begins empty.
 */
using DG.Tweening;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LannodexMinimapEventWinPopup : ClosePopup
	{
		[SerializeField]
		ImageFillMeter m_meterFill = null;

		[SerializeField]
		Text m_bubbleCountText = null;

        [SerializeField]
        AudioClip m_meterFillingSFX = null;

		int m_totalBubbles;

		int m_bubbleFillAmount;

		/// <summary>
		/// Must run before the intro ends, because the tween reads m_totalBubbles at that point.
		/// </summary>
		public void PopuplateData(int totalBubbles)
		{
			m_totalBubbles = totalBubbles;
		}

		protected override void OnIntroStart()
		{
			base.OnIntroStart();
			m_bubbleCountText.text = string.Empty;
			m_bubbleFillAmount = 0;
			m_meterFill.SetInitialValue(0);
			m_meterFill.fillAmount = 0;
		}

		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();

            if (m_meterFillingSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
            }

			DOTween.To(() => m_bubbleFillAmount, x => m_bubbleFillAmount = x, m_totalBubbles, 0.5f)
				.OnUpdate(() => 
				{
					// With 30 of 60 bubbles reached, for example, the meter shows 0.5 and the text
					// "30".
					m_meterFill.fillAmount = (float)m_bubbleFillAmount / m_totalBubbles;
					m_bubbleCountText.text = m_bubbleFillAmount.ToString();
				});
		}

		protected override void OnOutroStart()
		{
			DOTween.Kill(this);
			base.OnOutroStart();
		}
	}
}
