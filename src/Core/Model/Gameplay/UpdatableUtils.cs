using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Collections;

namespace Assets.Core.Model.Gameplay
{
    /// <summary>
    /// Merges a server copy of user data into the local one. Objects the client already holds are
    /// updated in place (IUpdatable), so wrappers and screens that keep references to them stay
    /// valid; new ones are taken over and missing ones dropped, with the callbacks telling which.
    /// </summary>
    public static class UpdatableUtils
    {
        /// <summary>
        /// Marks data that is merged in place by IUpdatable. It hands back the value as it is.
        /// </summary>
        public static T MustBeUpdatable<T>(this T value) where T : IUpdatable<T>
        {
            return value;
        }

        /// <summary>
        /// Takes the other value and reports whether it differs.
        /// </summary>
        public static bool Update<T>(ref T target, T other)
        {
            var changed = !EqualityComparer<T>.Default.Equals(target, other);
            target = other;
            return changed;
        }

        /// <summary>
        /// Merges other into target; a null other drops target, a null target takes other.
        /// onChanged runs when the data's hash changed with the merge.
        /// </summary>
        public static void Update<T>(this UserEditGuard user, ref T target, T other, Action<UserEditGuard> onChanged = null)
            where T : class, IUpdatable<T>
        {
            bool changed;
            if (other == null || target == null)
            {
                changed = target != other;
                target = other;
            }
            else
            {
                var hash = target.CalcHash();
                target.Update(user, other);
                changed = hash != target.CalcHash();
            }
            if (changed && onChanged != null)
                onChanged(user);
        }

        /// <summary>
        /// Merges the list item by item; an item matches one of other's when match says so. The
        /// list keeps other's order.
        /// </summary>
        public static void UpdateAll<T>(UserEditGuard user, ref List<T> target, List<T> other, Func<T, T, bool> match,
            Action<UserEditGuard, T> onAdded = null, Action<UserEditGuard, T> onRemoved = null)
        {
            if (target == null)
                target = new List<T>();
            Merge(user, target, other, match, onAdded, onRemoved);
        }

        /// <summary>
        /// Merges the list by the items' keys.
        /// </summary>
        public static void UpdateAll<TValue, TKey>(UserEditGuard user, ref CachedList<TValue, TKey> target, CachedList<TValue, TKey> other,
            Action<UserEditGuard, TValue> onAdded = null, Action<UserEditGuard, TValue> onRemoved = null)
            where TValue : class, ICacheEntity<TKey>
        {
            if (target == null)
                target = new CachedList<TValue, TKey>();
            Merge(user, target, other, (t, o) => EqualityComparer<TKey>.Default.Equals(t.Key, o.Key), onAdded, onRemoved);
        }

        /// <summary>
        /// Merges the dictionary by key. onUpdated gets the old and the new value of a key present
        /// before and after, before the old one is merged.
        /// </summary>
        public static void UpdateAll<TKey, TValue>(UserEditGuard user, ref Dictionary<TKey, TValue> target, Dictionary<TKey, TValue> other,
            Action<UserEditGuard, TKey, TValue> onAdded, Action<UserEditGuard, TKey, TValue> onRemoved,
            Action<UserEditGuard, TKey, TValue, TValue> onUpdated)
        {
            if (target == null)
                target = new Dictionary<TKey, TValue>();
            var source = other ?? new Dictionary<TKey, TValue>();

            var removed = new List<KeyValuePair<TKey, TValue>>();
            foreach (var pair in target)
            {
                if (!source.ContainsKey(pair.Key))
                    removed.Add(pair);
            }
            foreach (var pair in removed)
            {
                target.Remove(pair.Key);
                if (onRemoved != null)
                    onRemoved(user, pair.Key, pair.Value);
            }

            foreach (var pair in source)
            {
                TValue current;
                if (target.TryGetValue(pair.Key, out current))
                {
                    if (onUpdated != null)
                        onUpdated(user, pair.Key, current, pair.Value);
                    target[pair.Key] = MergeItem(user, current, pair.Value);
                }
                else
                {
                    target.Add(pair.Key, pair.Value);
                    if (onAdded != null)
                        onAdded(user, pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Folds the items' hashes as hash * 397 ^ item, in order; without a selector an updatable
        /// item gives its CalcHash and any other its GetHashCode. No items give 0.
        /// </summary>
        public static int CalcHash<T>(this IEnumerable<T> items, Func<T, int> hash = null)
        {
            var result = 0;
            if (items == null)
                return result;
            unchecked
            {
                foreach (var item in items)
                {
                    var updatable = item as IUpdatable<T>;
                    var itemHash = hash != null ? hash(item)
                        : updatable != null ? updatable.CalcHash()
                        : (item == null ? 0 : item.GetHashCode());
                    result = result * 397 ^ itemHash;
                }
            }
            return result;
        }

        private static void Merge<T>(UserEditGuard user, IList<T> target, IList<T> other, Func<T, T, bool> match,
            Action<UserEditGuard, T> onAdded, Action<UserEditGuard, T> onRemoved)
        {
            var old = new List<T>(target);
            var added = new List<T>();
            target.Clear();
            if (other != null)
            {
                foreach (var item in other)
                {
                    var index = old.FindIndex(t => match(t, item));
                    if (index < 0)
                    {
                        target.Add(item);
                        added.Add(item);
                        continue;
                    }
                    target.Add(MergeItem(user, old[index], item));
                    old.RemoveAt(index);
                }
            }

            if (onRemoved != null)
            {
                foreach (var item in old)
                    onRemoved(user, item);
            }
            if (onAdded != null)
            {
                foreach (var item in added)
                    onAdded(user, item);
            }
        }

        /// <summary>
        /// Keeps the held object when it can take the new data in place.
        /// </summary>
        private static T MergeItem<T>(UserEditGuard user, T current, T other)
        {
            var updatable = current as IUpdatable<T>;
            if (updatable == null || other == null)
                return other;
            updatable.Update(user, other);
            return current;
        }
    }
}
