/*
 * Describes a bindable list of entities of one class, filled by running a query, with support for
 * additions and deletions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zalbefen.Model
{
    public interface IDataBlock<TEntity> : IListSource, INotifyPropertyChanged, ISupportInitialize where TEntity : class
    {
        bool AutoExecuteQuery { get; set; }

        int Count { get; }

        int FetchSize { get; set; }

        IEnumerable<TEntity> Query { get; set; }

        /// <summary>
        /// DefaultValue only informs designers and serializers. It does not itself set the
        /// property's initial value.
        /// </summary>
        [DefaultValue(true)]
        bool PersistChanges { get; set; }

        void Add(TEntity entity);

        void Delete(TEntity entity);

        void ExecuteQuery();

        Collection<TEntity> GetList();
    }
}
