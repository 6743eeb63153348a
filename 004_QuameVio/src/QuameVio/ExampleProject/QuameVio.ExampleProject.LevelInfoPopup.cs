/*
 * Popup shown before a level starts, with the level header, a booster HUD and confirm/close
 * buttons. Confirm is ignored while the PLAY_LEVEL input lock is held. Otherwise it bumps and
 * saves a counter of plays since the last interstitial, requests an interstitial ad, then raises
 * PlayEvent with the level index. Close and the back button raise CancelEvent. levelIndex is
 * zero-based but displayed one-based.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject
{
	public class LevelInfoPopup : AnimatorPopup
	{
		// Fields
		[SerializeField]
		private Button confirmButton;
		[SerializeField]
		private Button closeButton;
		[SerializeField]
		private Text levelText;
		[SerializeField]
		protected LevelInfoBoosterHud m_boosterHud;
		private int m_levelIndex;

		// Events
		public event Action<int> PlayEvent;
		public event Action CancelEvent;

		// Properties
		public LevelInfoBoosterHud boosters
		{
			get
			{
				return m_boosterHud;
			}
		}

		public int levelIndex
		{
			get
			{
				return m_levelIndex;
			}
			set
			{
				m_levelIndex = value;
				if (null != levelText)
				{
					// Index 0 is displayed as the localized "Level" text followed by "1".
					levelText.text = Localization.GetText("Level") + " " + (m_levelIndex + 1);
				}
			}
		}

		// Methods
		protected virtual void OnEnable()
		{
			confirmButton.onClick.AddListener(OnConfirmClicked);
			closeButton.onClick.AddListener(OnCloseClicked);
		}

		/// <summary>
		/// The null checks let disabling go ahead when a button reference is missing, whereas
		/// OnEnable assumes both buttons are set.
		/// </summary>
		protected virtual void OnDisable()
		{
			if (null != confirmButton)
			{
				confirmButton.onClick.RemoveListener(OnConfirmClicked);
			}
			if (null != closeButton)
			{
				closeButton.onClick.RemoveListener(OnCloseClicked);
			}
		}

		protected virtual void OnConfirmClicked()
		{
			if (!InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL))
			{
				// The counter is saved before the ad request and before PlayEvent is raised.
				SmurfsSaveService.Instance.playerData.interstitialPlaysSinceView++;
				SmurfsSaveService.Instance.Save(false);
				Sony.Advertising.PlayInterstitial(0);
				if (null != PlayEvent)
				{
					PlayEvent(levelIndex);
				}
			}
		}

		protected virtual void OnCloseClicked()
		{
			if (!InputLocker.IsLocked(InputLocker.Inputs.OTHER))
			{
				if (null != CancelEvent)
				{
					CancelEvent();
					// The analytics event is only sent when a listener handled the cancel.
					Sony.Analytics.Basic_Event("levelAbort");
				}
			}
		}

		protected override void OnBackButton()
		{
			// Back presses are ignored while the popup is hidden, still animating or not
			// interactable.
			if (isOn && !isTransitioningIn && !isTransitioningOut && interactable)
			{
				OnCloseClicked();
			}
		}

		/// <summary>
		/// Writes the header text directly, without the "Level n" formatting done by levelIndex.
		/// </summary>
		protected virtual void UpdateLevelHeaderText(string text)
		{
			if (null != levelText)
			{
				levelText.text = text;
			}
		}

		public void ToggleCloseButton(bool enabled)
		{
			closeButton.gameObject.SetActive(enabled);
		}
	}
}
