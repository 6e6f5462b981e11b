/*
 * Hands out one shared PropertyChangedEventArgs per property name, created on first request, so
 * repeated change notifications reuse the same instance.
 */
using System.Collections.Concurrent;
using System.ComponentModel;

namespace Zalbefen.Extensions
{
    internal static class PropertyChangedArgsCache
    {
        private static readonly ConcurrentDictionary<string, PropertyChangedEventArgs> cache = new ConcurrentDictionary<string, PropertyChangedEventArgs>();

        public static PropertyChangedEventArgs Get(string propertyName)
        {
            return cache.GetOrAdd(propertyName, (p) => new PropertyChangedEventArgs(p));
        }
    }
}
