using System;
using QuameVio.Windowing;

namespace QuameVio.Popups
{
    /// <summary>
    /// Interface for popup views.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IPopupView<T> : IView<T> where T : IViewModel
    {
        /// <summary>
        /// A plain Action with no arguments, so handlers cannot tell which view closed.
        /// </summary>
        event Action Closed;
    }
}
