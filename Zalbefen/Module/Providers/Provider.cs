using System;
using System.Data;
using System.Linq;
using Zalbefen.Model;
using System.Data.Objects;
using System.Collections.Concurrent;

namespace Zalbefen.Module.Providers
{
    /// <summary>
    /// Provides access to data.
    /// </summary>
    public abstract class Provider : IContextProvider, IDisposable
    {
        /// <summary>
        /// Gets whether unsaved changes are available.
        /// </summary>
        public abstract bool HasChanges { get; }

        /// <summary>
        /// Creates a new <see cref="System.Linq.IQueryable"/> instance of the specified Type.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <returns></returns>
        public abstract IQueryable<TEntity> CreateQuery<TEntity>() where TEntity : class;

        /// <summary>
        /// Initializes a new instance of the <see cref="Provider"/> class.
        /// </summary>
        protected Provider()
        {
            // The static default is read only once, at construction; changing it later does not
            // affect existing providers.
            IsReadOnly = DefaultIsReadOnly;
        }

        /// <summary>
        /// Gets or sets whether newly created providers are in ReadOnly mode by default.
        /// </summary>
        public static bool DefaultIsReadOnly { get; set; }

        /// <summary>
        /// Gets whether this instance has been disposed.
        /// </summary>
        public bool IsDisposed { get; protected set; }

        /// <summary>
        /// Gets or sets whether this provider is in ReadOnly mode.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets whether the provider supports making changes. This is false when <see cref="IsReadOnly"/> is true.
        /// </summary>
        public virtual bool SupportsChanges { get { return !IsReadOnly; } }

        /// <summary>
        /// Adds a new entity to the database.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entity"></param>
        public virtual void Add<TEntity>(TEntity entity) where TEntity : class
        {
            // The base class only enforces read-only mode; derived providers do the actual work.
            CheckReadOnly();
        }

        /// <summary>
        /// Deletes an entity from the database.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entity"></param>
        public virtual void Delete<TEntity>(TEntity entity) where TEntity : class
        {
            CheckReadOnly();
        }

        /// <summary>
        /// Disposes the <see cref="Provider"/> instance.
        /// </summary>
        public void Dispose()
        {
            // IsDisposed is set even if cleanup throws.
            try
            {
                OnDisposed();
            }
            finally
            {
                IsDisposed = true;
            }
        }

        /// <summary>
        /// Saves the changes to the database.
        /// </summary>
        public virtual void SaveChanges()
        {
            CheckReadOnly();
        }

        /// <summary>
        /// Checks read only mode and throws an exception if its on.
        /// </summary>
        protected void CheckReadOnly()
        {
            if (IsReadOnly)
                throw new InvalidOperationException("Provider is in read only mode.");
        }

        /// <summary>
        /// Called when the instance is being disposed.
        /// </summary>
        protected virtual void OnDisposed()
        {
        }
    }

    /// <summary>
    /// Provides access to data via an Entity Framework ObjectContext.
    /// </summary>
    public class EntityFrameworkProvider : Provider, IContextProvider<ObjectContext>
    {
        private readonly ConcurrentDictionary<Type, IQueryable> objectSets = new ConcurrentDictionary<Type, IQueryable>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityFrameworkProvider"/> class.
        /// </summary>
        /// <param name="context">The ObjectContext that should be used.</param>
        public EntityFrameworkProvider(ObjectContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Gets the underlying ObjectContext instance.
        /// </summary>
        public ObjectContext Context { get; private set; }

        /// <summary>
        /// Gets whether unsaved changes are available.
        /// </summary>
        public override bool HasChanges
        {
            // A read-only provider always reports no changes, even if tracked entities were
            // modified.
            get { return !IsReadOnly && Context.ObjectStateManager.GetObjectStateEntries(EntityState.Added | EntityState.Deleted | EntityState.Modified).Any(); }
        }

        /// <summary>
        /// Creates a new <see cref="IQueryable"/> instance of the specified Type.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <returns></returns>
        public override IQueryable<TEntity> CreateQuery<TEntity>()
        {
            return GetObjectSet<TEntity>();
        }

        /// <summary>
        /// Adds a new entity to the database.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entity"></param>
        public override void Add<TEntity>(TEntity entity)
        {
            CheckReadOnly();
            GetObjectSet<TEntity>().AddObject(entity);
        }

        /// <summary>
        /// Deletes an entity from the database.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entity"></param>
        public override void Delete<TEntity>(TEntity entity)
        {
            CheckReadOnly();
            GetObjectSet<TEntity>().DeleteObject(entity);
        }

        /// <summary>
        /// Saves the changes to the database.
        /// </summary>
        public override void SaveChanges()
        {
            // The read-only check comes first so nothing reaches the database in read-only mode.
            CheckReadOnly();
            Context.SaveChanges();
        }

        /// <summary>
        /// Gets an ObjectSet instance for the specified type.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <returns></returns>
        protected ObjectSet<TEntity> GetObjectSet<TEntity>() where TEntity : class
        {
            // One ObjectSet per entity type is cached and reused for the life of the context.
            return (ObjectSet<TEntity>)objectSets.GetOrAdd(typeof(TEntity), _ => Context.CreateObjectSet<TEntity>());
        }

        /// <summary>
        /// Called when the instance is being disposed.
        /// </summary>
        protected override void OnDisposed()
        {
            if (Context != null)
            {
                Context.Dispose();
                // Clearing the context makes a repeated Dispose skip the context; any later data
                // access fails.
                Context = null;
            }

            // Cached sets belong to the disposed context and cannot be reused.
            objectSets.Clear();
        }
    }
}
