/*
 * PlayMaker action that shows a one-time cinematic while highestLevelCompletedIndex is 0. On
 * enter, when the move key is not yet in completedFtues, it records the key and saves before
 * opening the cinematic popup, so the dialogue is not shown again even if it is interrupted. The
 * done event closes the popup and finishes the action. In every other case the action finishes
 * immediately.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class MivilinMoveFTUEAction : CollectionAction
	{
		public const string MIVILIN_MOVE_FTUE_KEY = "MIVILIN_MOVE_FTUE_KEY";

		private CinematicPopup m_dialoguePopup;

		public override void OnEnter()
		{
			base.OnEnter();

			if (saveService.playerData.highestLevelCompletedIndex == 0)
			{
				var FTUEState = saveService.playerData.completedFtues.Contains(MIVILIN_MOVE_FTUE_KEY);
				if (!FTUEState)
				{
					if (!saveService.playerData.completedFtues.Contains(MIVILIN_MOVE_FTUE_KEY))
					{
						saveService.playerData.completedFtues.Add(MIVILIN_MOVE_FTUE_KEY);
						saveService.Save();
					}

					var cinemaKey = "PapaMivilinFTUE_MoveMivilin";
					CinematicData data = cinematicDatabase.GetCinematicData(cinemaKey);

					m_dialoguePopup = popupService.GetPopup<CinematicPopup>("CinematicPopup");
					m_dialoguePopup.DoneEvent += HandleDoneEvent;
					m_dialoguePopup.RunCinematic(data);
					popupService.OpenAndCloseOthers(m_dialoguePopup);

					Sony.Analytics.Tutorial_Event("mivilinMoveFTUE");
				}
				else
				{
					Finish();
				}
			}
			else
			{
				Finish();
			}
		}

		private void HandleDoneEvent()
		{
			m_dialoguePopup.DoneEvent -= HandleDoneEvent;
			popupService.ClosePopup(m_dialoguePopup);

			Finish();
		}
	}
}

public class WaitingOnPlayerInputAction : QuameVio.Lannodex.CollectionAction { }
