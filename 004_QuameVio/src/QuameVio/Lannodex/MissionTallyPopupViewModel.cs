/*
 * Supplies the mission tally popup with its level number, unlock flag and streak crown, and turns
 * the popup's requests into calls on three callbacks given to the constructor. The crown sprite is
 * resolved once at construction, while GetIconForId looks icons up in the same database on each
 * call.
 */
using UnityEngine;
using System;
using QuameVio.Windowing;
using QuameVio.Frameworks.Localization;
using QuameVio.ToolTips;

namespace QuameVio.Lannodex
{
    public class MissionTallyPopupViewModel : BaseViewModel, IMissionTallyPopupViewModel
    {
        #region Member Variables

		/// <summary>
		/// Starts at -1, but the only constructor always overwrites it with the given level.
		/// </summary>
		private int m_levelNumberCompleted = -1;
        private bool m_isMivilinUnlocked;
        private int? m_dailyGiveActive;
        private Sprite m_streakCrownSprite;

        private IconDatabase m_iconDatabase;

		#endregion

		#region Public Properties

		public bool IsMivilinUnlocked { get { return m_isMivilinUnlocked; } }
		public int LevelNumberCompleted { get { return m_levelNumberCompleted; } }
		public int? DailyGiveActive
		{
			get
			{
				return m_dailyGiveActive;
			}
			set
			{
				m_dailyGiveActive = value;
			}
		}

		#endregion

		#region Events

		private event Action GoToCollectionEvent;

		private event Action ShareClickedEvent;

		private event Action PlayButtonClickedEvent;

		#endregion

        #region Constructor

		public MissionTallyPopupViewModel(
			int _levelCompleted,
			bool _isMivilinUnlocked,
			int streakLevel,
			int? _dailyGiftActive,
			IconDatabase _iconDatabase,
			Action _gotoCollectionAction,
			Action _shareAction,
			Action _playButtonAction)
		{
			m_levelNumberCompleted = _levelCompleted;
			this.m_isMivilinUnlocked = _isMivilinUnlocked;
			this.m_iconDatabase = _iconDatabase;
			this.DailyGiveActive = _dailyGiftActive;
			this.GoToCollectionEvent = _gotoCollectionAction;
			this.ShareClickedEvent = _shareAction;
			this.PlayButtonClickedEvent = _playButtonAction;

			// Only a positive streak looks up a crown. A streak of 0 or less leaves the sprite
			// null, which the view treats as no crown, and the database is not touched here.
			if (streakLevel > 0)
				m_streakCrownSprite = _iconDatabase.GetIconForStreak(streakLevel);
		}

        #endregion

        #region IMissionTallyPopupViewModel implementation

		public Sprite GetStreakCrown(){
			return m_streakCrownSprite;
		}

		/// <summary>
		/// Each forwarding method does nothing when its callback was null.
		/// </summary>
		public void GotoCollection(){
			if(this.GoToCollectionEvent != null)
				this.GoToCollectionEvent();
		}

		public void GotoNextLevel(){
			if(this.PlayButtonClickedEvent != null)
				this.PlayButtonClickedEvent();
		}

		public void HandleShareButtonClick(){
			if(this.ShareClickedEvent != null)
				this.ShareClickedEvent();
		}

		public Sprite GetIconForId(string iconId){
			return this.m_iconDatabase.GetIcon(iconId);
		}

        #endregion

	}
}
