/*
 * Provides a page-level view whose IsActive dependency property drives the OnActivated and
 * OnDeactivated hooks and an explicitly implemented IActivatable event. Logging and scope binding
 * are handed to a ModuleViewBase obtained through GetService, and the service provider is looked
 * up as a resource keyed by its type. Dispose runs the subclass hook first, then, even if that
 * hook throws, disposes bindings, clears the DataContext and removes the service provider
 * resource.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zalbefen.Module.View.Markup;
using Zalbefen.Extensions;
using Zalbefen;
using System.IO;

namespace Zalbefen.Module.View
{
    public class PageView : View, IActivatable, IDisposable
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PageView), new UIPropertyMetadata(String.Empty));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(PageView), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsActiveChanged)));

        /// <summary>
        /// Backing delegate for the explicit interface event; it has no default handler, so raising
        /// it needs a null check.
        /// </summary>
        private EventHandler isActiveChanged;

        event EventHandler IActivatable.IsActiveChanged
        {
            add { isActiveChanged += value; }
            remove { isActiveChanged -= value; }
        }

        static PageView()
        {
            // Makes the page itself neither focusable nor a tab stop, and makes its content
            // stretch to fill it by default.
            FocusableProperty.OverrideMetadata(typeof(PageView), new FrameworkPropertyMetadata(false));
            IsTabStopProperty.OverrideMetadata(typeof(PageView), new FrameworkPropertyMetadata(false));
            HorizontalContentAlignmentProperty.OverrideMetadata(typeof(PageView), new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));
            VerticalContentAlignmentProperty.OverrideMetadata(typeof(PageView), new FrameworkPropertyMetadata(VerticalAlignment.Stretch));
        }

        public PageView()
        {
            // Each new page stores itself in ViewModel.Current as soon as it is constructed.
            ViewModel.Current.Value = this;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public IServiceProvider ServiceProvider
        {
            // TryFindResource searches this element, its ancestors and application resources,
            // returning null when nothing is found; the "as" cast also gives null for a resource
            // of another type.
            get { return TryFindResource(typeof(IServiceProvider)) as IServiceProvider; }
        }

        public override TextWriter Log
        {
            get { return this.GetService<ModuleViewBase>().Log; }
        }

        public override void BindScope(string scope, IEnumerable<DependencyObject> elements, object viewModel, IView view, ViewModelInformation information)
        {
            this.GetService<ModuleViewBase>().BindScope(scope, elements, viewModel, view, information);
        }

        public void ExecuteViewModelCommand(string command, object parameter = null)
        {
            // Silently does nothing when no view model is available.
            var viewModel = this.GetViewModel();
            if (viewModel != null)
                viewModel.ExecuteCommand(command, parameter);
        }

        public void Dispose()
        {
            try
            {
                OnDisposed();
            }
            finally
            {
                DisposeBindings();

                DataContext = null;
                // Once this local entry is gone, the ServiceProvider lookup can only find an
                // ancestor's or the application's provider, if any.
                Resources.Remove(typeof(IServiceProvider));
            }
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        protected virtual void OnDisposed()
        {
        }

        /// <summary>
        /// WPF calls this only when the effective value actually changes, so setting IsActive to
        /// its current value triggers neither hook nor the event.
        /// </summary>
        private static void IsActiveChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var view = obj as PageView;
            if (view != null)
            {
                if (view.IsActive)
                    view.OnActivated();
                else
                    view.OnDeactivated();

                // Subscribers are told after the hook has run, so they see the page's activated or
                // deactivated state.
                view.isActiveChanged?.Invoke(view, EventArgs.Empty);
            }
        }
    }
}
