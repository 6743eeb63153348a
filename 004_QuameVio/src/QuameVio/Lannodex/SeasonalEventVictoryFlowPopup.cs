using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// After a won level during a seasonal event: the event's meter fills from the progress held
	/// before the level to the current one, and the completed banner shows when this level
	/// completed the event.
	/// </summary>
	public class SeasonalEventVictoryFlowPopup : ClosePopup
	{
		[SerializeField]
		private ImageFillMeter m_progressMeter;

		[SerializeField]
		private Text m_progressText;

		[SerializeField]
		private Image m_objectiveIcon;

		[SerializeField]
		private IconDatabase m_iconDatabase;

		[SerializeField]
		private GameObject m_completedBanner;

		public void PopulateData(ActiveSeasonalEvent seasonalEvent, int progressBeforeLevel, bool startedLevelCompleted)
		{
			SeasonalEventData eventData = ActiveSeasonalEvent.seasonalEventData;
			if (eventData == null)
			{
				LogIt.Error(this, "null ActiveSeasonalEvent.seasonalEventData");
				return;
			}

			m_progressMeter.SetInitialValue(eventData.amount > 0 ? (float)progressBeforeLevel / eventData.amount : 0f);
			m_progressMeter.fillAmount = seasonalEvent.GetProgressRatio();
			m_progressText.text = Mathf.Min(seasonalEvent.progress, eventData.amount) + "/" + eventData.amount;
			if (!string.IsNullOrEmpty(eventData.objectiveIcon))
			{
				m_objectiveIcon.sprite = m_iconDatabase.GetIcon(eventData.objectiveIcon);
			}

			m_completedBanner.SetActive(!startedLevelCompleted && SeasonalEventManager.HasCompletedSeasonalEvent);
		}
	}
}
