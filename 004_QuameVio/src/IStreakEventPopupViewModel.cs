/*
 * Declares a streak event popup view model: flags for first showing and collection-scene loading,
 * and time remaining and button text. It also holds three booster sprites and the current streak
 * progress against the progress the user has viewed, out of a maximum count.
 */
using System;
using System.ComponentModel;
using QuameVio.Windowing;
using UnityEngine;

public interface IStreakEventPopupViewModel : IViewModel, INotifyPropertyChanged
{
    bool IsFirstTime { get; }
    bool IsLoadedFromCollectionScene { get; }

    string TimeRemainingText { get; }
    string BottomButtonText { get; }

    int CurrentStreakProgress { get; }
    int UserViewedProgress { get; }
    int MaxStreakCount { get; }
    TimeSpan TimeRemaining { get; }

    /// <summary>
    /// Takes the amount of progress the view has shown, which is tracked apart from
    /// CurrentStreakProgress.
    /// </summary>
    void UpdateUserViewedProgress (int progressViewed);
    void HandleBottomButtonClick();

    Sprite FirstBoosterSprite { get; }
    Sprite SecondBoosterSprite { get; }
    Sprite ThirdBoosterSprite { get; }
}
