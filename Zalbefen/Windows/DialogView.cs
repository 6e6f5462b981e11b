using System;
using System.ComponentModel;
using System.Windows;
using Zalbefen.Module.View;
using Zalbefen.Services;

namespace Zalbefen.Windows
{
    /// <summary>
    /// Represents the <see cref="IView"/> that is used to display Dialogs.
    /// </summary>
    public sealed class DialogView : Zalbefen.Module.View.View, IServiceProvider
    {
        /// <summary>
        /// Identifies the IsModalMessageBoxActive attached read-only dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsModalMessageBoxActivePropertyKey = DependencyProperty.RegisterAttachedReadOnly("IsModalMessageBoxActive", typeof(bool), typeof(DialogView), new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the IsModalMessageBoxActive attached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsModalMessageBoxActiveProperty = IsModalMessageBoxActivePropertyKey.DependencyProperty;

        public DialogView()
        {
            // Registers this view as the service provider resource so descendants can look it up
            // by type.
            this.Resources[typeof(IServiceProvider)] = this;
        }

        /// <summary>
        /// Gets the service object of the specified type.
        /// <see cref="IView"/> returns this instance and <see cref="INotifyPropertyChanged"/> returns the DataContext, any other <paramref name="serviceType"/> requested will result in <see cref="Zalbefen.Services.ServiceLocator"/> being queried for the service.
        /// </summary>
        /// <param name="serviceType">The type of service object to get.</param>
        /// <returns>An <see cref="Object" />, or <see langword="null" /> if there is no service object of type serviceType.</returns>
        public object GetService(Type serviceType)
        {
            // IView resolves to this dialog and INotifyPropertyChanged to its current DataContext;
            // every other type falls back to the service locator.
            if (serviceType == typeof(IView))
                return this;
            else if (serviceType == typeof(INotifyPropertyChanged))
                return DataContext;

            return ServiceLocator.GetServiceByType(serviceType);
        }

        /// <summary>
        /// Read-only attached property; only code in this assembly can set it, via
        /// SetIsModalMessageBoxActive.
        /// </summary>
        public static bool GetIsModalMessageBoxActive(Window window)
        {
            return (bool)window.GetValue(IsModalMessageBoxActiveProperty);
        }

        internal static void SetIsModalMessageBoxActive(Window window, bool value)
        {
            window.SetValue(IsModalMessageBoxActivePropertyKey, value);
        }
    }
}
