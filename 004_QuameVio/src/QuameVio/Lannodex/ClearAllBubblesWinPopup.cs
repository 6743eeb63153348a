/*
 * Win popup that counts up the bubbles cleared in a level. PopuplateData stores the total before
 * the popup opens, and the intro start blanks the count and the meter. The intro end plays a fill
 * sound, then tweens the shown count from 0 to the total over half a second while the meter
 * follows. The popup closes itself 1.5 seconds after the count finishes.
 */
using DG.Tweening;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class ClearAllBubblesWinPopup : ClosePopup
	{
		[SerializeField]
		private ImageFillMeter m_meterFill = null;

		[SerializeField]
		private Text m_bubbleCountText = null;
		
		[SerializeField]
		private AudioClip m_meterFillingSFX;

		private int m_totalBubbles;
		private int m_bubbleFillAmount;

		public void PopuplateData(int totalBubbles)
		{
			m_totalBubbles = totalBubbles;
		}

		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			m_bubbleCountText.text = string.Empty;
			m_bubbleFillAmount = 0;
			m_meterFill.SetInitialValue(0f);
			m_meterFill.fillAmount = 0.0f;
		}
		
		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();
			
			if (m_meterFillingSFX)
			{
				AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
			}

			DOTween.To(() => m_bubbleFillAmount, x => m_bubbleFillAmount = x, m_totalBubbles, 0.5f).OnUpdate(() => 
			{
				m_meterFill.fillAmount = (float)m_bubbleFillAmount / m_totalBubbles;
				m_bubbleCountText.text = m_bubbleFillAmount.ToString();
			}
			).OnComplete(() =>
			{
				// Wait for the sound to stop
				StartCoroutine(InitiateCloseSequence());
			});
		}

		private System.Collections.IEnumerator InitiateCloseSequence()
		{
			yield return new WaitForSeconds(1.5f);
			OnCloseClicked();
		}
	}
}
