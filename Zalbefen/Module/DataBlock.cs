/*
 * Wraps a LINQ query over a module's context provider in a lazily filled, bindable list whose
 * edits are passed on to that provider. The query is created on first use, capped by FetchSize,
 * and run into an inner observable collection either on first list access or by ExecuteQuery. Adds
 * and removals made through the list or through Add and Delete reach the module once each, because
 * the list's TrackChanges flag is switched off whenever DataBlock itself changes the list. A weak
 * listener on the module's Context property rebuilds a query that no longer runs against the new
 * context, re-runs it, or tears the block down when the context is gone.
 */
using Zalbefen.Collections;
using Zalbefen.Extensions;
using Zalbefen.Model;

namespace Zalbefen.Module
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    ///     Defines an object that wraps a Zalbefen query into a Data Block.
    /// </summary>
    /// <typeparam name="TEntity">The type of elements in the internal query.</typeparam>
    /// <remarks>
    ///     Since DataBlock interfaces <see cref="IListSource" />, it can be used as <see cref="GridView" /> item source.
    /// </remarks>
    public class DataBlock<TEntity> : IDataBlock<TEntity>, IListSource, INotifyPropertyChanged, ISupportInitialize where TEntity : class
    {
        /// <summary>
        /// Open generic CreateQuery method of IContextProvider, closed over a runtime entity type
        /// in CreateQuery(Type).
        /// </summary>
        private static readonly MethodInfo createQueryMethod = typeof(IContextProvider).GetMethod("CreateQuery");

        /// <summary>
        /// Holds the query without the FetchSize cap; the Query getter adds the cap on each read,
        /// so the context watcher sees the uncapped form.
        /// </summary>
        private IEnumerable<TEntity> _Query;
        private bool initializing;
        /// <summary>
        /// Created lazily by GetList or ExecuteQuery, and set back to null when the block is torn
        /// down.
        /// </summary>
        private DataBlockObservableCollection innerList;
        /// <summary>
        /// Subscribed weakly to the module's Context property in the constructor; removed and set
        /// to null on teardown.
        /// </summary>
        private ModuleContextChangedWatcher contextChangedWatcher;
        private readonly ModuleViewModelBase module;
        private readonly object syncRoot = new object();

        /// <summary>
        /// Starts with an empty handler so SendPropertyChanged can raise it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public DataBlock(ModuleViewModelBase module)
        {
            this.module = module;
            this.contextChangedWatcher = new ModuleContextChangedWatcher(this);
            // The weak event manager keeps the module from holding this block alive through the
            // subscription.
            PropertyChangedEventManager.AddListener(module, this.contextChangedWatcher, "Context");
            this.ApplyDefaultValues();
            this.AutoExecuteQuery = true;
            this.PersistChanges = true;
        }

        public int Count
        {
            get
            {
                // Goes through GetList, so reading Count can run the query for the first time.
                return this.GetList().Count;
            }
        }

        [DefaultValue(true)]
        public bool AutoExecuteQuery
        {
            get;
            set;
        }

        [DefaultValue(100)]
        public int FetchSize
        {
            get;
            set;
        }

        protected internal bool IsDisposed
        {
            get;
            set;
        }

        [DefaultValue(true)]
        public bool PersistChanges
        {
            get;
            set;
        }

        public IEnumerable<TEntity> Query
        {
            get
            {
                // Double-checked lock so concurrent first reads build the default query only once.
                if (this._Query == null)
                {
                    lock (this.syncRoot)
                    {
                        if (this._Query == null)
                            this._Query = this.GetDefaultQuery();
                    }
                }

                // A positive FetchSize caps rows, for example 100 gives Take(100); on an
                // IQueryable the cap becomes part of the query sent to the provider, otherwise it
                // limits enumeration in memory. Zero or below returns the query uncapped.
                if (this.FetchSize > 0)
                {
                    var queryable = this._Query as IQueryable<TEntity>;
                    if (queryable == null)
                        return this._Query.Take(this.FetchSize);

                    return queryable.Take(this.FetchSize);
                }

                return this._Query;
            }
            set
            {
                // Reference comparison; assigning the same instance raises no event, and a new
                // query is not run until ExecuteQuery or the context watcher runs it.
                if (this._Query != value)
                {
                    this._Query = value;
                    this.SendPropertyChanged("Query");
                }
            }
        }

        bool IListSource.ContainsListCollection
        {
            get
            {
                // The list is the entity list itself, not a list of lists.
                return false;
            }
        }

        public virtual void Add(TEntity entity)
        {
            // Module first, then the list with tracking off, so InsertItem does not call
            // AddToModule a second time.
            this.AddToModule(entity);

            if (this.innerList != null)
            {
                try
                {
                    this.innerList.TrackChanges = false;
                    this.innerList.Add(entity);
                }
                finally
                {
                    this.innerList.TrackChanges = true;
                }
            }
        }

        public virtual void BeginInit()
        {
            // While true, InvalidateQuery skips re-running the query.
            this.initializing = true;
        }

        public virtual void Delete(TEntity entity)
        {
            // As in Add, tracking is off during the list removal so RemoveItem does not delete the
            // entity from the module again.
            this.DeleteFromModule(entity);

            if (this.innerList != null)
            {
                try
                {
                    this.innerList.TrackChanges = false;
                    this.innerList.Remove(entity);
                }
                finally
                {
                    this.innerList.TrackChanges = true;
                }
            }
        }

        public virtual void EndInit()
        {
            // Clearing the flag does not run a query that was skipped meanwhile.
            this.initializing = false;
        }

        public virtual void ExecuteQuery()
        {
            if (this.innerList == null)
            {
                lock (this.syncRoot)
                {
                    if (this.innerList == null)
                        this.innerList = new DataBlockObservableCollection(this);
                }
            }

            try
            {
                // Off during the refill so the rows loaded from the query are not added back to
                // the module as new entities.
                this.innerList.TrackChanges = false;
                this.OnExecuteQuery();
            }
            finally
            {
                this.innerList.TrackChanges = true;
            }

            // An empty property name tells binding clients that all properties, including Count,
            // may have changed.
            this.SendPropertyChanged(string.Empty);
        }

        public Collection<TEntity> GetList()
        {
            if (this.innerList == null)
            {
                lock (this.syncRoot)
                {
                    if (this.innerList == null)
                    {
                        this.innerList = new DataBlockObservableCollection(this);
                        // ExecuteQuery finds innerList already set and refills it; its lock is on
                        // the same object and is re-entered by the same thread.
                        if (this.AutoExecuteQuery)
                            this.ExecuteQuery();
                    }
                }
            }

            return this.innerList;
        }

        protected virtual void AddToModule(TEntity entity)
        {
            // With PersistChanges false, edits change only the list, not the context provider.
            if (this.PersistChanges)
                this.module.ContextProvider.Add(entity);
        }

        protected virtual void ContextChanged()
        {
            // A missing or disposed provider marks the block disposed; IsDisposed is not cleared
            // here once set.
            if (this.module.ContextProvider == null || this.module.ContextProvider.IsDisposed)
                this.IsDisposed = true;

            if (this.IsDisposed)
            {
                // Teardown drops the query, stops listening for Context changes, and empties and
                // releases the list.
                this._Query = null;

                if (this.contextChangedWatcher != null)
                {
                    PropertyChangedEventManager.RemoveListener(this.module, this.contextChangedWatcher, "Context");
                    this.contextChangedWatcher = null;
                }

                if (this.innerList != null)
                {
                    this.innerList.Clear();
                    this.innerList = null;
                }
            }
        }

        protected virtual void DeleteFromModule(TEntity entity)
        {
            if (this.PersistChanges)
                this.module.ContextProvider.Delete(entity);
        }

        protected virtual IQueryable<TEntity> GetDefaultQuery()
        {
            // Uses the provider current at the time of the call, so a query built before a context
            // change still points at the old context.
            return this.module.ContextProvider.CreateQuery<TEntity>();
        }

        protected virtual void InvalidateQuery()
        {
            // Re-runs only outside BeginInit/EndInit and when automatic execution is on; otherwise
            // the list keeps its old rows.
            if (!this.initializing && this.AutoExecuteQuery)
                this.ExecuteQuery();
        }

        protected virtual void OnExecuteQuery()
        {
            // Called by ExecuteQuery with tracking off; enumerating Query runs the capped query
            // once per call.
            this.innerList.Clear();
            foreach (var entity in this.Query)
                this.innerList.Add(entity);
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, PropertyChangedArgsCache.Get(propertyName));
        }

        private IQueryable CreateQuery(Type entityType)
        {
            // Builds CreateQuery<T> for the given type through reflection and calls it with no
            // arguments on the module's current provider; the watcher uses it to replace query
            // roots.
            return (IQueryable)createQueryMethod.MakeGenericMethod(new[] { entityType }).Invoke(this.module.ContextProvider, new object[0]);
        }

        IList IListSource.GetList()
        {
            return this.GetList();
        }

        private sealed class DataBlockObservableCollection : ThreadSafeObservableCollection<TEntity>
        {
            /// <summary>
            /// Weak so the list, which a grid may hold, does not keep the data block alive; if the
            /// block has been collected, edits stay in the list only.
            /// </summary>
            private readonly WeakReference dataBlockReference;

            public DataBlockObservableCollection(DataBlock<TEntity> dataBlock)
            {
                this.dataBlockReference = new WeakReference(dataBlock);
                this.TrackChanges = true;
            }

            /// <summary>
            /// Direct edits to the list, for example from a grid, reach the module only while this
            /// is true, as it is from the start.
            /// </summary>
            public bool TrackChanges
            {
                private get;
                set;
            }

            protected override void InsertItem(int index, TEntity item)
            {
                // With tracking on, a row inserted directly, for example by a grid, is passed to
                // AddToModule after it is in the list.
                base.InsertItem(index, item);

                if (this.TrackChanges)
                {
                    var dataBlock = this.dataBlockReference.Target as DataBlock<TEntity>;
                    if (dataBlock != null)
                        dataBlock.AddToModule(item);
                }
            }

            protected override void RemoveItem(int index)
            {
                // The entity is read before removal because the index no longer refers to it
                // afterwards.
                var entity = this[index];
                base.RemoveItem(index);

                if (this.TrackChanges)
                {
                    var dataBlock = this.dataBlockReference.Target as DataBlock<TEntity>;
                    if (dataBlock != null)
                        dataBlock.DeleteFromModule(entity);
                }
            }
        }

        private sealed class ModuleContextChangedWatcher : IWeakEventListener
        {
            private DataBlock<TEntity> dataBlock;

            public ModuleContextChangedWatcher(DataBlock<TEntity> dataBlock)
            {
                this.dataBlock = dataBlock;
            }

            public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
            {
                // Only PropertyChanged events are handled and acknowledged; any other manager type
                // returns false.
                if (managerType == typeof(PropertyChangedEventManager))
                {
                    // Nothing is done when no query exists yet or the query is an in-memory
                    // sequence rather than an IQueryable.
                    var query = this.dataBlock._Query as IQueryable<TEntity>;
                    if (query != null)
                    {
                        // May tear the block down; the query was read into a local beforehand
                        // because teardown sets the field to null.
                        this.dataBlock.ContextChanged();

                        if (!this.dataBlock.IsDisposed)
                        {
                            try
                            {
                                // Runs a zero-row projection as a cheap check that the existing
                                // query still executes against the current context; any exception
                                // leads to rebuilding it.
                                query.Select(x => 0).Take(0).ToArray();
                            }
                            catch
                            {
                                var expression = query.Expression;
                                var provider = this.dataBlock.CreateQuery(typeof(TEntity)).Provider;
                                // Setting Query raises PropertyChanged for it; the rebuilt
                                // expression keeps the same operators but points its query roots
                                // at the new provider.
                                this.dataBlock.Query = provider.CreateQuery<TEntity>(VisitExpression(expression, this.dataBlock.CreateQuery));
                            }

                            // Re-runs only when the list has already been created; otherwise the
                            // next GetList call runs it.
                            if (this.dataBlock.innerList != null)
                                this.dataBlock.InvalidateQuery();
                        }
                        else
                            this.dataBlock = null;
                    }

                    return true;
                }

                return false;
            }

            private static System.Linq.Expressions.Expression VisitExpression(System.Linq.Expressions.Expression expression, Func<Type, IQueryable> createQuery)
            {
                // Null occurs for the missing instance of a static method call such as
                // Queryable.Where.
                if (expression == null)
                    return null;

                switch (expression.NodeType)
                {
                    case ExpressionType.Call:
                        var call = (MethodCallExpression)expression;
                        // Rebuilds the call with visited instance and arguments; only call nodes
                        // are descended into, so constants inside other nodes, for example quoted
                        // lambdas, stay as they are.
                        expression = call.Update(VisitExpression(call.Object, createQuery), call.Arguments.Select(argument => VisitExpression(argument, createQuery)));
                        break;

                    case ExpressionType.Constant:
                        var constant = (ConstantExpression)expression;
                        // A generic IQueryable constant is a query root, for example a query of
                        // Order, and is replaced by a fresh root from the current provider built
                        // for its first generic argument.
                        if (constant.Type.IsGenericType && typeof(IQueryable).IsAssignableFrom(constant.Type))
                            expression = System.Linq.Expressions.Expression.Constant(createQuery(constant.Type.GetGenericArguments()[0]));
                        break;
                }

                return expression;
            }
        }
    }
}
