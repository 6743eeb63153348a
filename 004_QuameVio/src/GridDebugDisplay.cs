/// <summary>
/// The debug switch for showing the board grid, toggled from the About popup.
/// </summary>
public static class GridDebugDisplay
{
    public static bool IsVisible { get; set; }
}
