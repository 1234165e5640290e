using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Dependencies.Utility
{
    /// <summary>
    /// A sequence handed around by value. Arrays and lists are taken as they are and give Count
    /// and the indexer directly; any other sequence is enumerated once into a list by
    /// ForceIfNotCasted. The default value holds no sequence (IsNull).
    /// </summary>
    public struct SmartIEnumerable<T> : IEnumerable<T>
    {
        private IEnumerable<T> _items;
        private IList<T> _list;

        public SmartIEnumerable(IEnumerable<T> items)
        {
            _items = items;
            _list = items as IList<T>;
        }

        public bool IsNull
        {
            get { return _items == null; }
        }

        public int Count
        {
            get { return _list != null ? _list.Count : _items.Count(); }
        }

        public T this[int index]
        {
            get { return _list != null ? _list[index] : _items.ElementAt(index); }
        }

        public void ForceIfNotCasted()
        {
            if (_list == null && _items != null)
                _items = _list = _items.ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static implicit operator SmartIEnumerable<T>(T[] items)
        {
            return new SmartIEnumerable<T>(items);
        }

        public static implicit operator SmartIEnumerable<T>(List<T> items)
        {
            return new SmartIEnumerable<T>(items);
        }
    }
}
