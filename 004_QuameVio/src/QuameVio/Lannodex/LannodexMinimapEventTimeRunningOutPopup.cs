using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Warns that the minimap event is about to end; its play button raises PlayEvent.
	/// </summary>
	public class LannodexMinimapEventTimeRunningOutPopup : ClosePopup
	{
		[SerializeField]
		private Button m_playButton;

		public event Action PlayEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			m_playButton.onClick.AddListener(OnPlayClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_playButton.onClick.RemoveListener(OnPlayClicked);
		}

		private void OnPlayClicked()
		{
			if (PlayEvent != null)
			{
				PlayEvent();
			}
		}
	}
}
