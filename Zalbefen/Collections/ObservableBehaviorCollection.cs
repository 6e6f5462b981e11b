/*
 * Exposes a collection as a stream of itself: each subscriber gets the collection at once, then
 * again after every collection change or explicit OnChanged call.
 */
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zalbefen.Collections
{
    internal sealed class ObservableBehaviorCollection<T> : ObservableCollection<T>, IObservable<IEnumerable<T>>, IDisposable
    {
        private readonly List<IObserver<IEnumerable<T>>> observers = new List<IObserver<IEnumerable<T>>>();

        public void Dispose()
        {
            // Clearing first raises a change, so observers see the empty collection before
            // completion.
            Clear();
            observers.Run(o => o.OnCompleted());
            observers.Clear();
        }

        public IDisposable Subscribe(IObserver<IEnumerable<T>> observer)
        {
            observers.Add(observer);
            // Observers receive the live collection rather than a snapshot, so later changes show
            // through the same reference.
            observer.OnNext(this);

            return System.Reactive.Disposables.Disposable.Create(() =>
            {
                observers.Remove(observer);
            });
        }

        public void OnChanged()
        {
            observers.Run(o => o.OnNext(this));
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            OnChanged();
        }
    }
}
