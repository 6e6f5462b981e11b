/*
 * Keeps the active module instances in a list and raises CollectionChanged with the affected item
 * and its index on each add or remove, so bound views can follow the changes.
 */
namespace Zalbefen.Windows;

using System.Collections.Generic;
using System.Collections.Specialized;
using Zalbefen.Module;

internal sealed class ActiveModulesObservableCollection : INotifyCollectionChanged, IEnumerable<ModuleInstance>
{
    private readonly List<ModuleInstance> internalList = [];

    public void Add(ModuleInstance instance)
    {
        internalList.Add(instance);
        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, instance, internalList.Count - 1));
    }

    public void Remove(ModuleInstance instance)
    {
        // The index is read before removal because the Remove event must report the old position;
        // an absent instance raises nothing, and a duplicate loses only its first occurrence.
        var index = internalList.IndexOf(instance);
        if (index >= 0)
        {
            internalList.RemoveAt(index);
            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, instance, index));
        }
    }

    public int Count => internalList.Count;

    public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };

    public IEnumerator<ModuleInstance> GetEnumerator() => this.internalList.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.internalList.GetEnumerator();
}
