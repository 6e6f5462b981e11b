/*
 * Keeps one shared store of brushes keyed by string and raises collection and property change
 * notifications, so WPF bindings on the store or its items refresh when entries change.
 * Enumerating it yields wrapper objects whose Value reads and writes through the store, so a
 * binding on an item's Value edits the live entry and not a copy. Writes through the indexer raise
 * an Add only for new keys, Remove notifies only when a key was actually there, and Clear raises a
 * Reset; each of these paths also raises a change for "Item[]".
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Zalbefen.Extensions;

namespace Zalbefen.Module.View
{
    [Obfuscation(Feature = "properties renaming")]
    internal sealed class DynamicColorDictionary : IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged, Zalbefen.Module.View.Services.IColorService
    {
        /// <summary>
        /// The private constructor leaves this field as the only instance, so every consumer shares
        /// the same entries and events.
        /// </summary>
        public static readonly DynamicColorDictionary Instance = new DynamicColorDictionary();

        private readonly Dictionary<string, Brush> innerDictionary = new Dictionary<string, Brush>();

        /// <summary>
        /// Both events start with an empty handler, so the raise helpers below can invoke them
        /// without a null check even when nobody has subscribed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged = (s, e) => { };
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        private DynamicColorDictionary()
        {
        }

        public Brush this[string key]
        {
            get
            {
                // A missing key throws KeyNotFoundException here rather than returning null;
                // callers that may miss should use TryGetValue.
                return innerDictionary[key];
            }
            set
            {
                // Checked before the write because the assignment below makes the key present
                // either way.
                var existed = innerDictionary.ContainsKey(key);

                innerDictionary[key] = value;

                // A new key is a new entry for bound lists.
                if (!existed)
                    SendCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new MutableKeyValuePair(new KeyValuePair<string, Brush>(key, value), this)));

                // "Item[]" is the name WPF watches for indexer bindings, so bindings like
                // [SomeKey] re-read even when only an existing value was replaced.
                SendPropertyChanged("Item[]");
            }
        }

        public int Count
        {
            get
            {
                return innerDictionary.Count;
            }
        }

        public void Clear()
        {
            innerDictionary.Clear();
            SendCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            SendPropertyChanged("Item[]");
        }

        public bool ContainsKey(string key)
        {
            return innerDictionary.ContainsKey(key);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var keyValue in innerDictionary)
                yield return new MutableKeyValuePair(keyValue, this);
        }

        public bool Remove(string key)
        {
            var removed = innerDictionary.Remove(key);
            if (removed)
            {
                // The Remove notification carries only the key string, not a wrapper like the one
                // sent for Add.
                SendCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, key));
                SendPropertyChanged("Item[]");
            }

            return removed;
        }

        public bool TryGetValue(string key, out Brush value)
        {
            return innerDictionary.TryGetValue(key, out value);
        }

        private void SendCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged(this, e);
        }

        private void SendPropertyChanged(string propertyName)
        {
            PropertyChanged(this, PropertyChangedArgsCache.Get(propertyName));
        }

        [Obfuscation(Feature = "properties renaming")]
        private sealed class MutableKeyValuePair : INotifyPropertyChanged
        {
            /// <summary>
            /// Only the key of this snapshot is used; Value always goes back to the dictionary, so
            /// it reflects later writes to the same key.
            /// </summary>
            private readonly KeyValuePair<string, Brush> pair;
            private readonly DynamicColorDictionary dictionary;

            public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

            public MutableKeyValuePair(KeyValuePair<string, Brush> pair, DynamicColorDictionary dictionary)
            {
                this.pair = pair;
                this.dictionary = dictionary;
            }

            public string Key
            {
                get { return pair.Key; }
            }

            public Brush Value
            {
                get
                {
                    // Throws if the key has been removed from the dictionary since this wrapper
                    // was created.
                    return dictionary[Key];
                }
                set
                {
                    dictionary[Key] = value;
                    // Raised after the dictionary's own notifications; only this wrapper raises
                    // it, not other wrappers for the same key from earlier enumerations.
                    SendPropertyChanged("Value");
                }
            }

            private void SendPropertyChanged(string propertyName)
            {
                PropertyChanged(this, PropertyChangedArgsCache.Get(propertyName));
            }
        }
    }
}
