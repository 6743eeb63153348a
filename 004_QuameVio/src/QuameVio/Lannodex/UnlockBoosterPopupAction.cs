/*
 * PlayMaker collection action that shows a one-time popup introducing the booster unlocked at the
 * next level. It looks up the booster for the index after the highest completed one and checks a
 * per-booster PlayerPrefs flag; with no booster, no key or a set flag it finishes. The popup needs
 * a localized name, description and icon, and any missing one logs an error and finishes instead.
 * Opening the popup sets and saves the flag, and confirming unsubscribes, closes and finishes.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class UnlockBoosterPopupAction : CollectionAction
	{
		private NewBoosterUnlockedPopup m_newBoosterPopup;
		/// <summary>
		/// Boosters missing from this table never get the popup, since TryGetValue fails and the
		/// action finishes.
		/// </summary>
		private static readonly Dictionary<BoosterType, string> PLAYER_PREF_KEYS = new Dictionary<BoosterType, string>
		{
			{ BoosterType.RainbowBubble, "RAINBOW_UNLOCK_POPUP_FTUE" },
			{ BoosterType.QueueExtend, "QUEUEEXTEND_UNLOCK_POPUP_FTUE" },
			{ BoosterType.SuperFill, "SUPERFILL_UNLOCK_POPUP_FTUE" },
			{ BoosterType.MoreBubbles, "MOREBUBBLES_UNLOCK_POPUP_FTUE" },
			{ BoosterType.HorizontalZap, "HORIZONTAL_UNLOCK_POPUP_FTUE" },
			{ BoosterType.VerticalZap, "VERTICAL_UNLOCK_POPUP_FTUE" },
			{ BoosterType.ColorClear, "COLORCLEAR_UNLOCK_POPUP_FTUE" },
			{ BoosterType.StarShower, "STARSHOWER_UNLOCK_POPUP_FTUE" }
		};

		public override void OnEnter()
		{
			base.OnEnter();

			int highestLevelCompletedIndex = saveService.playerData.highestLevelCompletedIndex;
			// For example, a highest completed index of 9 looks up the booster whose unlock level
			// is 10.
			int nextLevelIndex = highestLevelCompletedIndex + 1;
			BoosterType unlockType = boosterDatabase.GetBoosterTypeByUnlockLevel(nextLevelIndex);
			string playerPrefsKey;
			if ((unlockType != BoosterType.None) && PLAYER_PREF_KEYS.TryGetValue(unlockType, out playerPrefsKey) &&
			    PlayerPrefs.GetInt(playerPrefsKey, 0) == 0)
			{
				ShowUnlockPopup(unlockType, playerPrefsKey);
			}
			else
			{
				Finish();
			}
		}

		private void ShowUnlockPopup(BoosterType unlockType, string playerPrefsKey)
		{
			m_newBoosterPopup = popupService.GetPopup<NewBoosterUnlockedPopup>("NewBoosterPopup");
			string localizedDescription = boosterDatabase.GetLocalizedDescription(unlockType);
			string localizedName = boosterDatabase.GetLocalizedName(unlockType);
			Sprite iconSprite = IconDatabase.GetIcon(unlockType);
			if (string.IsNullOrEmpty(localizedName))
			{
				LogIt.Error(this, "Unable to get localized name for booster :" + unlockType);
				Finish();
				return;
			}
			if (string.IsNullOrEmpty(localizedDescription))
			{
				LogIt.Error(this, "Unable to get localized description for booster :" + unlockType);
				Finish();
				return;
			}
			if (iconSprite == null)
			{
				LogIt.Error(this, "Unable to get sprite from icondatabase for booster :" + unlockType);
				Finish();
				return;
			}
			m_newBoosterPopup.UpdateInfo(unlockType, localizedName, localizedDescription, iconSprite);
			m_newBoosterPopup.ConfirmEvent += HandleClosePopup;
			LogIt.LogFormat("Attempting to open {0} popup.", unlockType.ToString());
			popupService.OpenAndCloseOthers(m_newBoosterPopup);
			// The flag is set as soon as the popup opens, so it won't show again even if the
			// player leaves before confirming.
			PlayerPrefs.SetInt(playerPrefsKey, 1);
			PlayerPrefs.Save();
		}

		private void HandleClosePopup()
		{
			m_newBoosterPopup.ConfirmEvent -= HandleClosePopup;
			popupService.ClosePopup(m_newBoosterPopup);
			Finish();
		}
	}
}
