/*
 * Same change-notification pattern as BaseViewModel, but as a MonoBehaviour, so a view model can
 * live on a GameObject.
 */
using System;
using System.ComponentModel;
using UnityEngine;
// ReSharper disable once CheckNamespace

namespace QuameVio.Windowing
{
    /// <summary>
    /// Base class for IViewModels for any custom view model implementation.
    /// </summary>
    public abstract class MonoViewModel : MonoBehaviour, IViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// There is no caller-name attribute here, so each setter must pass its property name; an
        /// empty name logs an error and leaves the field unwritten.
        /// </summary>
        protected bool SetProperty<T>(ref T privateBackingField, T newValue, string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                LogIt.Error(this, "missing propertyName");
                return false;
            }
            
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

            // Copying the delegate first keeps it from turning null between the check and the
            // call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
