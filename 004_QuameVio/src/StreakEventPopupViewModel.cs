/*
 * Supplies the streak event popup with its texts, remaining time, progress counts and reward
 * icons. The constructor takes the active streak event once and stores it as a nullable struct.
 * When no event was active, the getters fall back to "00:00:00", TimeSpan.Zero, a max count of 3
 * and null sprites. Progress values are read live from the save service, and
 * UpdateUserViewedProgress writes the viewed value and saves it at once.
 */
using QuameVio.Lannodex;
using System;
using QuameVio.Windowing;
using UnityEngine;
using QuameVio.Frameworks.Localization;

public class StreakEventPopupViewModel : BaseViewModel, IStreakEventPopupViewModel
{
    private string m_bottomButtonText;
    private readonly StreakEventData? m_streakEventData;
    private IStreakEventPopupViewModel _streakEventPopupViewModelImplementation;

    //Private events
    private event Action BottomButtonClickedEvent;

    public StreakEventPopupViewModel(bool _isFirstTime, bool _isCollectionScene, IconDatabase _iconDatabase, Action _bottomButtonClickAction)
    {
        // Outside the collection scene the button uses the localized "Continue" text, and inside
        // it the "Play" text.
        m_bottomButtonText = !_isCollectionScene ? Localization.GetText("Continue") : Localization.GetText("Play");
        m_streakEventData = StreakEventsManager.GetActiveEvent();

        IsFirstTime = _isFirstTime;
        IsLoadedFromCollectionScene = _isCollectionScene;

        m_iconDb = _iconDatabase;
        // Assigning the action directly makes it the event's only handler.
        BottomButtonClickedEvent = _bottomButtonClickAction;
    }

    public bool IsFirstTime { get; private set; }
    public bool IsLoadedFromCollectionScene { get; private set; }

    public string TimeRemainingText
    {
        get { return m_streakEventData != null ? m_streakEventData.Value.TimeRemainingText : "00:00:00"; }
    }

    public string BottomButtonText
    {
        get { return m_bottomButtonText; }
    }

    public TimeSpan TimeRemaining
    {
        get
        {
            // Falls back to zero both when no event was active and when the event has no
            // time-remaining value.
            return m_streakEventData != null && m_streakEventData.Value.TimeRemaining != null ? m_streakEventData.Value.TimeRemaining.Value : TimeSpan.Zero;
        }
    }

    public int CurrentStreakProgress
    {
        get { return SmurfsSaveService.Instance.playerData.currentStreakProgress; }
    }

    public int UserViewedProgress
    {
        get { return SmurfsSaveService.Instance.playerData.userViewedStreakProgress; }
    }

    public int MaxStreakCount
    {
        get { return m_streakEventData != null ? m_streakEventData.Value.MaxStreakCount : 3; }
    }

    /// <summary>
    /// Persists immediately, so the viewed progress is saved even if the popup is not closed
    /// normally.
    /// </summary>
    public void UpdateUserViewedProgress(int progressViewed)
    {
        SmurfsSaveService.Instance.playerData.userViewedStreakProgress = progressViewed;
        SmurfsSaveService.Instance.Save();
    }

    public void HandleBottomButtonClick()
    {
        if (BottomButtonClickedEvent != null)
            BottomButtonClickedEvent();
    }

    IconDatabase m_iconDb;

    public Sprite FirstBoosterSprite
    {
        // Each booster sprite comes from the icon database, looked up by the booster of the
        // matching streak reward.
        get { return m_streakEventData != null ? m_iconDb.GetIcon(m_streakEventData.Value.FirstStreakReward.booster) : null; }
    }
    public Sprite SecondBoosterSprite
    {
        get { return m_streakEventData != null ? m_iconDb.GetIcon(m_streakEventData.Value.SecondStreakReward.booster) : null; }
    }
    public Sprite ThirdBoosterSprite
    {
        get { return m_streakEventData != null ? m_iconDb.GetIcon(m_streakEventData.Value.ThirdStreakReward.booster) : null; }
    }
}
