/*
 * Debugger proxy that shows a collection as a plain array of its items; RootHidden lists them
 * directly under the variable instead of under an Items node.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Zalbefen.Module.View.Controls.RegularExpressions {
    internal sealed class CollectionDebugView<T> {
        private readonly ICollection<T> collection;

        public CollectionDebugView(ICollection<T> collection) {
            this.collection = collection;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items {
            get {
                T[] items = new T[this.collection.Count];
                this.collection.CopyTo(items, 0);
                return items;
            }
        }
    }
}
