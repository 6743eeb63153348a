/*
 * Plain C# view model base. SetProperty writes a backing field only when the new value differs,
 * then raises PropertyChanged with the property's name for bound views to refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

// ReSharper disable once CheckNamespace

namespace QuameVio.Windowing
{
    /// <summary>
    /// Base class for IViewModels for any custom view model implementation.
    /// </summary>
    public abstract class BaseViewModel : IViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling member, so SetProperty(ref m_score, 5)
        /// inside a Score setter raises "Score".
        /// </summary>
        protected bool SetProperty<T>(ref T privateBackingField, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                LogIt.Error(this, "missing propertyName");
                return false;
            }

            // object.Equals handles null on either side; an equal value returns false and raises
            // no event.
            if (object.Equals(privateBackingField, newValue))
            {
                return false;
            }

            privateBackingField = newValue;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                LogIt.Error(this, "missing propertyName");
                return;
            }

            // The local copy is what gets invoked, so a subscriber removed after the null check
            // cannot leave a null delegate.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
