/*
 * Declares a minimap HUD view, bound to its view model, that can open a no-hearts popup.
 */
using QuameVio.Windowing;

public interface IMinimapHudView : IView<IMinimapHudViewModel>
{
    void OpenNoHeartsPopup();
}
