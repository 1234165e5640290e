/*
 * Holds troop counts keyed by integer troop type id and gives the arithmetic used on them: adding,
 * checked or clamped removal, scaling, comparison, and queries that look types up in StaticData.
 * Most operations exist twice, as an instance method that changes this object, and as a static
 * method that copies the first argument through the copy constructor and changes only the copy.
 * The add, remove and scale paths keep entries positive by skipping non-positive additions and
 * deleting a key once its count reaches zero, so IsEmpty can just count keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class Troops
    {
        /// <summary>
        /// Public and serialized, so entries written directly or deserialized bypass the
        /// positive-count rule the methods keep.
        /// </summary>
        [JsonAttribute("t")]
        public Dictionary<int, long> CountByType = new Dictionary<int, long>();

        public Troops()
        {
        }

        /// <summary>
        /// Copies through AddTroops, so only positive counts of the source are taken; zero or
        /// negative entries are dropped from the copy.
        /// </summary>
        public Troops(Troops troops)
        {
            AddTroops(troops);
        }

        public Troops(TroopsTypeId typeId, long count)
        {
            AddTroops(typeId, count);
        }

        public Troops(int typeId, long count)
        {
            AddTroops(typeId, count);
        }

        /// <summary>
        /// True only when no key is present; a key holding zero or a negative count makes it false.
        /// </summary>
        public bool IsEmpty
        {
            get { return CountByType.Count == 0; }
        }

        public bool IsInvalid()
        {
            return IsNegative() || IsHuge();
        }

        public bool IsNegative()
        {
            return CountByType.Any(t => t.Value < 0);
        }

        /// <summary>
        /// A single count above 999,999,999 makes the set invalid; the sum of all counts is not
        /// checked.
        /// </summary>
        public bool IsHuge()
        {
            return CountByType.Any(t => t.Value > 999999999);
        }

        /// <summary>
        /// A type with no entry yields 0, since TryGetValue leaves the out value at its default.
        /// </summary>
        public long Get(TroopsTypeId troopsTypeId)
        {
            long count;
            CountByType.TryGetValue((int)troopsTypeId, out count);
            return count;
        }

        /// <summary>
        /// Builds a new set from entries whose static type has the given kind; entries go straight
        /// into the dictionary, so counts are copied as they are, including any non-positive ones.
        /// </summary>
        public Troops GetTroopsOfKind(TroopsKindId kind)
        {
            var troops = new Troops();
            foreach (var kvp in CountByType)
                if (StaticData.GetObjectType(kvp.Key).TroopsInfo.KindId == kind)
                    troops.CountByType.Add(kvp.Key, kvp.Value);
            return troops;
        }

        /// <summary>
        /// Same filtering, but on the type's group id after mapping it with ToRegular.
        /// </summary>
        public Troops GetTroopsOfGroup(TroopsGroupId group)
        {
            var troops = new Troops();
            foreach (var kvp in CountByType)
                if (StaticData.GetObjectType(kvp.Key).TroopsInfo.GroupId.ToRegular() == group)
                    troops.CountByType.Add(kvp.Key, kvp.Value);
            return troops;
        }

        /// <summary>
        /// Returns a new set; neither argument is changed.
        /// </summary>
        public static Troops AddTroops(Troops initial, Troops added)
        {
            var result = new Troops(initial);
            result.AddTroops(added);
            return result;
        }
        public void AddTroops(Troops troops)
        {
            foreach (var pair in troops.CountByType)
                AddTroops(pair.Key, pair.Value);
        }

        public Troops AddTroops(TroopsTypeId typeId, long count)
        {
            return AddTroops((int)typeId, count);
        }

        /// <summary>
        /// Zero or negative counts are ignored and the set is returned unchanged, e.g. adding -3 of
        /// a type leaves it as it was; returning this allows chained calls.
        /// </summary>
        public Troops AddTroops(int typeId, long count)
        {
            if (count <= 0)
                return this;

            if (!CountByType.ContainsKey(typeId))
                CountByType[typeId] = count;
            else
                CountByType[typeId] += count;

            return this;
        }

        /// <summary>
        /// Unlike the other add methods, a null map returns null rather than this. Keys are walked
        /// by index with ElementAt, and each count goes through AddTroops, so non-positive counts
        /// are skipped.
        /// </summary>
        public Troops AddTroopsSequence(Dictionary<int, long> troops)
        {
            if (troops == null)
                return null;

            var length = troops.Count;

            for (var i = 0; i < length; i++)
            {
                var key = troops.Keys.ElementAt(i);
                AddTroops(troops.Keys.ElementAt(i), troops[key]);
            }

            return this;
        }

        /// <summary>
        /// An empty sequence yields an empty set.
        /// </summary>
        public static Troops SumTroops(IEnumerable<Troops> troopsList)
        {
            var result = new Troops();
            foreach (var troops in troopsList)
                result.AddTroops(troops);
            return result;
        }

        /// <summary>
        /// Passes when, for each positive count in the argument, this set holds at least as many of
        /// that type; non-positive counts there are ignored, and the same instance passes at once
        /// by reference. Example: with this {1: 5}, the argument {1: 5, 2: 0} passes and {1: 6}
        /// fails.
        /// </summary>
        public bool CanRemove(Troops troops)
        {
            if (this == troops)
                return true;
            foreach (var pair in troops.CountByType)
            {
                if (pair.Value <= 0)
                    continue;
                long typeCount;
                if (CountByType.TryGetValue(pair.Key, out typeCount))
                    if (typeCount >= pair.Value)
                        continue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops every entry whose type id, cast to TroopsTypeId, counts as a strategy unit by
        /// IsStrategyUnit.
        /// </summary>
        public void RemoveStrategyTroops()
        {
            var typeKeys = CountByType.Keys.ToList();
            //NOTE: removal from collection during iercation
            foreach (var typeKey in typeKeys)
            {
                var typeId = (TroopsTypeId) typeKey;
                if (typeId.IsStrategyUnit())
                    CountByType.Remove(typeKey);
            }
        }

        /// <summary>
        /// Works on a copy, so a throw during removal leaves initial untouched.
        /// </summary>
        public static Troops RemoveTroops(Troops initial, Troops removed)
        {
            var result = new Troops(initial);
            result.RemoveTroops(removed);
            return result;
        }

        /// <summary>
        /// Clamped variant on a copy: a shortfall removes the whole entry instead of throwing.
        /// </summary>
        public static Troops RemoveTroopsSafe(Troops initial, Troops removed)
        {
            var result = new Troops(initial);
            result.RemoveTroopsSafe(removed);
            return result;
        }

        public void RemoveTroops(Troops troops)
        {
            RemoveTroops(troops, true);
        }

        public void RemoveTroopsSafe(Troops troops)
        {
            RemoveTroops(troops, false);
        }

        private void RemoveTroops(Troops troops, bool error)
        {
            foreach (var pair in troops.CountByType)
            {
                RemoveTroops(pair.Key, pair.Value, error);
            }
        }

        /// <summary>
        /// With error set, a missing type or a count below the request throws ClientLogicException
        /// with Generic_TroopsWrongCount, and types handled earlier in the same loop stay deducted.
        /// Without it, a missing type is skipped and a shortfall is clamped to what exists, e.g.
        /// removing 8 from 5 removes the type.
        /// </summary>
        private void RemoveTroops(int sceneObjectTypeId, long count, bool error)
        {
            if (!CountByType.ContainsKey(sceneObjectTypeId))
            {
                if (error)
                    throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Unable to remove more troops than exists (needed {0} of {1} type, found 0)",
                        count, sceneObjectTypeId);
                return;
            }
            if (CountByType[sceneObjectTypeId] < count)
            {
                if (error)
                    throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Unable to remove more troops than exists (needed {0} of {1} type, found {2})",
                        count, sceneObjectTypeId, CountByType[sceneObjectTypeId]);
                count = CountByType[sceneObjectTypeId];
            }

            // Deleting the key on an exact match keeps zero counts out of the dictionary.
            if (CountByType[sceneObjectTypeId] == count)
                CountByType.Remove(sceneObjectTypeId);
            else
                CountByType[sceneObjectTypeId] -= count;
        }

        /// <summary>
        /// Multiplies each count and rounds down with Math.Floor; a factor of exactly 1 leaves the
        /// set as is. Example: 7 units at 0.5 give 3.5, floored to 3; 1 unit at 0.5 floors to 0 and
        /// the type is removed.
        /// </summary>
        public void ScaleTroops(double coef)
        {
            if (coef == 1)
                return;
            // Keys are snapshotted so entries can be replaced or removed inside the loop.
            var typeKeys = CountByType.Keys.ToList();
            foreach (var typeKey in typeKeys)
            {
                var unitCount = (long)Math.Floor(CountByType[typeKey] * coef);
                if (unitCount == 0)
                    CountByType.Remove(typeKey);
                else
                    CountByType[typeKey] = unitCount;
            }
        }

        public static Troops ScaleTroops(Troops troops, double coef)
        {
            var result = new Troops(troops);
            result.ScaleTroops(coef);
            return result;
        }

        /// <summary>
        /// Same as ScaleTroops, but the cast truncates toward zero; the two differ only for
        /// negative products, e.g. -3.5 becomes -3 here and -4 there.
        /// </summary>
        public void ScaleTroopsNoRound(double coef)
        {
            if (coef == 1)
                return;
            var typeKeys = CountByType.Keys.ToList();
            foreach (var typeKey in typeKeys)
            {
                var unitCount = (long)(CountByType[typeKey] * coef);
                if (unitCount == 0)
                    CountByType.Remove(typeKey);
                else
                    CountByType[typeKey] = unitCount;
            }
        }

        public static Troops ScaleTroopsNoRound(Troops troops, double coef)
        {
            var result = new Troops(troops);
            result.ScaleTroopsNoRound(coef);
            return result;
        }

        public static Troops From(int sceneObjectType, long count)
        {
            var troops = new Troops();
            troops.AddTroops(sceneObjectType, count);
            return troops;
        }

        public static Troops From(TroopsTypeId sceneObjectType, long count)
        {
            var troops = new Troops();
            troops.AddTroops(sceneObjectType, count);
            return troops;
        }

        /// <summary>
        /// Returns the plain sum of all counts, not a resource capacity; GetTroopsCapacity computes
        /// that.
        /// </summary>
        public long Capacity()
        {
            long capacity = 0;
            foreach (var count in CountByType.Values)
                capacity += count;
            return capacity;
        }

        /// <summary>
        /// Equal when both hold the same number of keys and each count in the argument matches this
        /// set's count, a missing key reading as 0. This is an overload, not an override of
        /// object.Equals.
        /// </summary>
        public bool Equals(Troops troops)
        {
            if (CountByType.Count != troops.CountByType.Count)
                return false;
            foreach (var pair in troops.CountByType)
            {
                long typeCount;
                CountByType.TryGetValue(pair.Key, out typeCount);
                if (typeCount != pair.Value)
                    return false;
            }
            return true;
        }

        public bool HasAttack()
        {
            return HasTroopsOfType(TroopsKindId.Attacking);
        }

        public bool HasDefense()
        {
            return HasTroopsOfType(TroopsKindId.Defensive);
        }

        /// <summary>
        /// Types unknown to StaticData or lacking TroopsInfo are skipped; the first type of the
        /// requested kind returns true.
        /// </summary>
        private bool HasTroopsOfType(TroopsKindId kind)
        {
            if (CountByType == null || CountByType.Count == 0)
                return false;
            foreach (var pair in CountByType)
            {
                var sceneObjectType = StaticData.GetObjectType(pair.Key);
                if (sceneObjectType == null || sceneObjectType.TroopsInfo == null)
                    continue;
                if (sceneObjectType.TroopsInfo.KindId == kind)
                    return true;
            }
            return false;
        }

        public double GetTroopsCapacity(Dictionary<int, double> capacityBonusByTroopsTypeId, ResourceTypeId resourceTypeId, Resources resourceCoeff)
        {
            return GetTroopsCapacity(CountByType, capacityBonusByTroopsTypeId, resourceTypeId, resourceCoeff);
        }

        /// <summary>
        /// Each known type adds its level-0 ResourcesCapacity times (1 + bonus percent / 100) times
        /// its count times the coefficient for the resource type; a null resourceCoeff uses 1 and a
        /// missing bonus uses 0. Example: capacity 10, bonus 20, count 5 and coefficient 1 give 10
        /// × 1.2 × 5 = 60. Null or empty counts give 0, and types missing from StaticData are
        /// skipped.
        /// </summary>
        public static double GetTroopsCapacity(Dictionary<int, long> countByType, Dictionary<int, double> capacityBonusByTroopsTypeId, ResourceTypeId resourceTypeId, Resources resourceCoeff)
        {
            if (countByType == null || countByType.Count == 0)
                return 0;
            var capacity = 0.0;
            var coeff = resourceCoeff != null ? resourceCoeff.FromType(resourceTypeId) : 1;
            foreach (var pair in countByType)
            {
                var type = StaticData.GetObjectType(pair.Key);
                if (type == null)
                    continue;

                var bonus = 0.0;
                if (capacityBonusByTroopsTypeId != null)
                    capacityBonusByTroopsTypeId.TryGetValue(type.Id, out bonus);
                capacity += type.TroopsInfo.LevelInfos[0].ResourcesCapacity * (1 + bonus * 0.01) * pair.Value * coeff;
            }
            return capacity;
        }
    }
}
