/*
 * Marks the popup off as its outro starts; outro end does nothing.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

public class DimPopup : AnimatorPopup
{
    protected override void OnOutroStart()
    {
        isOn = false;
    }

    protected override void OnOutroEnd()
    {
    }
}
