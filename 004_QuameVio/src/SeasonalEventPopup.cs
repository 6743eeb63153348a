/*
 * Pop-up for the running seasonal event. It shows the header, blurb, objective icon, time left and
 * progress, and lets the player close it or raise PayToWin. Opening and closing are driven from
 * Update by the base class's isOn state together with isIn, which start DOTween scale and move
 * animations and dispatch the intro and outro events when they finish. Init loads the saved state
 * and sets the meter from the last seen progress toward the current ratio, then marks that
 * progress as seen. Completion is rechecked whenever the meter finishes a transition, and a
 * finished event switches the timer and progress text to a completed view.
 */
using System;
using QuameVio.BubbleShooter;
using DG.Tweening;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class SeasonalEventPopup : ClosePopup
{
    [SerializeField]
    private Button m_OKButton;

    [SerializeField]
    private Button m_PayToWinButton; // gem shortchange for seasonal event progress

    [SerializeField]
    private Transform m_timerBar;

    [SerializeField]
    private Text m_timerText;

    [SerializeField]
    private Color m_timerTextColor;

    [SerializeField]
    private Color m_timerTextAlertColor;

    [SerializeField]
    private Text m_progressText;

    [SerializeField]
    private Image m_objectiveIcon;

    [SerializeField]
    private Text m_blurbText;

    [SerializeField] private ImageFillMeter m_progressMeter;
    [SerializeField] private Text m_headerText;

    public Transform movementTarget;

    public event Action PayToWin;

    [SerializeField]
    private IconDatabase m_iconDatabase;

    /// <summary>
    /// Null until Init; Update shows no event details before then.
    /// </summary>
    private ActiveSeasonalEvent m_seasonalEvent;

    /// <summary>
    /// Filled from HasCompletedSeasonalEvent in CheckIfComplete; when true, Update hides the timer
    /// and shows Complete!.
    /// </summary>
    private bool completed;
    /// <summary>
    /// True from the end of the intro animation until the end of the outro; Update uses it to
    /// choose which animation to start.
    /// </summary>
    private bool isIn = false;

    /// <summary>
    /// The first enable hides the object at once. Init clears the flag too, so a popup initialised
    /// before its first enable is not hidden.
    /// </summary>
    private bool firstLoad = true;

    /// <summary>
    /// Base step in seconds: the scale tweens and the sideways move take twice this, 0.4 seconds,
    /// and each half of the bounce takes 0.2.
    /// </summary>
    private float popupSpeed = 0.2f;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (m_OKButton)
        {
            m_OKButton.onClick.AddListener(OnCloseClicked);
        }

        if (m_PayToWinButton)
        {
            m_PayToWinButton.onClick.AddListener(OnPayToWinClicked);
        }
        
        if (firstLoad)
        {
            gameObject.SetActive(false);
            firstLoad = false;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (m_OKButton)
        {
            m_OKButton.onClick.RemoveListener(OnCloseClicked);
        }

        if (m_PayToWinButton)
        {
            m_PayToWinButton.onClick.RemoveListener(OnPayToWinClicked);
        }
    }

    /// <summary>
    /// Marks the popup as in and turns on interaction; an outro already running is only logged.
    /// </summary>
    protected override void OnIntroEnd()
    {
        if (isTransitioningOut)
        {
            LogIt.Error(this, "Unexpected intro ending while outro is already running");
        }

        isTransitioningIn = false;
        this.isIn = true;
        if (canvasGroup && !interactable)
        {
            interactable = true;
            canvasGroup.interactable = true;
        }
    }

    public void Start()
    {
        // Completion is rechecked each time the meter finishes a transition.
        m_progressMeter.TransitionDoneEvent += CheckIfComplete;
    }

    public void Init()
    {
        firstLoad = false;
        m_seasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();
        // The order matters. Seen progress 4 of 10 starts the meter at 0.4, fillAmount then gets
        // the event's current ratio, and only afterwards does UpdateUserViewedProgress make the
        // current progress the new seen value for the next opening.
        m_progressMeter.SetInitialValue(SeasonalEventManager.GetUserViewedProgress());
        m_progressMeter.fillAmount = m_seasonalEvent.GetProgressRatio();
        SeasonalEventManager.UpdateUserViewedProgress();
        // The argument is ignored; this call sets completed before the first Update.
        CheckIfComplete(0);
        m_timerBar.gameObject.SetActive(true);
        m_PayToWinButton.gameObject.SetActive(true);
    }

    public void CheckIfComplete(float fill)
    {
        completed = SeasonalEventManager.HasCompletedSeasonalEvent;
    }

    public void StartAnimationForPopup()
    {
        DispatchIntroStartEvent();
        // Scaling to full size and the sideways move both take 0.4 s. The two vertical moves go up
        // 3 units and then back down, and because blendable tweens add their offsets they give a
        // bounce with no net change in height.
        movementTarget.DOScale(Vector3.one, popupSpeed * 2).SetAutoKill(true).OnComplete(OnTranstioningInComplete);
        movementTarget.DOBlendableMoveBy(Vector3.up * 3, popupSpeed).SetEase(Ease.OutCirc).SetAutoKill(true);
        movementTarget.DOBlendableMoveBy(-Vector3.up * 3, popupSpeed).SetEase(Ease.InCirc).SetDelay(popupSpeed).SetAutoKill(true);

        // The move covers the distance to the attach point measured at the start, so the popup
        // ends on that point unless something else moves it.
        var moveDirection = NewPopupService.Instance.attachPoint.position - movementTarget.position;
        movementTarget.DOBlendableMoveBy(moveDirection, popupSpeed * 2).SetAutoKill(true);
    }

    protected override void OnIntroStart()
    {
        base.OnIntroStart();

        // Each text or icon is replaced only when the event data names one; otherwise the prefab's
        // content stays.
        if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.headerLocID))
        {
            m_headerText.text = Localization.GetText(ActiveSeasonalEvent.seasonalEventData.headerLocID);
        }

        if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.blurbID))
        {
            // The event's amount fills the {0} slot of the localized blurb, so an amount of 30
            // appears there as 30.
            m_blurbText.text = string.Format(Localization.GetText(ActiveSeasonalEvent.seasonalEventData.blurbID), ActiveSeasonalEvent.seasonalEventData.amount);
        }

        if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.objectiveIcon))
        {
            m_objectiveIcon.sprite = m_iconDatabase.GetIcon(ActiveSeasonalEvent.seasonalEventData.objectiveIcon);
        }
    }

    /// <summary>
    /// Called when the scale tween completes; setting isIn keeps Update from restarting the intro.
    /// </summary>
    private void OnTranstioningInComplete()
    {
        isIn = true;
        isTransitioningIn = false;
        DispatchIntroEndEvent();
    }

    private void TransitionOut()
    {
        DispatchOutroStartEvent();
        movementTarget
            .DOScale(Vector3.zero, popupSpeed * 2)
            .SetAutoKill(true)
            .OnComplete(TransitionOutComplete);
        // Mirrors the intro while scaling to zero over 0.4 s: a bounce down then up with no net
        // change, plus a shift by the target's current offset from this transform.
        movementTarget.DOBlendableMoveBy(-Vector3.up * 3, popupSpeed).SetEase(Ease.OutCirc).SetAutoKill(true);
        movementTarget.DOBlendableMoveBy(Vector3.up * 3, popupSpeed).SetEase(Ease.InCirc).SetDelay(popupSpeed).SetAutoKill(true);
        movementTarget.DOBlendableMoveBy(movementTarget.position - transform.position, popupSpeed * 2).SetAutoKill(true);
    }

    /// <summary>
    /// Clearing isIn here stops Update from starting the outro again.
    /// </summary>
    private void TransitionOutComplete()
    {
        isIn = false;
        isTransitioningOut = false;
        DispatchOutroEndEvent();
    }

    /// <summary>
    /// Only raises PayToWin; any purchase flow belongs to its subscribers.
    /// </summary>
    protected virtual void OnPayToWinClicked()
    {
        if (PayToWin != null)
        {
            PayToWin();
        }
    }

    protected override void Update()
    {
        if (m_seasonalEvent != null)
        {
            // A completed event hides the timer bar and replaces the progress text; the other
            // branch refreshes the running view.
            if (completed)
            {
                if (m_timerBar == null || m_timerBar.gameObject == null)
                {
                    LogIt.Error(this, "null m_timerBar or gameObject");
                }
                else
                {
                    m_timerBar.gameObject.SetActive(false);
                }

                if (m_progressText == null)
                {
                    LogIt.Error(this, "null m_progressText");
                }
                else
                {
                    m_progressText.text = "Complete!";
                }
            }
            else
            {
                if (m_seasonalEvent == null)
                {
                    LogIt.Error(this, "null seasonal event");
                }
                else
                {
                    if (m_timerText == null)
                    {
                        LogIt.Error(this, "null m_timerText");
                    }
                    else
                    {
                        m_timerText.text = m_seasonalEvent.TimeRemainingText();
                        // With under 5 hours left the timer uses the alert color.
                        if(ActiveSeasonalEvent.timeRemaining != null
                            && ActiveSeasonalEvent.timeRemaining.Value.TotalHours < 5)
                        {
                            m_timerText.color = m_timerTextAlertColor;
                        }
                        else
                        {
                            m_timerText.color = m_timerTextColor;
                        }
                    }

                    if (m_progressText == null || ActiveSeasonalEvent.seasonalEventData == null)
                    {
                        LogIt.Error(this, "null m_progressText or season");
                    }
                    else
                    {
                        // Progress 7 against an amount of 20 shows 7/20.
                        m_progressText.text = string.Empty + m_seasonalEvent.progress + "/" + ActiveSeasonalEvent.seasonalEventData.amount;
                    }
                }
            }
        }

        base.Update();

        // An open popup that is neither in nor animating in starts its intro, and a closed one
        // that is still in and not already leaving starts its outro; in every other state nothing
        // starts.
        if (isOn && !isTransitioningIn && !isIn)
        {
            StartAnimationForPopup();
        }
        else if (!isOn && !isTransitioningOut && isIn)
        {
            TransitionOut();
        }
    }
}
