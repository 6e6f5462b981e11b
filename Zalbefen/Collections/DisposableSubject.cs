/*
 * Wraps a subject so items pushed through the observer methods reach subscribers of one shared
 * published stream, which is created and connected the first time Observable is read. Dispose
 * drops the subject and the stream and disconnects it; after that, pushed items are ignored and
 * reading Observable throws.
 */
using System;

namespace Zalbefen.Collections
{
    public sealed class DisposableSubject<T> : IObserver<T>, IDisposable
    {
        private ISubject<T> subject;
        private IConnectableObservable<T> observable;
        private IDisposable disposer;

        public DisposableSubject() : this(new Subject<T>()) { }

        public DisposableSubject(ISubject<T> subject)
        {
            this.subject = subject;
        }

        public IObservable<T> Observable
        {
            get
            {
                if (subject == null)
                    throw new ObjectDisposedException("subject");

                // Publishing and connecting happen only on the first read, so every later read
                // returns the same connected stream.
                if (observable == null)
                {
                    observable = subject.Publish();
                    disposer = observable.Connect();
                }

                return observable;
            }
        }

        public void Dispose()
        {
            // Clearing the subject first turns OnNext, OnError and OnCompleted into no-ops from
            // here on.
            subject = null;
            observable = null;

            if (disposer != null)
            {
                disposer.Dispose();
                disposer = null;
            }
        }

        public void OnNext(T value)
        {
            if (subject != null)
                subject.OnNext(value);
        }

        public void OnError(Exception error)
        {
            if (subject != null)
                subject.OnError(error);
        }

        public void OnCompleted()
        {
            if (subject != null)
                subject.OnCompleted();
        }
    }
}
