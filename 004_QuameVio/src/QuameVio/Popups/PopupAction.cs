/*
 * Popup actions; Unknown is 0 and so is the default.
 */
namespace QuameVio.Popups
{
    public enum PopupAction
    {
        Unknown,
        Close,
        CloseAllReset,
        OpenAndCloseOthers,
        OpenAndPutOnTopOfStack
    }
}
