/*
 * Wraps an arbitrary data context object in an IContextProvider, choosing a LINQ to SQL or Entity
 * Framework provider from the object's runtime type. A factory delegate is cached for each type,
 * so the assembly scan and type checks run once per context type. References to each data
 * library's types sit in separate non-inlined methods, which are reached only after the assembly
 * check finds that library already loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Linq;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zalbefen.Module
{
    internal static class ContextProviderFactory
    {
        private static readonly ConcurrentDictionary<Type, Func<object, Model.IContextProvider>> createCache = new ConcurrentDictionary<Type, Func<object, Model.IContextProvider>>();

        public static Model.IContextProvider Create(object newContext)
        {
            if (newContext == null)
                return null;

            // A context that already implements IContextProvider is returned as is. Otherwise the
            // cached factory for its type runs, and it yields null for unsupported types.
            return (newContext as Model.IContextProvider) ?? createCache.GetOrAdd(newContext.GetType(), FindContextFactory)(newContext);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Model.IContextProvider CreateEntityFrameworkContext(object newContext)
        {
            return new Providers.EntityFrameworkProvider((System.Data.Objects.ObjectContext)newContext);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Model.IContextProvider CreateLinqToSqlContext(object newContext)
        {
            return new Providers.LinqToSqlProvider((DataContext)newContext);
        }

        private static Func<object, Model.IContextProvider> FindContextFactory(Type contextType)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // The assembly check comes first in each condition, so the type check that needs that
            // library runs only when the library is loaded.
            if (assemblies.Any(a => a.GetName().Name == "System.Data.Linq") && IsLinqToSqlContext(contextType))
                return CreateLinqToSqlContext;

            if (assemblies.Any(a => a.GetName().Name == "System.Data.Entity") && IsEntityFrameworkContext(contextType))
                return CreateEntityFrameworkContext;

            // Unsupported types still get a cached factory, one that always returns null.
            return _ => null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsEntityFrameworkContext(Type contextType)
        {
            return typeof(System.Data.Objects.ObjectContext).IsAssignableFrom(contextType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsLinqToSqlContext(Type contextType)
        {
            return typeof(DataContext).IsAssignableFrom(contextType);
        }
    }
}
