/// <summary>
/// Gives notification action and category options as enums with explicit numbers: action behavior,
/// context, activation mode, category options and action options.
/// </summary>
public enum UIUserNotificationActionBehavior
{
    UIUserNotificationActionBehaviorDefault = 0,
    UIUserNotificationActionBehaviorTextInput = 1
}

public enum UIUserNotificationActionContext
{
    UIUserNotificationActionContextDefault = 0,
    UIUserNotificationActionContextMinimal = 1
}

public enum UIUserNotificationActivationMode
{
    UIUserNotificationActivationModeForeground = 0,
    UIUserNotificationActivationModeBackground = 1
}

/// <summary>
/// Explicit values 0 to 2; the enum is not marked as flags.
/// </summary>
public enum UNNotificationCategoryOptions
{
    UNNotificationCategoryOptionNone = 0,
    UNNotificationCategoryOptionCustomDismissAction = 1,
    UNNotificationCategoryOptionAllowInCarPlay = 2
}

/// <summary>
/// 0, 1 and 2 are plain values, not bits, so OR-ing 1 with 2 gives 3, which no member has.
/// </summary>
public enum UNUserNotificationAction
{
    UNNotificationActionOptionAuthenticationRequired = 0,
    UNNotificationActionOptionDestructive = 1,
    UNNotificationActionOptionForeground = 2
}
