/*
 * Base for module views. It holds a service provider that defaults to the global locator and
 * mirrors it into the view's resources under the IServiceProvider key, so descendant elements can
 * find it. The view model is exposed as a dynamic object obtained from the provider's
 * IDynamicService. Disposal runs the subclass hook, then tears down bindings, data context,
 * provider and subscriptions, and marks the view disposed so later ViewModel access throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Zalbefen.Collections;
using Zalbefen.Module.View;
using Zalbefen.Module.View.Markup;
using Zalbefen.Mapping;
using Zalbefen.Extensions;
using Zalbefen.Services;
using System.Linq;

namespace Zalbefen.Module.View
{
    public class ModuleViewBase : View, IModule, IDisposable, IDynamicService, IOverridable
    {
        #region ThreadStatic
        /// <summary>
        /// Set by ModuleView only while a page view is being created on the current thread.
        /// </summary>
        protected static internal readonly System.Threading.ThreadLocal<ModuleViewBase> CurrentView = new System.Threading.ThreadLocal<ModuleViewBase>();
        #endregion

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IServiceProvider _ServiceProvider;

        protected ModuleViewBase()
        {
            this.Subscriptions = new SubscriptionList();
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.OnCloseExecuted));
        }

        protected bool IsDisposed { get; private set; }

        public override TextWriter Log
        {
            get { return this.ViewModel.Log; }
        }

        public ModuleDefinition ModuleDefinition
        {
            get { return this.ServiceProvider.GetService<ModuleDefinition>(); }
        }

        public IServiceProvider ServiceProvider
        {
            get { return _ServiceProvider ?? ServiceLocator.Instance; }
            set
            {
                // Only a changed value updates resources. Setting null stores null under the key
                // instead of removing it, while the getter falls back to the locator.
                if (_ServiceProvider != value)
                {
                    _ServiceProvider = value;
                    this.Resources[typeof(IServiceProvider)] = value;
                }
            }
        }

        protected SubscriptionList Subscriptions { get; private set; }
        internal dynamic ViewModel
        {
            get
            {
                this.CheckDisposed();
                // Each access asks the provider again, so replacing ServiceProvider changes which
                // view model is used.
                return this.ServiceProvider.GetService<IDynamicService>().GetProvider();
            }
        }

        public void Dispose()
        {
            try
            {
                // The subclass hook runs inside try so the cleanup in finally still happens if it
                // throws; the exception still propagates.
                this.OnDisposed();
            }
            finally
            {
                this.DisposeBindings();
                this.DataContext = null;

                _ServiceProvider = null;
                this.Resources.Remove(typeof(IServiceProvider));

                this.Subscriptions.Dispose();
                this.IsDisposed = true;
            }
        }

        /// <summary>
        /// ModuleView overrides this to return its page-creating provider; the explicit
        /// IDynamicService implementation forwards here.
        /// </summary>
        internal virtual object GetProvider()
        {
            return this;
        }

        protected virtual void Bind(object viewModel, PageView view)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");
            if (view == null)
                throw new ArgumentNullException("view");

            // Scopes are copied first, and view model information is fetched only when at least
            // one scope exists.
            var scopes = view.Scopes.ToArray();
            if (scopes.Length > 0)
            {
                var info = ViewModelInformation.Get(viewModel);
                foreach (var scope in scopes)
                    this.BindScope(scope, view.FindScope(scope), viewModel, view, info);
            }
        }

        protected void CheckDisposed()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("this");
        }

        protected virtual void OnDisposed()
        {
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Skipped after disposal, since ViewModel would throw.
            if (!this.IsDisposed)
                this.ViewModel.Close();
        }

        object IDynamicService.GetProvider()
        {
            return GetProvider();
        }

        [Obsolete("Use the GetService<T> extension method on FrameworkElement instead.")]
        public static T GetService<T>(FrameworkElement element) where T : class
        {
            return element.GetService<T>();
        }
    }
}
