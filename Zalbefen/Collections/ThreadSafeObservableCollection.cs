/*
 * Raises collection change notifications so that each handler runs on the thread that owns it.
 * Handlers whose target is a WPF dispatcher object on another thread go through that object's
 * dispatcher, and all others run directly on the calling thread.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Zalbefen.Collections
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {

        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                if (CollectionChanged == null)
                    return;

                // Each handler is walked separately, because each one may belong to a different
                // dispatcher.
                var list = CollectionChanged.GetInvocationList();
                foreach (NotifyCollectionChangedEventHandler nh in list)
                {
                    var dispObj = nh.Target as DispatcherObject;
                    // Dispatcher.Invoke is synchronous at DataBind priority, so every handler has
                    // run before the method returns and the reentrancy block is released.
                    if (dispObj != null && !dispObj.CheckAccess())
                        dispObj.Dispatcher.Invoke(DispatcherPriority.DataBind, nh, this, e);
                    else
                        nh(this, e);
                }
            }
        }
    }
}
