/*
 * Shows the player's hearts and a countdown in the UI by polling the assigned HeartService every
 * frame. OnEnable subscribes the plus button and applies the colour set that matches the service's
 * current unlimited-hearts state. Update then refreshes the timer text, the colours, the count and
 * the plus button's visibility. The colours are only swapped when the unlimited state flips, which
 * is tracked in m_unlimitedHeartsFlag. Plus clicks are forwarded as PlusClickEvent. With no
 * service assigned, every lifecycle method returns at once and the component stays inert.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject
{
	public class HeartCounter : MonoBehaviour
	{
		// Fields
		[SerializeField]
		private Text m_countText;
		[SerializeField]
		private Text m_timerText;
		[SerializeField]
		public HeartService m_heartService;
		[SerializeField]
		private Button m_plusButton;
		[SerializeField]
		private GameObject m_unlimitedIcon;
		[SerializeField]
		private GradientColor m_textColorComponent;
		[SerializeField]
		private BetterOutline m_outlineComponent;
		[SerializeField]
		private Color m_regularColor1;
		[SerializeField]
		private Color m_regularColor2;
		[SerializeField]
		private Color m_regularOutlineColor;
		[SerializeField]
		private Color m_eventColor1;
		[SerializeField]
		private Color m_eventColor2;
		[SerializeField]
		private Color m_eventOutlineColor;
		/// <summary>
		/// Holds the unlimited state that the colours were last set for. UpdateTimerColor compares
		/// it with the service each frame, so SetTimerColor only runs on a transition.
		/// </summary>
		private bool m_unlimitedHeartsFlag;

		// Events
		public event Action PlusClickEvent;

		// Methods
		private void OnEnable()
		{
			// Without a service nothing is subscribed, and OnDisable makes the same check before
			// unsubscribing.
			if (null == m_heartService)
			{
				return;
			}
			m_plusButton.onClick.AddListener(OnPlusButtonClicked);
			m_unlimitedHeartsFlag = m_heartService.isUnlimitedHeartsActive;
			SetTimerColor(m_unlimitedHeartsFlag);
		}

		private void OnDisable()
		{
			if (null == m_heartService)
			{
				return;
			}
			m_plusButton.onClick.RemoveListener(OnPlusButtonClicked);
		}

		private void Update()
		{
			if (null == m_heartService)
			{
				return;
			}
			UpdateTimer();
			UpdateTimerColor();
			UpdateHeartCount();
			UpdatePlusButtonVisibility();
		}

		private void OnPlusButtonClicked()
		{
			if (null != PlusClickEvent)
			{
				PlusClickEvent();
			}
		}

		private void UpdatePlusButtonVisibility()
		{
			// The button shows when hearts are below the maximum or unlimited hearts are active.
			// For example, 3 of 5 shows it, and 5 of 5 without unlimited hearts hides it.
			m_plusButton.gameObject.SetActive((m_heartService.heartsRemaining < m_heartService.maxHearts) || m_heartService.isUnlimitedHeartsActive);
		}

		private void UpdateHeartCount()
		{
			// Stays empty while unlimited hearts are active, because the icon replaces the number.
			string str = string.Empty;
			if (m_heartService.isUnlimitedHeartsActive)
			{
				m_unlimitedIcon.SetActive(value: true);
			}
			else
			{
				m_unlimitedIcon.SetActive(value: false);
				int heartsRemaining = m_heartService.heartsRemaining;
				str = heartsRemaining.ToString();
			}
			// The text is compared first, so the label is only assigned when the value actually
			// changes.
			if (!m_countText.text.Equals(str))
			{
				m_countText.text = str;
			}
		}

		/// <summary>
		/// In unlimited mode the label shows the unlimited time left, or zero when the service
		/// gives none. Otherwise it shows the time to the next heart, or the localized "Full" text
		/// when there is none.
		/// </summary>
		private void UpdateTimer()
		{
			string str = string.Empty;
			bool isUnlimitedHeartsActive = m_heartService.isUnlimitedHeartsActive;
			if (isUnlimitedHeartsActive)
			{
				TimeSpan? unlimitedHeartsTimeLeft = m_heartService.unlimitedHeartsTimeLeft;
				if (unlimitedHeartsTimeLeft.HasValue)
				{
					str = unlimitedHeartsTimeLeft.Value.ToColonSeparatedString();
				}
				else
				{
					str = TimeSpan.Zero.ToColonSeparatedString();
				}
			}
			else
			{
				TimeSpan? timeUntilNextHeart = m_heartService.timeUntilNextHeart;
				if (timeUntilNextHeart.HasValue)
				{
					TimeSpan timeSpan = m_heartService.timeUntilNextHeart.Value;
					str = timeSpan.ToColonSeparatedString();
				}
				else
				{
					str = Frameworks.Localization.Localization.GetText("Full");
				}
			}
			if (!m_timerText.text.Equals(str))
			{
				m_timerText.text = str;
			}
		}

		private void UpdateTimerColor()
		{
			// Each branch handles one direction of the transition and updates the flag before
			// recolouring. Both checks are false while the state is unchanged.
			if (m_heartService.isUnlimitedHeartsActive && !m_unlimitedHeartsFlag)
			{
				m_unlimitedHeartsFlag = true;
				SetTimerColor(m_unlimitedHeartsFlag);
				return;
			}
			if (!m_heartService.isUnlimitedHeartsActive && m_unlimitedHeartsFlag)
			{
				m_unlimitedHeartsFlag = false;
				SetTimerColor(m_unlimitedHeartsFlag);
			}
		}

		/// <summary>
		/// Picks the event gradient pair and outline colour in unlimited mode, and the regular ones
		/// otherwise.
		/// </summary>
		private void SetTimerColor(bool isUnlimitedHearts)
		{
			m_textColorComponent.firstColor = (isUnlimitedHearts ? m_eventColor1 : m_regularColor1);
			m_textColorComponent.secondColor = (isUnlimitedHearts ? m_eventColor2 : m_regularColor2);
			m_outlineComponent.effectColor = (isUnlimitedHearts ? m_eventOutlineColor : m_regularOutlineColor);
		}
	}
}
