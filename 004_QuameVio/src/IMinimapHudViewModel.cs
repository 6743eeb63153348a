using QuameVio.Windowing;

/// <summary>
/// View model the minimap HUD view binds to.
/// </summary>
public interface IMinimapHudViewModel : IViewModel
{
}
