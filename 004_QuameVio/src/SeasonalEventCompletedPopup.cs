/*
 * Popup that closes from its OK button; the handler is attached on enable and detached on disable,
 * so re-enabling never registers it twice.
 */
using UnityEngine;
using UnityEngine.UI;

using QuameVio.BubbleShooter;

public class SeasonalEventCompletedPopup : ClosePopup
{
	[SerializeField]
	private Button m_OKButton;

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
}
