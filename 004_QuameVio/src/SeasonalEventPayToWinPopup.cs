/*
 * Pop-up for paying to finish a seasonal event. It shows progress against the goal, the time left
 * and the cost, and raises WinFill when the button is pressed. Init must run first: Update draws
 * nothing until Init has stored the saved event state, and Init reads the shared event data that
 * GetCurrentSeasonalEventState sets.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class SeasonalEventPayToWinPopup : ClosePopup
{

    [SerializeField]
    private Button m_PayToWinButton; // gem shortchange for seasonal event progress

    [SerializeField]
    private Text m_progressText;

    [SerializeField]
    private Image m_objectiveIcon;

    [SerializeField]
    private Text m_buttonAmountText;

    [SerializeField]
    private Text m_timerText;

    [SerializeField]
    private Color m_timerTextColor;

    [SerializeField]
    private Color m_timerTextAlertColor;

    [SerializeField] private ImageFillMeter m_progressMeter;

    public event Action WinFill;

    [SerializeField]
    private IconDatabase m_iconDatabase;

    /// <summary>
    /// Null until Init runs; Update skips drawing while it is null.
    /// </summary>
    private ActiveSeasonalEvent m_activeSeasonalEvent;

    protected override void OnEnable()
    {
        base.OnEnable();

        m_PayToWinButton.onClick.AddListener(OnPayToWinClicked);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // The button may already be destroyed when the popup is torn down, so it is checked before
        // the listener is removed.
        if (m_PayToWinButton)
        {
            m_PayToWinButton.onClick.RemoveListener(OnPayToWinClicked);
        }
    }

    protected override void Update()
    {
        // Make this thing show some progress and time left
        if (m_activeSeasonalEvent != null)
        {
            m_PayToWinButton.gameObject.SetActive(true);
            // Progress 7 against an amount of 20 shows 7/20.
            m_progressText.text = string.Empty + m_activeSeasonalEvent.progress + "/" + ActiveSeasonalEvent.seasonalEventData.amount;
            m_timerText.text = QuameVio.Frameworks.Localization.Localization.GetText("EndsHefty") + ":" + m_activeSeasonalEvent.TimeRemainingText();

            // With under 5 hours left the timer switches to the alert color.
            if (ActiveSeasonalEvent.timeRemaining != null
                && ActiveSeasonalEvent.timeRemaining.Value.TotalHours < 5)
            {
                m_timerText.color = m_timerTextAlertColor;
            }
            else
            {
                m_timerText.color = m_timerTextColor;
            }

            if (m_timerText.text == string.Empty)
            {
                m_timerText.text = "EXPIRED";
            }
        }
    }

    public void Init()
    {
        m_activeSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();
        // The meter starts at the last seen fraction; unlike SeasonalEventPopup.Init, this does
        // not mark the current progress as seen.
        m_progressMeter.SetInitialValue(SeasonalEventManager.GetUserViewedProgress());

        if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.objectiveIcon))
        {
            m_objectiveIcon.sprite = m_iconDatabase.GetIcon(ActiveSeasonalEvent.seasonalEventData.objectiveIcon);
        }
        m_buttonAmountText.text = string.Empty + QuameVio.Frameworks.Localization.Localization.ConvertInt(m_activeSeasonalEvent.PayToWinCost());
    }

    /// <summary>
    /// Only raises WinFill; the payment itself is left to its subscribers.
    /// </summary>
    protected virtual void OnPayToWinClicked()
    {
        if (WinFill != null)
        {
            WinFill();
        }
    }
}
