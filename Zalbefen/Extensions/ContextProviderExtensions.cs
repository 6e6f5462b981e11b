using System.ComponentModel;
using Zalbefen.Model;

namespace Zalbefen.Extensions
{
    /// <summary>
    /// Provides IContextProvider extension methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ContextProviderExtensions
    {
        /// <summary>
        /// True for a provider that supports changes and has changes; false for none.
        /// </summary>
        public static bool CanHaveChanges(this IContextProvider contextProvider)
        {
            return contextProvider != null && contextProvider.SupportsChanges && contextProvider.HasChanges;
        }
    }
}
