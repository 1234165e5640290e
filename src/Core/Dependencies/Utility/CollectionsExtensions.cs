/*
 * Extension helpers. Enum values are stored in int lists through IConvertible with the current
 * culture. Lists support order-changing constant-time removal. Arrays get Contains and IndexOf
 * through their collection interfaces. Arrays can be mapped element by element into a new array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Assets.Core.Dependencies.Utility
{
    public static class CollectionsExtensions
    {
        private static IFormatProvider FP { get { return CultureInfo.CurrentCulture; } }

        public static bool Contains<TEnum>(this List<int> list, TEnum value) where TEnum : struct, IConvertible
        {
            return list.Contains(value.ToInt32(FP));
        }

        public static void Add<TEnum>(this List<int> list, TEnum value) where TEnum : struct, IConvertible
        {
            list.Add(value.ToInt32(FP));
        }

        /// <summary>
        /// IndexOf returns -1 when the item is absent, and RemoveFastAt then returns false.
        /// </summary>
        public static bool RemoveFast<T>(this List<T> thisList, T toRemove)
        {
            var index = thisList.IndexOf(toRemove);
            return thisList.RemoveFastAt(index);
        }

        /// <summary>
        /// Removes by moving the last element into the gap, so order is not kept. Example:
        /// [a,b,c,d,e] at index 1 becomes [a,e,c,d]. The last two positions use RemoveAt directly:
        /// [a,b,c] at index 1 becomes [a,c].
        /// </summary>
        public static bool RemoveFastAt<T>(this List<T> thisList, int index)
        {
            if (index != -1 && index < thisList.Count)
            {
                if (index == thisList.Count - 1 || index == thisList.Count - 2)
                {
                    thisList.RemoveAt(index);
                }
                else
                {
                    thisList[index] = thisList[thisList.Count - 1];
                    thisList.RemoveAt(thisList.Count - 1);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The interface cast uses the array's own implementation with the default equality
        /// comparer.
        /// </summary>
        public static bool Contains<T>(this T[] array, T value)
        {
            ICollection<T> _this = array;
            return _this.Contains(value);
        }

        public static int IndexOf<T>(this T[] array, T value)
        {
            IList<T> _this = array;
            return _this.IndexOf(value);
        }

        /// <summary>
        /// A null array throws ArgumentNullException. An empty array gives a new empty result.
        /// Otherwise the selector is applied to each element in index order.
        /// </summary>
        public static TRes[] CopyTo<TSource, TRes>(this TSource[] array, Func<TSource, TRes> selector)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            if (array.Length == 0)
                return new TRes[0];

            TRes[] dest = new TRes[array.Length];
            for (int index = 0; index < array.Length; index++)
            {
                dest[index] = selector(array[index]);
            }

            return dest;
        }
    }
}
