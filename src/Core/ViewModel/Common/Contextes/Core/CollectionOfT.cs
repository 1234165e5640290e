using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// Collection of contexts of type T. While the collection is enabled, items put in are enabled
    /// and items taken out are disabled.
    /// </summary>
    public class Collection<T> : Collection, IEnumerable<T> where T : Context
    {
        private readonly List<T> _items = new List<T>();

        public override int Count
        {
            get { return _items.Count; }
        }

        public new T this[int index]
        {
            get { return _items[index]; }
        }

        public override Context GetBaseItem(int index)
        {
            return _items[index];
        }

        /// <summary>
        /// Replaces all items; null leaves the collection empty. Items kept from before stay
        /// enabled.
        /// </summary>
        public void Set(IEnumerable<T> items)
        {
            var newItems = items != null ? items.ToList() : new List<T>();
            var oldItems = _items.ToList();

            _items.Clear();
            if (Enabled)
            {
                foreach (var item in oldItems.Where(i => !newItems.Contains(i)))
                    item.Disable();
            }
            RaiseItemsClear();

            _items.AddRange(newItems);
            if (Enabled)
            {
                foreach (var item in newItems.Where(i => !oldItems.Contains(i)))
                    item.Enable();
            }
            CountProperty.Set(_items.Count);
            if (newItems.Count > 0)
                RaiseItemsRangeInsert(0, newItems.Cast<IContext>().ToList());
        }

        /// <summary>
        /// Each setter gets the item at its position, or null past the end, and returns the item
        /// to keep there. Items past the last setter are taken out; null setters clear all.
        /// </summary>
        public void Set2(IEnumerable<Func<T, T>> setters)
        {
            Set(setters != null ? setters.Select((s, i) => s(i < _items.Count ? _items[i] : null)).ToList() : null);
        }

        public void Add(T item)
        {
            _items.Add(item);
            if (Enabled)
                item.Enable();
            CountProperty.Set(_items.Count);
            RaiseItemInsert(_items.Count - 1, item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            var added = items.ToList();
            var position = _items.Count;
            _items.AddRange(added);
            if (Enabled)
            {
                foreach (var item in added)
                    item.Enable();
            }
            CountProperty.Set(_items.Count);
            RaiseItemsRangeInsert(position, added.Cast<IContext>().ToList());
        }

        public void Remove(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            if (Enabled)
                item.Disable();
            CountProperty.Set(_items.Count);
            RaiseItemRemove(index);
        }

        public new IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected override IEnumerable<IContext> GetContexts()
        {
            return _items.Cast<IContext>().ToList();
        }
    }
}
