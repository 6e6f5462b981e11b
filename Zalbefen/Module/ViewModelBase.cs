using System;
using System.ComponentModel;

namespace Zalbefen.Module
{
    /// <summary>
    /// Base of the view models: raises INotifyPropertyChanged and publishes the same changes as
    /// an observable stream, which Dispose ends.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private readonly Subject<PropertyChangedEventArgs> _PropertyChanged = new Subject<PropertyChangedEventArgs>();
        private PropertyChangedEventHandler propertyChangedHandler = delegate { };

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { propertyChangedHandler += value; }
            remove { propertyChangedHandler -= value; }
        }

        /// <summary>
        /// Gets the property changes of this view model.
        /// </summary>
        public IObservable<PropertyChangedEventArgs> PropertyChanged
        {
            get { return _PropertyChanged; }
        }

        /// <summary>
        /// Ends the <see cref="PropertyChanged"/> stream.
        /// </summary>
        public virtual void Dispose()
        {
            _PropertyChanged.OnCompleted();
        }

        /// <summary>
        /// Notifies subscribers that a property has changed.
        /// </summary>
        protected void SendPropertyChanged(string propertyName)
        {
            var args = PropertyChangedArgsCache.Get(propertyName);
            propertyChangedHandler(this, args);
            _PropertyChanged.OnNext(args);
        }
    }
}
