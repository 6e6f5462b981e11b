/*
 * Wraps a data context behind add, delete, query and save operations on entity classes, with flags
 * that report pending changes and disposal.
 */
using System;
using System.Linq;

namespace Zalbefen.Model
{
    public interface IContextProvider : IDisposable
    {
        bool HasChanges { get; }

        bool IsDisposed { get; }

        bool SupportsChanges { get; }

        void Add<TEntity>(TEntity entity) where TEntity : class;

        IQueryable<TEntity> CreateQuery<TEntity>() where TEntity : class;

        void Delete<TEntity>(TEntity entity) where TEntity : class;

        void SaveChanges();
    }

    /// <summary>
    /// The covariant out parameter lets a provider of a derived context type be used where a base
    /// context type is expected.
    /// </summary>
    public interface IContextProvider<out TContext> : IContextProvider, IDisposable where TContext : class
    {
        TContext Context { get; }
    }
}
