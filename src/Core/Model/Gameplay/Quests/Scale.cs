/*
 * Sorted map from ordered points to values, serialized under "s", with lookups for the value at or
 * before a point, at or after a point, or exactly at it. Any miss returns the default the caller
 * passes in.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class Scale<TPoint, TValue> 
        where TPoint : IComparable
    {
        [JsonSkip]
        public IList<TValue> Values { get { return Items.Values; } }

        [Json("s")]
        public SortedList<TPoint, TValue> Items = new SortedList<TPoint, TValue>();

        public Scale<TPoint, TValue> Clone()
        {
            return Clone<Scale<TPoint, TValue>>();
        }

        /// <summary>
        /// Copies every pair into a new instance of the derived type, so subclasses keep their
        /// type. This is a shallow copy: reference values are shared with the source.
        /// </summary>
        protected TClone Clone<TClone>()
            where TClone : Scale<TPoint, TValue>, new()
        {
            TClone scale = new TClone();

            foreach (KeyValuePair<TPoint, TValue> kvp in Items)
                scale.Items.Add(kvp.Key, kvp.Value);

            return scale;
        }

        public Scale<TPoint, TValue> Add(TPoint point, TValue value)
        {
            // SortedList.Add throws on a duplicate point. The method returns this so calls can be
            // chained.
            Items.Add(point, value);
            return this;
        }

        public TValue GetPrev(TPoint point, TValue defaultValue = default(TValue))
        {
            TValue value;
            return TryGetPrev(point, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Fails when the scale is empty or the point is below the first key. Otherwise it returns
        /// the value of the last key at or below the point. Example with keys 10, 20 and 30: point
        /// 25 gives the value at 20, point 40 gives the value at 30, and point 5 fails.
        /// </summary>
        bool TryGetPrev(TPoint point, out TValue value)
        {
            value = default(TValue);

            if (Items.Count == 0)
                return false;

            if (point.CompareTo(Items.Keys[0]) < 0)
                return false;

            foreach (KeyValuePair<TPoint, TValue> kvp in Items)
                if (kvp.Key.CompareTo(point) <= 0)
                    value = kvp.Value;
                else break;
            
            return true;
        }

        public TValue GetNext(TPoint point, TValue defaultValue = default(TValue))
        {
            TValue value;
            return TryGetNext(point, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Mirror of TryGetPrev: it fails above the last key and otherwise returns the value of the
        /// first key at or above the point. Example with keys 10, 20 and 30: point 15 gives the
        /// value at 20, and point 35 fails.
        /// </summary>
        bool TryGetNext(TPoint point, out TValue value)
        {
            value = default(TValue);

            if (Items.Count == 0)
                return false;

            int last = Items.Count - 1;

            if (point.CompareTo(Items.Keys[last]) > 0)
                return false;
            
            for (int i = Items.Count - 1; 0 <= i; --i)
                if (Items.Keys[i].CompareTo(point) >= 0)
                    value = Items.Values[i];
                else
                    break;

            return true;
        }

        public TValue Get(TPoint point, TValue defaultValue = default(TValue))
        {
            TValue value;
            return TryGetExact(point, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Linear scan using CompareTo, so a point counts as found when it compares equal to a key.
        /// </summary>
        bool TryGetExact(TPoint point, out TValue value)
        {
            foreach (KeyValuePair<TPoint, TValue> kvp in Items)
            {
                if (kvp.Key.CompareTo(point) == 0)
                {
                    value = kvp.Value;
                    return true;
                }
            }

            value = default(TValue);
            return false;
        }
    }
}
