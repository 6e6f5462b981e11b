/*
 * Adapts a LINQ to SQL DataContext to the provider contract. Queries, inserts and deletes go
 * through per-entity Table objects, and SaveChanges submits them. Each write first calls the base
 * class CheckReadOnly. HasChanges inspects the context's pending change set. Disposing the
 * provider disposes the context and clears the cached tables.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Linq;
using System.Linq;

namespace Zalbefen.Module.Providers
{
    public class LinqToSqlProvider : Provider, Model.IContextProvider<DataContext>
    {
        /// <summary>
        /// Caches one table per entity type, built by Context.GetTable on first use.
        /// </summary>
        private readonly ConcurrentDictionary<Type, ITable> tables = new ConcurrentDictionary<Type, ITable>();

        public LinqToSqlProvider(DataContext context)
        {
            Context = context;
        }

        public DataContext Context
        {
            get;
            private set;
        }

        public override bool HasChanges
        {
            get
            {
                // A read-only provider reports no changes without building a change set.
                if (IsReadOnly)
                    return false;

                var changeSet = Context.GetChangeSet();
                return changeSet.Updates.Count > 0 || changeSet.Inserts.Count > 0 || changeSet.Deletes.Count > 0;
            }
        }

        public override bool SupportsChanges
        {
            get
            {
                return !IsReadOnly;
            }
        }

        public override void Add<TEntity>(TEntity entity)
        {
            CheckReadOnly();
            GetTable<TEntity>().InsertOnSubmit(entity);
        }

        public override IQueryable<TEntity> CreateQuery<TEntity>()
        {
            return GetTable<TEntity>();
        }

        public override void Delete<TEntity>(TEntity entity)
        {
            CheckReadOnly();
            GetTable<TEntity>().DeleteOnSubmit(entity);
        }

        public override void SaveChanges()
        {
            CheckReadOnly();
            Context.SubmitChanges();
        }

        protected Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            // The non-generic GetTable(Type) overload serves as the factory, and its ITable result
            // is cast to the generic table type.
            return (Table<TEntity>)tables.GetOrAdd(typeof(TEntity), Context.GetTable);
        }

        protected override void OnDisposed()
        {
            if (Context != null)
            {
                Context.Dispose();
                // Nulling Context makes a second dispose skip the context.
                Context = null;
            }

            tables.Clear();
        }
    }
}
