/*
 * Builds a module's page views by name. At construction it collects every PageView subclass in the
 * module's assembly whose namespace is the module class's namespace plus Views, or deeper, keyed
 * by short type name. Navigation calls and the back, forward and journal commands are forwarded to
 * the dynamic view model obtained from the service provider. That view model reaches back through
 * the object GetProvider returns, which instantiates a page, gives it a page-scoped service
 * provider and data context, and binds its scopes. Thread-local slots expose the module view and
 * page view model only while a page is being constructed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalbefen.Collections;
using Zalbefen.Extensions;
using Zalbefen.Services;
using Zalbefen.Module.View.Markup;
using System.Reflection;
using Zalbefen.Mapping;

namespace Zalbefen.Module.View
{
    public class ModuleView : ModuleViewBase
    {
        /// <summary>
        /// Set only while CreatePageView runs on the constructing thread, so code running inside a
        /// page constructor can reach that page's view model; null at other times.
        /// </summary>
        internal static readonly System.Threading.ThreadLocal<INotifyPropertyChanged> CurrentPageViewModel = new System.Threading.ThreadLocal<INotifyPropertyChanged>();

        private readonly Dictionary<string, Type> pageViewTypes;
        private readonly DynamicProvider provider;

        public ModuleView()
        {
            this.provider = new DynamicProvider(this);

            // Example: a module class A.B.MyModule searches namespace A.B.Views and anything under
            // A.B.Views.
            var mvNamespace = this.GetType().Namespace + ".Views";
            // Deeper namespaces, such as ".Views.Admin", count too, but not ".ViewsX". Two page
            // types with the same short name make ToDictionary throw in the constructor.
            pageViewTypes = this.GetType().Assembly.GetTypes().Where(type => !string.IsNullOrEmpty(type.Namespace)).Where(type => type.Namespace == mvNamespace || type.Namespace.StartsWith(mvNamespace + ".")).Where(type => typeof(PageView).IsAssignableFrom(type)).ToDictionary(pt => pt.Name);

            // Page names are the short type names, which are also the keys CreatePageView accepts.
            this.Pages = pageViewTypes.Keys.ToArray();

            // The style is looked up by the ModuleView type key, so subclasses share it unless a
            // resource overrides it.
            this.SetResourceReference(FrameworkElement.StyleProperty, typeof(ModuleView));
            this.Loaded += this.OnLoaded;

            this.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, this.OnBrowseBackExecuted, this.OnBrowseBackCanExecute));
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, this.OnBrowseForwardExecuted, this.OnBrowseForwardCanExecute));
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.NavigateJournal, this.OnNavigateJournalExecuted));
        }

        public string[] Pages { get; private set; }

        public void OpenPage(string pageName, object argument = null)
        {
            this.ViewModel.OpenPage(pageName, argument);
        }

        public void GoBack()
        {
            this.ViewModel.GoBack();
        }

        public void GoForward()
        {
            this.ViewModel.GoForward();
        }

        /// <summary>
        /// Hook for subclasses that runs once, after the first Loaded event.
        /// </summary>
        protected virtual void OnLoaded()
        {
            // Removing a handler that is no longer subscribed does nothing, so this repeat removal
            // is harmless.
            this.Loaded -= this.OnLoaded;
        }

        internal override object GetProvider()
        {
            return provider;
        }

        private void OnBrowseForwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // IsDisposed is checked first because ViewModel throws ObjectDisposedException after
            // disposal, and command queries can still arrive then.
            e.CanExecute = !this.IsDisposed && this.ViewModel.CanGoForward;
        }

        private void OnBrowseForwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.GoForward();
        }

        private void OnBrowseBackCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.IsDisposed && this.ViewModel.CanGoBack;
        }

        private void OnBrowseBackExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.GoBack();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.OnLoaded;
            this.OnLoaded();
        }

        private void OnNavigateJournalExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Ignored after disposal, since ViewModel would throw.
            if (!this.IsDisposed)
                this.ViewModel.NavigateJournal(e.Parameter);
        }

        [System.Reflection.Obfuscation(Feature = "renaming", StripAfterObfuscation = true, ApplyToMembers = true)]
        internal sealed class DynamicProvider
        {
            private readonly ModuleView moduleView;

            internal DynamicProvider(ModuleView moduleView)
            {
                this.moduleView = moduleView;
            }

            public PageView CreatePageView(string pageName, INotifyPropertyChanged pageViewModel)
            {
                Type pageViewType;
                // An unknown page name throws, naming both the page and the module type.
                if (!this.moduleView.pageViewTypes.TryGetValue(pageName, out pageViewType))
                    throw new InvalidOperationException(String.Format("PageView '{0}' does not exist in ModuleView '{1}'.", pageName, this.moduleView.GetType().Name));

                try
                {
                    // These thread-locals are set before construction so the page being built can
                    // read them; the finally resets them even if creation throws.
                    CurrentView.Value = this.moduleView;
                    CurrentPageViewModel.Value = pageViewModel;

                    // Temporarily registers the page view model in the global locator, so
                    // GetViewModel's fallback finds it while the page is constructed; the
                    // registration ends with the using block.
                    using (ServiceLocator.RegisterTempService(typeof(INotifyPropertyChanged), pageViewModel, false))
                    {
                        var view = Activator.CreateInstance(pageViewType) as PageView;
                        if (view == null)
                            throw new InvalidOperationException(String.Format("Failed creating PageView '{0}' from type '{1}'.", pageName, pageViewType));

                        // The page's own provider is stored before the data context and template
                        // are set, so GetService calls from inside the page resolve to this page's
                        // view model and view.
                        view.Resources[typeof(IServiceProvider)] = new PageServiceProvider(this.moduleView, pageViewModel, view);
                        view.DataContext = pageViewModel;
                        // The template is applied before Bind so its elements already exist when
                        // scopes are bound.
                        view.ApplyTemplate();
                        this.moduleView.Bind(pageViewModel, view);

                        return view;
                    }
                }
                finally
                {
                    CurrentView.Value = null;
                    CurrentPageViewModel.Value = null;
                    // Markup sets ViewModel.Current while the page is built, unless it has none
                    // or construction failed first.
                    Zalbefen.Module.View.Markup.ViewModel.Current.Value?.ClearScopes();
                    Zalbefen.Module.View.Markup.ViewModel.Current.Value = null;
                }
            }
        }

        /// <summary>
        /// Per-page provider holding only weak references, so the resource entry does not keep the
        /// view model, module view or page alive; a collected target yields null.
        /// </summary>
        private sealed class PageServiceProvider : IServiceProvider
        {
            private readonly WeakReference viewModelReference;
            private readonly WeakReference moduleViewReference;
            private readonly WeakReference viewReference;

            public PageServiceProvider(ModuleView moduleView, INotifyPropertyChanged viewModel, IView view)
            {
                this.viewModelReference = new WeakReference(viewModel);
                this.moduleViewReference = new WeakReference(moduleView);
                this.viewReference = new WeakReference(view);
            }

            public object GetService(Type serviceType)
            {
                if (serviceType == typeof(INotifyPropertyChanged))
                    return viewModelReference.Target;
                else if (serviceType == typeof(IView))
                    return viewReference.Target;

                // Other service types go to the module view's provider, or yield null once the
                // module view has been collected.
                var mv = moduleViewReference.Target as ModuleViewBase;
                if (serviceType == typeof(ModuleViewBase))
                    return mv;

                if (mv == null)
                    return null;

                return mv.ServiceProvider.GetService(serviceType);
            }
        }
    }
}
