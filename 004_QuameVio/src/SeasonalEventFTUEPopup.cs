/*
 * Popup that closes from its OK button and, when its intro starts, shows the localized header of
 * the active seasonal event.
 */
using UnityEngine;
using UnityEngine.UI;

using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;

public class SeasonalEventFTUEPopup : ClosePopup
{
	[SerializeField]
	private Button m_OKButton;
	[SerializeField]
	private Text m_headerText;

	protected override void OnEnable()
	{
		base.OnEnable();

		if (m_OKButton)
		{
			m_OKButton.onClick.AddListener(OnCloseClicked);
		}
	}

    protected override void OnDisable()
	{
        base.OnDisable();

		if (m_OKButton)
		{
			m_OKButton.onClick.RemoveListener(OnCloseClicked);
		}
    }

	protected override void OnIntroStart()
	{
		base.OnIntroStart();

		if (m_headerText == null || QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData == null)
		{
			LogIt.Error(this, "null m_headerText or seasonalEventData");
			return;
		}

		// Reads the static event data at intro time, so the header reflects whichever event is
		// active when the popup opens; if that data is missing, the header keeps its current text.
		m_headerText.text = Localization.GetText(QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData.headerLocID, null);
	}
}
