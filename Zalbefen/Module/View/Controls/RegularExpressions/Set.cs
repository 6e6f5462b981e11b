/*
 * An unordered collection without duplicates, stored as the keys of a Dictionary whose values
 * carry nothing. Besides the ICollection members it offers value equality, subset tests, and union
 * and intersection, which return new sets and leave both operands unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Zalbefen.Module.View.Controls.RegularExpressions {
    [DebuggerTypeProxy(typeof(CollectionDebugView<>))]
    [DebuggerDisplay("Count = {Count}")]
    internal sealed partial class Set<T> : ICollection<T> {
        private readonly Dictionary<T, Empty> dict = new Dictionary<T, Empty>();

        public Set() { }

        public Set(T item) {
            this.Add(item);
        }

        public Set(IEnumerable<T> items) {
            this.AddRange(items);
        }

        public int Count { get { return this.dict.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item) {
            // An item already present is ignored instead of letting Dictionary.Add throw; a null
            // item throws, since Dictionary keys cannot be null.
            if (!this.Contains(item))
                this.dict.Add(item, default(Empty));
        }

        public void AddRange(IEnumerable<T> items) {
            foreach (T item in items)
                Add(item);
        }

        public void Clear() {
            this.dict.Clear();
        }

        public bool Contains(T item) {
            return this.dict.ContainsKey(item);
        }

        public void CopyTo(T[] arr, int i) {
            this.dict.Keys.CopyTo(arr, i);
        }

        public override bool Equals(object other) {
            Set<T> that = other as Set<T>;
            // Equal counts plus subset both ways means the same members regardless of order, so {
            // 1, 2 } equals { 2, 1 }.
            return that != null && that.Count == this.Count && that.Subset(this) && this.Subset(that);
        }

        public IEnumerator<T> GetEnumerator() { return this.dict.Keys.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return ((IEnumerable<T>)this).GetEnumerator(); }

        public override int GetHashCode() {
            // XOR of member hashes does not depend on order, so equal sets hash alike; the empty
            // set hashes to 0.
            int hashCode = 0;

            foreach (T item in this)
                hashCode ^= item.GetHashCode();

            return hashCode;
        }

        public Set<T> Intersection(Set<T> that) {
            Set<T> to = new Set<T>();

            foreach (T item in this)
                if (that.Contains(item))
                    to.Add(item);

            return to;
        }

        public bool Remove(T x) { return this.dict.Remove(x); }

        /// <summary>
        /// True when every member of this set is in that one; an empty set is a subset of any set.
        /// </summary>
        public bool Subset(Set<T> that) {
            foreach (T item in this)
                if (!that.Contains(item))
                    return false;

            return true;
        }

        public override string ToString() {
            // Gives text such as "{ 1, 2 }" in enumeration order; an empty set gives "{  }".
            StringBuilder s = new StringBuilder("{ ");

            bool first = true;
            foreach (T item in this) {
                if (!first)
                    s.Append(", ");

                s.Append(item);
                first = false;
            }

            s.Append(" }");
            return s.ToString();
        }

        public Set<T> Union(Set<T> that) {
            Set<T> to = new Set<T>(this);

            foreach (T item in that)
                to.Add(item);

            return to;
        }
    }
}
