/*
 * Describes troop types as loaded from JSON: a type info carries its group, kind, support
 * parameters, die priority and per-level stats, and the helper classes answer queries over those
 * lists. BattleParameters looks up defence against a group and reduces the defence list to an
 * average or a maximum. SupportParameters tells whether a troop type is supported and scales its
 * best bonus by capacity. TroopsTypeInfoHelper turns kinds and groups into localized labels, and
 * the group extension folds second-tier groups into their base group. Nothing is cached, so every
 * query walks its list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public static class TroopsGroupIdExtensions
    {
        /// <summary>
        /// Maps each second-tier group to its base group, e.g. Artillery2 to Artillery. Every other
        /// value, including Bugs, Robots and Missile, comes back unchanged.
        /// </summary>
        public static TroopsGroupId ToRegular(this TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry2:
                    return TroopsGroupId.Infantry;
                case TroopsGroupId.Artillery2:
                    return TroopsGroupId.Artillery;
                case TroopsGroupId.Armoured2:
                    return TroopsGroupId.Armoured;
                case TroopsGroupId.Aerospace2:
                    return TroopsGroupId.Aerospace;
                default:
                    return groupId;
            }
        }
    }

    /// <summary>
    /// Static description of one troop type. LevelInfos is the property that satisfies
    /// ILeveledTypeInfo and holds per-level stats as TroopsLevelInfo elements.
    /// </summary>
    public class TroopsTypeInfo : ILeveledTypeInfo<TroopsLevelInfo>
    {
        [JsonAttribute("g")] public TroopsGroupId GroupId;
        [JsonAttribute("k")] public TroopsKindId KindId;

        [JsonAttribute("s")] public SupportParameters SupportParameters;
        [JsonAttribute("p")] public int DiePriority;

        [JsonAttribute("lc")]
        public TroopsLevelInfo[] LevelInfos
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Per-level stats of a troop type, one element of TroopsTypeInfo.LevelInfos.
    /// </summary>
    public class TroopsLevelInfo
    {
        [JsonAttribute("r")] public Resources Resources;
        [JsonAttribute("b")] public BattleParameters BattleParameters;
        [JsonAttribute("h")] public BattleBehaviour BattleBehaviour;
        [JsonAttribute("s")] public double Speed;
        [JsonAttribute("c")] public double ResourcesCapacity;
        [JsonAttribute("a")] public double Antigen;
        [JsonAttribute("z")] public double DefensePoints;
        [JsonAttribute("n")] public double AttackPoints;
    }

    public class BattleParameters
    {
        [JsonAttribute("a")] public double Attack;
        [JsonAttribute("d")] public List<DefenseItem> Defense;

        /// <summary>
        /// Linear scan that returns the Defense of the first item whose group matches. Later
        /// duplicates are ignored, and a group with no entry gives 0. Defense must be non-null,
        /// because foreach over null throws.
        /// </summary>
        public double GetDefence(TroopsGroupId groupId)
        {
            foreach (var item in Defense)
            {
                if (item.TroopsGroupId == groupId)
                {
                    return item.Defense;
                }
            }
            return 0;
        }

        /// <summary>
        /// Arithmetic mean over all entries. The Count check avoids dividing by zero and returns 0
        /// for an empty list. For entries 10, 20 and 60 the result is 90 / 3 = 30.
        /// </summary>
        public double GetAverageDefence()
        {
            if (Defense.Count == 0)
            {
                return 0;
            }

            double sum = 0;
            foreach (var defence in Defense)
            {
                sum += defence.Defense;
            }
            return sum/Defense.Count;
        }

        /// <summary>
        /// Maximum Defense, starting from 0. An empty list, or one whose values are all zero or
        /// negative, gives 0. For 10, 20 and 60 the result is 60.
        /// </summary>
        public double GetTopDefence()
        {
            double topDefence = 0;
            foreach (var defence in Defense)
            {
                if (defence.Defense > topDefence)
                {
                    topDefence = defence.Defense;
                }
            }
            return topDefence;
        }
    }

    /// <summary>
    /// One defence value against a troop group. BattleParameters looks items up by TroopsGroupId.
    /// </summary>
    public class DefenseItem
    {
        [JsonAttribute("g")] public TroopsGroupId TroopsGroupId;
        [JsonAttribute("d")] public double Defense;
    }

    /// <summary>
    /// Capacity scales the largest bonus found in each of three lists of supported troop types.
    /// </summary>
    public class SupportParameters
    {
        [JsonAttribute("c")] public int Capacity;
        [JsonAttribute("a")] public List<SupportItem> Attack;
        [JsonAttribute("i")] public List<SupportItem> Intelligence;
        [JsonAttribute("d")] public List<SupportItem> Defense;

        public bool Supports(TroopsTypeId typeId)
        {
            // True when the type appears in any of the three lists. Each list is null-checked
            // before it is scanned, and || stops at the first hit.
            return (Attack != null && Attack.Any(item => item.TroopsTypeId == typeId))
                || (Intelligence != null && Intelligence.Any(item => item.TroopsTypeId == typeId))
                || (Defense != null && Defense.Any(item => item.TroopsTypeId == typeId));
        }

        /// <summary>
        /// The Max properties multiply the largest bonus of their list by Capacity. For example,
        /// attack bonuses 0.1 and 0.25 with Capacity 4 give MaxAttack 0.25 * 4 = 1.0.
        /// </summary>
        [JsonSkip]
        public double MaxAttack
        {
            get { return GetMaxValue(Attack)*Capacity; }
        }

        [JsonSkip]
        public double MaxDefence
        {
            get { return GetMaxValue(Defense)*Capacity; }
        }

        [JsonSkip]
        public double MaxIntelligence
        {
            get { return GetMaxValue(Intelligence)*Capacity; }
        }

        /// <summary>
        /// Picks the list that matches the kind: Attacking reads Attack, Defensive reads Defense
        /// and Recon reads Intelligence. It returns that list's type ids as ints in a new list. The
        /// chosen list must be non-null, and any other kind throws.
        /// </summary>
        public IEnumerable<int> GetSupportedGroup(TroopsKindId currentKind)
        {
            switch (currentKind)
            {
                case TroopsKindId.Attacking:
                    return Attack.Select(x => (int) x.TroopsTypeId).ToList();
                case TroopsKindId.Defensive:
                    return Defense.Select(x => (int) x.TroopsTypeId).ToList();
                case TroopsKindId.Recon:
                    return Intelligence.Select(x => (int) x.TroopsTypeId).ToList();
                default:
                    throw new Exception("Invalid TroopsKindId");
            }
        }

        /// <summary>
        /// Largest Bonus in the list, starting from 0, so negative bonuses yield 0. An empty list
        /// returns 0 before the loop.
        /// </summary>
        private double GetMaxValue(List<SupportItem> items)
        {
            if (items.IsNullOrEmpty())
            {
                return 0;
            }

            var maxValue = 0d;

            for (var i = 0; i < items.Count; i++)
            {
                if (items[i].Bonus > maxValue)
                {
                    maxValue = items[i].Bonus;
                }
            }

            return maxValue;
        }
    }

    /// <summary>
    /// Pairs a supported troop type with its bonus. Bonus is the value GetMaxValue compares.
    /// </summary>
    public class SupportItem
    {
        [JsonAttribute("t")] public TroopsTypeId TroopsTypeId;
        [JsonAttribute("b")] public double Bonus;
    }

    public class BattleBehaviour
    {
        [JsonAttribute("d")] public bool AbsoluteLosses;
        [JsonAttribute("c")] public bool CivilUnit;
    }

    public static class TroopsTypeInfoHelper
    {
        /// <summary>
        /// Maps a kind to its label through the shared Localizer. Kinds other than the three listed
        /// throw.
        /// </summary>
        public static string GetUnitKind(TroopsKindId kind)
        {
            switch (kind)
            {
                case TroopsKindId.Attacking:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindAttacking");
                case TroopsKindId.Defensive:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindDefensice");
                case TroopsKindId.Recon:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindRecon");
                default:
                    throw new Exception("invalid unit kind");
            }
        }

        /// <summary>
        /// Base and second-tier groups share one label, except Infantry and Infantry2, which have
        /// separate keys. Bugs returns a fixed string without localization. Any unlisted group,
        /// Missile included, throws.
        /// </summary>
        public static string GetUnitGroup(TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupInfantry");
                case TroopsGroupId.Infantry2:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupInfantry2");
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupCavalery");
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupBestiary");
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupMagistrate");
                case TroopsGroupId.Bugs:
                    return "Bugs";
                case TroopsGroupId.Robots:
                    return Localizer.Instance.Localize("forms-unitInfo-unitKindRobots");
                default: throw new Exception("Invalid group id");
            }
        }
    }    
}
