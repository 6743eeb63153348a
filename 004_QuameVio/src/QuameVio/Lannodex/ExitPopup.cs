/*
 * Adds nothing to ConfirmCancelPopup; only the type is distinct.
 */
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class ExitPopup : ConfirmCancelPopup
    {
    }
}
