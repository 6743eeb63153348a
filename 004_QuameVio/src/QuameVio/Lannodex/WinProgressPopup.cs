using System;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Popup that only exposes an event for moving to the next step.
    /// </summary>
    public class WinProgressPopup : AnimatorPopup
    {
        public event Action NextEvent;
    }
}
