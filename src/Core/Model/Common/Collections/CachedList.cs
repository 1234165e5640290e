/*
 * A list of keyed items kept in two stores: a List for order and a Dictionary from each item's Key
 * to the item. Get and Contains are dictionary lookups, while indexing and enumeration follow list
 * order. Every mutating method updates both stores, which keeps each key present only once. Count
 * is read from the dictionary. The non-generic IList members accept only TValue instances and
 * forward to the typed members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Assets.Core.Model.Common.Collections {
    public class CachedList<TValue, TKey> : IList, IList<TValue>
        where TValue : class, ICacheEntity<TKey> {
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Null or non-TValue values are rejected with ArgumentException. The returned index is
        /// Count - 1 because Add appends to the end.
        /// </summary>
        int IList.Add(object value) {
            var item = value as TValue;
            if (item == null) {
                throw new ArgumentException("value");
            }
            Add(item);
            return Count - 1;
        }

        bool IList.Contains(object value) {
            var item = value as TValue;
            if (item == null) {
                throw new ArgumentException("value");
            }
            return Contains(item);
        }

        int IList.IndexOf(object value) {
            var item = value as TValue;
            if (item == null) {
                throw new ArgumentException("value");
            }
            return IndexOf(item);
        }

        void IList.Insert(int index, object value) {
            var item = value as TValue;
            if (item == null) {
                throw new ArgumentException("value");
            }
            Insert(index, item);
        }

        void IList.Remove(object value) {
            var item = value as TValue;
            if (item == null) {
                throw new ArgumentException("value");
            }
            Remove(item);
        }

        object IList.this[int index] {
            get { return this[index]; }
            set {
                var item = value as TValue;
                if (item == null) {
                    throw new ArgumentException("value");
                }
                this[index] = item;
            }
        }

        bool IList.IsFixedSize {
            get { return false; }
        }

        void ICollection.CopyTo(Array array, int index) {
            ((ICollection)_values).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized {
            get { return false; }
        }

        object ICollection.SyncRoot {
            get { return ((ICollection)_values).SyncRoot; }
        }

        private readonly List<TValue> _values;
        
        private readonly Dictionary<TKey, TValue> _cache;

        public CachedList() {
            _cache = new Dictionary<TKey, TValue>();
            _values = new List<TValue>();
        }
        
        public CachedList(IEnumerable<TValue> values)
            : this() {
            AddRange(values);
        }

        public TValue Get(TKey key) {
            TValue ret;
            _cache.TryGetValue(key, out ret);
            return ret;
        }

        /// <summary>
        /// Membership is by key, not by reference: a different instance with an equal Key counts as
        /// contained.
        /// </summary>
        public bool Contains(TValue item) {
            return _cache.ContainsKey(item.Key);
        }

        public void CopyTo(TValue[] array, int arrayIndex) {
            _values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Finds the item by key, then searches the list for it, so the cost grows with the list
        /// length. Returns -1 when the key is absent.
        /// </summary>
        public int IndexOf(TKey key) {
            var item = Get(key);
            return item == null ? -1 : _values.IndexOf(item);
        }

        /// <summary>
        /// Uses List.IndexOf, which compares with the item's own equality. This can disagree with
        /// Contains, which matches by key.
        /// </summary>
        public int IndexOf(TValue item) {
            return _values.IndexOf(item);
        }

        public int Count {
            get { return _cache.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        public IEnumerator<TValue> GetEnumerator() {
            return _values.GetEnumerator();
        }

        public ReadOnlyCollection<TValue> AsReadOnly() {
            return _values.AsReadOnly();
        }

        public void Add(TValue item) {
            // The dictionary add runs first, so a duplicate key throws before the list changes and
            // the two stores stay in step.
            _cache.Add(item.Key, item);
            _values.Add(item);
        }

        /// <summary>
        /// Items are added one at a time. If one has a duplicate key, the items before it stay
        /// added.
        /// </summary>
        public void AddRange(IEnumerable<TValue> items) {
            foreach (var item in items) {
                Add(item);
            }
        }
        
        public void Insert(int index, TValue item) {
            // As in Add, the dictionary is updated first, so a duplicate key leaves the list
            // untouched.
            _cache.Add(item.Key, item);
            _values.Insert(index, item);
        }

        /// <summary>
        /// Looks up the stored instance by key and removes that instance from the list. A different
        /// instance with the same key therefore removes the stored one. The _cache[key] read throws
        /// KeyNotFoundException when the key is absent, so a missing item throws rather than
        /// returning false. The XOR check throws if only one of the two stores held the entry.
        /// </summary>
        public bool Remove(TValue item) {
            var key = item.Key;
            var cachedValue = _cache[key];
            var cacheResult = _cache.Remove(key);
            var listResult = _values.Remove(cachedValue);
            if (cacheResult ^ listResult) {
                throw new InvalidOperationException();
            }
            return cacheResult;
        }

        public int RemoveAll(Predicate<TValue> predicate) {
            var matchCount = 0;
            // Walks backwards so that RemoveAt does not shift the indexes still to be visited. For
            // example, with items at 0..3, removing index 2 leaves 0 and 1 in place for the next
            // steps.
            for (var i = Count - 1; i >= 0; i--) {
                var current = _values[i];
                if (predicate(current)) {
                    matchCount++;
                    RemoveAt(i);
                }
            }
            return matchCount;
        }

        public void RemoveAt(int index) {
            var item = _values[index];
            _cache.Remove(item.Key);
            _values.RemoveAt(index);
        }

        public void Clear() {
            _cache.Clear();
            _values.Clear();
        }

        public TValue this[int index] {
            get { return _values[index]; }
            // When the key changes, the new key is added before the old one is removed. A new key
            // already used by another item therefore throws, leaving both stores unchanged. The
            // final _cache[key] assignment then points the old or new key at the new instance.
            set {
                var oldValue = _values[index];
                var key = oldValue.Key;
                if (!_cache.Comparer.Equals(key, value.Key)) {
                    _cache.Add(value.Key, value);
                    _cache.Remove(key);
                    key = value.Key;
                }
                _values[index] = value;
                _cache[key] = value;
            }
        }
    }
}
