using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zalbefen.Extensions
{
    /// <summary>
    /// Provides IEnumerable extension methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Enumerates the sequence, forcing any deferred work it holds.
        /// </summary>
        public static void Run<T>(this IEnumerable<T> source)
        {
            foreach (var _ in source)
            {
            }
        }

        /// <summary>
        /// Enumerates the sequence, calling the action on each item in order.
        /// </summary>
        public static void Run<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
