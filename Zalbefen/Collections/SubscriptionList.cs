using System;
using System.Collections.Generic;

namespace Zalbefen.Collections
{
    /// <summary>
    /// Provides a list of <see cref="IDisposable"/>'s that are disposed when this instance is itself disposed.
    /// </summary>
    public sealed class SubscriptionList : IDisposable
    {
        private readonly List<IDisposable> innerList = new List<IDisposable>();

        /// <summary>
        /// Adds an <see cref="IDisposable"/> to the list.
        /// </summary>
        /// <param name="item"></param>
        public void Add(IDisposable item)
        {
            innerList.Add(item);
        }

        /// <summary>
        /// Clears this list by calling <see cref="Dispose"/>.
        /// </summary>
        public void Clear()
        {
            // Clear and Dispose are the same operation: cleared items are disposed, not just
            // dropped.
            Dispose();
        }

        /// <summary>
        /// Disposes all items of this list.
        /// </summary>
        public void Dispose()
        {
            // Each item is disposed in insertion order; if one throws, the rest stay undisposed
            // and the list is not cleared.
            innerList.ForEach(d => d.Dispose());
            // Emptying the list makes a second Dispose or Clear a no-op, so the instance can be
            // reused after Clear.
            innerList.Clear();
        }

        /// <summary>
        /// Subscribes to the specified observable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="observable"></param>
        /// <param name="onNext"></param>
        public void Subscribe<T>(IObservable<T> observable, Action<T> onNext)
        {
            // The fully qualified call selects the Reactive Extensions onNext overload instead of
            // this class's own Subscribe methods.
            Add(System.ObservableExtensions.Subscribe(observable, onNext));
        }

        /// <summary>
        /// Subscribes to the specified observable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="observable"></param>
        /// <param name="observer"></param>
        public void Subscribe<T>(IObservable<T> observable, IObserver<T> observer)
        {
            Add(observable.Subscribe(observer));
        }
    }
}
