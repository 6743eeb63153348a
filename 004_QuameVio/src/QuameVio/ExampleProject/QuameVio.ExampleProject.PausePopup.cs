/*
 * Extends the settings popup with a quit button and a level title. Quit clicks are forwarded as
 * QuitEvent. The title reads Pause_Title for mini-map or infinity levels, and "Level n+1" for all
 * other levels.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject
{
	public class PausePopup : SettingsPopup
	{
		// Events
		public event Action QuitEvent;

		// Fields
		[SerializeField]
		private Button quitButton;
		[SerializeField]
		private Text levelText;
		private int m_levelIndex;

		// Properties
		public int levelIndex
		{
			get
			{
				return m_levelIndex;
			}
			set
			{
				m_levelIndex = value;
				// Both configuration flags default to false, so levels that lack them get the
				// numbered title.
				if (BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false) || BaseGameInitializer.GetLevelConfiguration("isInfinity", false))
				{
					levelText.text = Localization.GetText("Pause_Title");
				}
				else
				{
					levelText.text = Localization.GetText("Level") + " " + (m_levelIndex + 1);
				}
			}
		}

		// Methods
		protected override void OnEnable()
		{
			// The quit listener is added after the base setup and removed before the base
			// teardown, mirroring the order.
			base.OnEnable();
			quitButton.onClick.AddListener(OnQuitButtonClicked);
		}

		protected override void OnDisable()
		{
			if (null != quitButton)
			{
				quitButton.onClick.RemoveListener(OnQuitButtonClicked);
			}
			base.OnDisable();
		}

		protected virtual void OnQuitButtonClicked()
		{
			if (null != QuitEvent)
			{
				QuitEvent();
			}
		}
	}
}
