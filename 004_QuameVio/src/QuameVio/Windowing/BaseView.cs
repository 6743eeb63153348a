/*
 * Unity component base that keeps a view bound to one view model. Setting ViewModel unsubscribes
 * from the old model, subscribes to the new one and calls RefreshView for a full redraw. After
 * that, each PropertyChanged the model raises is passed to RefreshProperty with the changed name.
 * Subclasses supply both refresh methods and may extend binding.
 */
using System;
using System.ComponentModel;
using UnityEngine;

// ReSharper disable once CheckNamespace

namespace QuameVio.Windowing
{
    /// <summary>
    /// Base class for implementing view behavior.
    /// </summary>
    public abstract class BaseView<T> : MonoBehaviour, IView<T> where T : IViewModel
    {
        public T ViewModel
        {
            get { return _mViewModel; }
            set
            {
                // Assigning an equal model again returns early, so no rebinding or full refresh
                // happens.
                if (_mViewModel != null && _mViewModel.Equals(value))
                {
                    return;
                }

                if (_mViewModel == null && value == null)
                {
                    return;
                }

                // The old model is unbound before the field is replaced, because afterwards its
                // reference is gone and its handler would keep firing.
                UnbindFromView(_mViewModel);
                _mViewModel = value;
                BindToView(_mViewModel);
                RefreshView();
            }
        }

        private T _mViewModel;

        protected virtual void BindToView(T viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            // Removing before adding keeps a single subscription even if BindToView runs twice for
            // one model, so a change never triggers RefreshProperty twice.
            viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            viewModel.PropertyChanged += HandleViewModelPropertyChanged;
        }

        protected virtual void UnbindFromView(T viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
        }

        private void HandleViewModelPropertyChanged(object sourceViewModel, PropertyChangedEventArgs propChangedArg)
        {
            RefreshProperty(propChangedArg.PropertyName);
        }

        protected abstract void RefreshView();
        protected abstract void RefreshProperty(string key);
    }
}
