/*
 * Extension helpers for sequences and dictionaries: an emptiness test that treats null as empty,
 * and min/max search by a selected value. There are also merging or concatenating of dictionaries
 * with a rule for clashing keys, plus reads and increments that tolerate missing keys. FindMin and
 * FindMax share one private scan. ConcatDictionaries copies the first dictionary and reuses
 * MergeDictionaries for the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Assets.Core.Model.Common.Collections {
    public static class EnumerableUtility {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable) {
            if (enumerable == null) {
                return true;
            }
            // An ICollection is answered from Count without enumerating. Other sequences are
            // tested with Any, which reads at most one element.
            var collection = enumerable as ICollection<T>;
            if (collection != null) {
                return collection.Count == 0;
            }
            return !enumerable.Any();
        }

        public static T FindMin<T, TComp>(this IEnumerable<T> enumerable, Func<T, TComp> selector)
            where TComp : IComparable<TComp> {
            return Find(enumerable, selector, true);
        }
        
        public static T FindMax<T, TComp>(this IEnumerable<T> enumerable, Func<T, TComp> selector)
            where TComp : IComparable<TComp> {
            return Find(enumerable, selector, false);
        }

        /// <summary>
        /// Makes a single pass: the first element seeds the result, and a later element replaces it
        /// only when strictly better, so ties keep the earliest one. An empty sequence returns
        /// default(T), such as null or 0, without throwing. For max, the operands are swapped so
        /// the same &lt; 0 test picks the larger value: with result 5 and current 7, 5.CompareTo(7)
        /// &lt; 0, so 7 wins.
        /// </summary>
        private static T Find<T, TComp>(IEnumerable<T> enumerable, Func<T, TComp> selector, bool selectMin)
            where TComp : IComparable<TComp> {
            bool first = true;
            T result = default(T);
            TComp resultCompValue = default(TComp);

            foreach (var current in enumerable) {
                var currentCompValue = selector(current);

                if (first) {
                    first = false;
                    result = current;
                    resultCompValue = currentCompValue;
                }
                else {
                    var compareResult = selectMin
                        ? currentCompValue.CompareTo(resultCompValue)
                        : resultCompValue.CompareTo(currentCompValue);          
                    if (compareResult < 0) {
                        result = current;
                        resultCompValue = currentCompValue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sums the values of shared keys. For example, first {1:2} merged with {1:3, 4:1} becomes
        /// {1:5, 4:1}.
        /// </summary>
        public static void MergeDictionaries(this IDictionary<int, int> first, IDictionary<int, int> second) {
            if (first == null || second == null) {
                return;
            }

            first.MergeDictionaries(second, (i1, i2) => i1 + i2);
        }

        /// <summary>
        /// Adds to first dictionary all pairs from second one which are not present in first. If there's
        /// same key, value is chosen by valueSelector
        /// </summary>
        public static void MergeDictionaries<T1,T2>(this IDictionary<T1, T2> first, IDictionary<T1, T2> second, Func<T2, T2, T2> valueSelector) {
            if (first == null || second == null) {
                return;
            }
            foreach (var pair in second) {
                // With a null valueSelector, a clashing key is overwritten by the second
                // dictionary's value instead of being combined.
                if (first.ContainsKey(pair.Key) && valueSelector != null) {
                    first[pair.Key] = valueSelector(first[pair.Key],second[pair.Key]);                    
                }
                else {
                    first[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// returns new Dictionary with pairs  from both ggiven dictionaries
        /// </summary>
        public static Dictionary<T1, T2> ConcatDictionaries<T1, T2>(this IDictionary<T1, T2> first, IDictionary<T1, T2> second, Func<T2, T2, T2> valueSelector)
        {
            // Returns null only when both inputs are null. Otherwise it returns a new dictionary
            // built with the default key comparer, and neither input is modified.
            if (first == null && second == null)
            {
                return null;
            }

            if (first == null)
            {
                return new Dictionary<T1, T2>(second);
            }

            if (second == null)
            {
                return new Dictionary<T1, T2>(first);
            }

            var result = new Dictionary<T1, T2>(first);
            result.MergeDictionaries(second, valueSelector);
            
            return result;
        }

        /// <summary>
        /// A missing key reads as default(TValue), 0 for numbers.
        /// </summary>
        public static TValue SafeGet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// Adds value to the one held under key; a missing key starts from 0.
        /// </summary>
        public static void AddValueByKey<TKey>(this IDictionary<TKey, double> dictionary, TKey key, double value) {
            // For example, calling AddValueByKey(k, 2.5) twice on an empty dictionary leaves 5.0
            // under k.
            dictionary[key] = dictionary.SafeGet(key) + value;
        }

        
    }
}
