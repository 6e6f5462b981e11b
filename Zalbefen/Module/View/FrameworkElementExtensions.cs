/*
 * Resolves the module view, view and view model for an element by finding an IServiceProvider
 * stored in resources under the IServiceProvider type key, searching from the element up through
 * the resources visible to it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zalbefen.Extensions;
using Zalbefen.Module.View.Markup;
using Zalbefen.Services;

namespace Zalbefen.Module.View
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class FrameworkElementExtensions
    {
        public static ModuleViewBase GetModuleView(this FrameworkElement element)
        {
            return element.GetService<ModuleViewBase>();
        }

        public static T GetService<T>(this FrameworkElement element) where T : class
        {
            if (element == null)
                return null;

            // TryFindResource returns null instead of throwing when nothing is found, so callers
            // then get null.
            var serviceProvider = element.TryFindResource(typeof(IServiceProvider)) as IServiceProvider;
            if (serviceProvider == null)
                return null;

            return serviceProvider.GetService<T>();
        }

        public static IView GetView(this FrameworkElement element)
        {
            return element.GetService<IView>();
        }

        public static INotifyPropertyChanged GetViewModel(this FrameworkElement element)
        {
            // Falls back to the global service locator when no provider up the tree supplies a
            // view model.
            return element.GetService<INotifyPropertyChanged>() ?? ServiceLocator.GetService<INotifyPropertyChanged>();
        }
    }
}
