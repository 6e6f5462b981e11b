/*
 * Pairs a named page's view model with its view and presents both to callers as one
 * IPageViewModel. Setting IsActive runs OnActivated or OnDeactivated to switch both parts
 * together, then raises PropertyChanged and IsActiveChanged. IsCurrent and IsForward are set from
 * inside the assembly. After Dispose both references are null, and the forwarding members check
 * for that.
 */
using System;
using System.ComponentModel;
using Zalbefen.Extensions;
using Zalbefen.Services;

namespace Zalbefen.Module
{
    public sealed class PageInstance : IPageViewModel, INotifyPropertyChanged
    {
        #region Fields

        private bool _IsActive;
        private bool _IsCurrent;
        private bool _IsForward;

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Starting with an empty handler lets SendPropertyChanged raise the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        #endregion

        #region Constructors

        /// <summary>
        /// An empty name is rejected with the same ArgumentNullException as a null one.
        /// </summary>
        internal PageInstance(string name, IPageViewModel viewModel, IActivatable view, bool isFirst)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            if (view == null)
                throw new ArgumentNullException("view");

            Name = name;
            ViewModel = viewModel;
            View = view;
            IsFirst = isFirst;
        }

        #endregion

        #region Properties

        public IPageViewModel ViewModel { get; private set; }
        public bool IsActive
        {
            get { return _IsActive; }
            // The SetIsActive extension gets the field, the new value and both activation
            // callbacks; the last delegate raises PropertyChanged for the name it is given and
            // then IsActiveChanged.
            set { this.SetIsActive(ref _IsActive, value, OnActivated, OnDeactivated, p => { SendPropertyChanged(p); IsActiveChanged(this, EventArgs.Empty); }); }
        }

        public event EventHandler IsActiveChanged = delegate { };

        public bool IsCurrent
        {
            get { return _IsCurrent; }
            internal set
            {
                // Assigning the value it already holds raises no notification.
                if (_IsCurrent != value)
                {
                    _IsCurrent = value;
                    SendPropertyChanged("IsCurrent");
                }
            }
        }

        public bool IsFirst { get; private set; }

        public bool IsForward
        {
            get { return _IsForward; }
            internal set
            {
                if (_IsForward != value)
                {
                    _IsForward = value;
                    SendPropertyChanged("IsForward");
                }
            }
        }

        public string ModuleDescription
        {
            // ViewModel is null after Dispose, so the title and description read as null then.
            get { return ViewModel == null ? null : ViewModel.ModuleDescription; }
        }

        public string ModuleTitle
        {
            get { return ViewModel == null ? null : ViewModel.ModuleTitle; }
        }

        public string Name { get; private set; }
        public IActivatable View { get; private set; }

        #endregion

        #region IPageViewModel Members

        public void Close()
        {
            if (ViewModel != null)
                ViewModel.Close();
        }

        /// <summary>
        /// Setting each reference to null makes a second Dispose do nothing and turns Close and
        /// NavigateBack into no-ops.
        /// </summary>
        public void Dispose()
        {
            if (View != null)
            {
                View.Dispose();
                View = null;
            }

            if (ViewModel != null)
            {
                ViewModel.Dispose();
                ViewModel = null;
            }
        }

        public T GetService<T>() where T : class
        {
            // After Dispose, service lookups fall back to the global ServiceLocator.
            return ViewModel == null ? ServiceLocator.GetService<T>() : ViewModel.GetService<T>();
        }

        public void NavigateBack()
        {
            if (ViewModel != null)
                ViewModel.NavigateBack();
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The view model becomes active before the view, and on deactivation the view goes
        /// inactive first, so the view is never active while its view model is not.
        /// </summary>
        private void OnActivated()
        {
            ViewModel.IsActive = true;
            View.IsActive = true;
        }

        private void OnDeactivated()
        {
            View.IsActive = false;
            ViewModel.IsActive = false;
        }

        #endregion

        #region Private Methods

        private void SendPropertyChanged(string propertyName)
        {
            PropertyChanged(this, PropertyChangedArgsCache.Get(propertyName));
        }

        #endregion
    }
}
