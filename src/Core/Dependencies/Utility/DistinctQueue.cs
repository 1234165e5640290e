/*
 * FIFO queue that holds each item at most once: a LinkedList keeps the order and a HashSet tracks
 * membership. Enqueueing an item that is already present moves it to the back instead of adding a
 * second copy.
 */
#region

using System.Collections.Generic;

#endregion

namespace Assets.Core.Dependencies.Utility
{
    public class DistinctQueue<T>
    {
        private readonly LinkedList<T> _list = new LinkedList<T>();
        private readonly HashSet<T> _set = new HashSet<T>();
        private readonly object _lock = new object();

        public int Count { get { return _list.Count; } }

        /// <summary>
        /// Null items are ignored. Example: with the queue A, B, calling Enqueue(A) gives B, A.
        /// </summary>
        public void Enqueue(T item)
        {
            if (item == null) return;

            lock (_lock)
            {
                if (_set.Contains(item))
                    LocklessRemove(item);

                _set.Add(item);
                _list.AddLast(item);
            }
        }

        /// <summary>
        /// Requires a non-empty queue. When the queue is empty, First is null and reading Value
        /// throws, so check Count first; the same holds for Peek.
        /// </summary>
        public T Dequeue()
        {
            lock (_lock)
            {
                var first = _list.First.Value;
                LocklessRemove(first);
                return first;
            }
        }

        public T Peek()
        {
            return _list.First.Value;
        }

        public bool Remove(T item)
        {
            lock (_lock)
            {
                return LocklessRemove(item);
            }
        }

        /// <summary>
        /// LinkedList.Remove searches linearly and removes the first match. Returns true only if
        /// both collections held the item, and callers must already hold _lock.
        /// </summary>
        private bool LocklessRemove(T item)
        {
            bool removedList = _list.Remove(item);
            bool removedSet = _set.Remove(item);
            return removedList && removedSet;
        }

        public void Clear()
        {
            lock (_lock)
            {
                _list.Clear();
                _set.Clear();
            }
        }
    }
}
