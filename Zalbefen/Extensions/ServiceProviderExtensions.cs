using System;
using System.ComponentModel;

namespace Zalbefen.Extensions
{
    /// <summary>
    /// Provides IServiceProvider extension methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Gets the service of type T, or null when the provider has none of that type.
        /// </summary>
        public static T GetService<T>(this IServiceProvider serviceProvider) where T : class
        {
            return serviceProvider.GetService(typeof(T)) as T;
        }
    }
}
