/*
 * View-model contract for the end-of-level tally popup: unlock state, completed level number and
 * an optional daily value, plus navigation and share actions.
 */
using QuameVio.Windowing;
using JetBrains.Annotations;
using UnityEngine;
using System.ComponentModel;

namespace QuameVio.Lannodex
{
	public interface IMissionTallyPopupViewModel : IViewModel, INotifyPropertyChanged
	{
		bool IsMivilinUnlocked { get; }
		int LevelNumberCompleted { get; }
		int? DailyGiveActive { get; }

		/// <summary>
		/// Callers must handle a null sprite.
		/// </summary>
		[CanBeNull]
		Sprite GetStreakCrown();
		void GotoCollection();
		void GotoNextLevel();
		void HandleShareButtonClick();
	}
}
