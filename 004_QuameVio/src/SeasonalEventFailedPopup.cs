/*
 * Popup shown when the event fails. Init starts the meter at the last viewed progress, then sets
 * its fill and label to the current progress against the target.
 */
using UnityEngine;
using UnityEngine.UI;

using QuameVio.BubbleShooter;

public class SeasonalEventFailedPopup : ClosePopup
{
	[SerializeField]
	private Image m_objectiveIcon;
	[SerializeField]
	private ImageFillMeter m_progressMeter;
	[SerializeField]
	private Text m_progressText;
	[SerializeField]
	private QuameVio.Lannodex.IconDatabase m_iconDatabase;

	public void Init(float seasonalEventProgress)
	{
		if (QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData == null)
		{
			LogIt.Error(this, "null ActiveSeasonalEvent.seasonalEventData");
			return;
		}

		m_progressMeter.SetInitialValue(QuameVio.Lannodex.SeasonalEventManager.GetUserViewedProgress());
		// The fill is progress over target; for example, 12 of 50 gives 0.24 and the text "12/50".
		m_progressMeter.fillAmount = seasonalEventProgress / QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData.amount;
		m_progressText.text = string.Empty + seasonalEventProgress + "/" + QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData.amount;

		// The icon keeps its existing sprite when the event names no objective icon.
		if (!string.IsNullOrEmpty(QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData.objectiveIcon))
		{
			m_objectiveIcon.sprite = m_iconDatabase.GetIcon(QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData.objectiveIcon);
		}
	}
}
