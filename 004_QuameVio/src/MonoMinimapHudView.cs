/*
 * Abstract minimap HUD view; subclasses supply the no-hearts popup the minimap view model opens.
 */
using QuameVio.Windowing;
using UnityEngine;

public abstract class MonoMinimapHudView : BaseView<IMinimapHudViewModel>, IMinimapHudView {

    public abstract void OpenNoHeartsPopup();
}
