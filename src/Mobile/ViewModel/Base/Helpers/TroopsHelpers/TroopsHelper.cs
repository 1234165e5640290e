/*
 * Static helpers for the mobile troop screens. They cover bunker capacity checks, ranking and
 * classifying troop types, mapping mutant and red variants to their regular types and upgrade
 * technologies, and building display strings for combat, cargo, speed, consumption and training
 * time. Most methods read a UserReadGuard (sector buildings, troops, technologies, construction
 * data) together with StaticData.Current, and keep no state of their own beyond constants. The
 * bunker methods chain: the free-capacity method subtracts power already hidden, and the validator
 * checks outgoing troops against that figure. The display strings pair a base ("pure") value with
 * a bonus-adjusted one for own troops, while other owners get the base value with generic bonus
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using JetBrains.Annotations;


namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers {
    public static class TroopsHelper {
        #region const

        /// <summary>
        /// Public maxima for stat bars. Each is a number of the kind GetProgressValue takes as
        /// maxValue.
        /// </summary>
        public const double MaxAttackProgress = 2000.0;
        public const double MaxDefenceProgress = 1000.0;
        public const double MaxUnitCapacityProgress = 1800.0;
        public const double MaxUnitMaintenanceProgress = 12.0;
        public const double MaxUnitSpeedProgress = 300.0;
        public const double MaxTrainingTimeProgress = 13000.0;

        /// <summary>
        /// Type id used to find the bunker building in the user's sector; both bunker capacity
        /// methods look it up.
        /// </summary>
        private const int BunkerTypeId = 150;

        #endregion const

        #region static

        /// <summary>
        /// Fixed group sequence, Robots first and Infantry last. Readonly fixes only the reference,
        /// so callers receive the array itself.
        /// </summary>
        public static readonly TroopsGroupTypes[] TroopGroupsPowerDescendingOrder = new[] {TroopsGroupTypes.Robots, TroopsGroupTypes.Aerospace,
                                                                                       TroopsGroupTypes.Artillery, TroopsGroupTypes.Armoured,
                                                                                       TroopsGroupTypes.Infantry};

        #region troops power filter

        /// <summary>
        /// Bunker hide capacity for its current level, read from the type's building info. Returns
        /// null when the sector has no bunker, the bunker has no building info, or no level info
        /// exists for that level.
        /// </summary>
        [CanBeNull]
        public static long? GetMaxHideTroopsPower([NotNull] UserReadGuard user) {
            SceneObject bunker = user.Sector.GetBuildingByType(BunkerTypeId);
            if (bunker == null || bunker.BuildingInfo == null) { return null; }
            BuildingLevelInfo bunkerLevelInfo = bunker.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(bunker.Level);
            return bunkerLevelInfo == null ? (long?) null : bunkerLevelInfo.MaxHideTroopsPower;
        }

        /// <summary>
        /// Free hide capacity: the level's capacity minus the power of troops already in the
        /// bunker, rounded up and clamped at zero. For example, capacity 1000 with 400.2 hidden
        /// gives ceiling(599.8) = 600, and 1200 hidden gives -200, which is returned as 0.
        /// </summary>
        [CanBeNull]
        public static long? GetMaxAvailableHideTroopsPower([NotNull] UserReadGuard user) {
            SceneObject bunker = user.Sector.GetBuildingByType(BunkerTypeId);
            if (bunker == null || bunker.BuildingInfo == null) { return null; }
            BuildingLevelInfo bunkerLevelInfo = bunker.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(bunker.Level);
            long? bunkerMaxHideTroopsPower = bunkerLevelInfo == null ? (long?) null : bunkerLevelInfo.MaxHideTroopsPower;
            // A zero capacity yields null rather than 0, so ValidateTroopsPowerLimit treats such a
            // bunker as having no limit and returns true.
            if (!bunkerMaxHideTroopsPower.HasValue || (bunkerMaxHideTroopsPower.GetValueOrDefault() == 0)) { return null; }
            Dictionary<int, long> troopsInBunker = TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.ThisUserInBunker);
            // Power of this user's troops that the filter reports as sitting in the bunker.
            double troopsInBunkerPower = user.Troops.GetTroopsPower(troopsInBunker, true);
            long freeTroopsPower = (long) Math.Ceiling(bunkerMaxHideTroopsPower.Value - troopsInBunkerPower);
            return freeTroopsPower < 0 ? 0 : freeTroopsPower;
        }

        /// <summary>
        /// True when there are no troops or no capacity figure. Otherwise the outgoing power,
        /// rounded up, must fit in the free capacity: with 600 free, 599.3 becomes 600 and passes,
        /// while 600.1 becomes 601 and fails.
        /// </summary>
        public static bool ValidateTroopsPowerLimit([NotNull] UserReadGuard user, [CanBeNull] Troops troops) {
            if (troops == null) { return true; }
            long? maxHideTroopsPower = GetMaxAvailableHideTroopsPower(user);
            if (!maxHideTroopsPower.HasValue) { return true; }
            // With free capacity clamped to 0, this rejects even troops whose power is zero, which
            // the check below would otherwise accept.
            if (maxHideTroopsPower.GetValueOrDefault() == 0 && maxHideTroopsPower.HasValue) { return false; }
            double troopsPowerForSending = user.Troops.GetTroopsPower(troops);
            return (maxHideTroopsPower.Value - (long) Math.Ceiling(troopsPowerForSending)) >= 0;
        }

        #endregion troops power filter

        /// <summary>
        /// Only Info usage narrows the list. Every other usage returns the present group as
        /// given.
        /// </summary>
        [NotNull]
        public static Dictionary<int, long> GetSelectedStrategySupportGroup(TroopsUsageType troopsUsageType, IEnumerable<TroopItemContext> strategiesAndGroupList,
                                                                            Dictionary<int, long> presentSupportGroupTroops) {
            return troopsUsageType != TroopsUsageType.Info ? presentSupportGroupTroops
                                                              : TroopsSendingHelper.GetSelectedSupportGroup(strategiesAndGroupList, presentSupportGroupTroops, troopsUsageType);
        }

        /// <summary>
        /// Precedence: a null type is Regular, and any type with SupportParameters is Strategy
        /// regardless of the list. Otherwise a type is SupportGroup only when its id is a key in
        /// the support group list. TroopsInfo must be non-null for a non-null type.
        /// </summary>
        [NotNull]
        public static TroopType GetTroopType([CanBeNull] SceneObjectType sot, [CanBeNull] Dictionary<int, long> generalSupportGroupList) {
            if (sot == null) { return TroopType.Regular; }
            if (sot.TroopsInfo.SupportParameters != null) { return TroopType.Strategy; }
            return generalSupportGroupList == null || !generalSupportGroupList.ContainsKey(sot.Id) ? TroopType.Regular : TroopType.SupportGroup;
        }

        /// <summary>
        /// Ascending comparison, first by the supplied points pts1 and pts2. Ties are broken by
        /// level-1 attack points when the first type is of the attacking kind (the second type's
        /// kind is not checked). All other ties use the user's average defender power with bonuses.
        /// </summary>
        public static int CompareTroops(UserReadGuard user, SceneObjectType first, SceneObjectType second, int pts1, int pts2) {
            TroopsTypeInfo firstTroopsTypeInfo = first.TroopsInfo;
            TroopsTypeInfo secondTroopsTypeInfo = second.TroopsInfo;

            int powerCompare = pts1.CompareTo(pts2);
            if (powerCompare != 0) { return powerCompare; }

            // Both sides are compared at level 1, so upgrades do not affect this tie-break.
            if (firstTroopsTypeInfo.KindId == TroopsKindId.Attacking) {
                return first.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1).AttackPoints.CompareTo(secondTroopsTypeInfo.GetLevelInfo<TroopsLevelInfo>(1).AttackPoints);
            }

            double firstUnitAverageDefenderPower = user.Troops.GetAverageDefenderPower(first);
            double secondUnitAverageDefenderPower = user.Troops.GetAverageDefenderPower(second);
            return firstUnitAverageDefenderPower.CompareTo(secondUnitAverageDefenderPower);
        }

        /// <summary>
        /// Score: recon types are always 1. Other types get a group base of 2, 4, 6 or 8 for
        /// infantry, armoured, artillery or aerospace, plus 1 if attacking. An attacking armoured
        /// type scores 5 and a defensive infantry type scores 2. Any other group, Robots included,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static int CalculatePower(SceneObjectType type) {
            int resultPower = 0;
            TroopsTypeInfo troopsInfo = type.TroopsInfo;
            if (troopsInfo.KindId == TroopsKindId.Recon) { return 1; }
            if (troopsInfo.KindId == TroopsKindId.Attacking) { resultPower += 1; }

            switch (troopsInfo.GroupId) {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    resultPower += 2;
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    resultPower += 4;
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    resultPower += 6;
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    resultPower += 8;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return resultPower;
        }

        /// <summary>
        /// Type name followed by the localized level text. When the user has no tech for the type,
        /// or its level is 0, the level part is empty and the result ends with the separating
        /// space.
        /// </summary>
        [NotNull]
        public static string GetTroopNameString(UserReadGuard user, SceneObjectType type) {
            SceneObject technology = GetTroopTech(user, type);
            int unitTechLevel = technology == null ? 0 : technology.Level;
            string level = unitTechLevel == 0 ? string.Empty : Localizer.Instance.Localize("forms-unitShop-level", unitTechLevel);
            return string.Format("{0} {1}", type.Name, level);
        }

        /// <summary>
        /// A mutant type is first resolved to its regular type, because upgrade technology ids are
        /// looked up by that id. Returns null when no technology is mapped; otherwise whatever the
        /// user's Technologies indexer yields for that id.
        /// </summary>
        [CanBeNull]
        public static SceneObject GetTroopTech(UserReadGuard user, SceneObjectType unitType) {
            SceneObjectType regularType = GetRegularTroopIfCurrentMuntant(unitType) ?? unitType;
            int technologyId;
            return !StaticData.Current.TroopsUpgradeTechnologiesIds.TryGetValue(regularType.Id, out technologyId) ? null : user.Technologies[technologyId];
        }

        /// <summary>
        /// Each required object overwrites the result, so only the last entry in RequiredObjects
        /// decides it. If that entry is not a technology the result is 0 even when an earlier one
        /// was. A type without SaleableInfo also gives 0.
        /// </summary>
        [CanBeNull]
        public static int GetReqieredTechForUnit([NotNull] SceneObjectType type) {
            SceneObjectType reqieredTech = null;
            if (type.SaleableInfo != null) {
                foreach (RequiredObject reqObj in type.SaleableInfo.RequiredObjects) {
                    reqieredTech = StaticData.Current.SceneObjectTypes.Where(sceneObjectType => sceneObjectType.Id == reqObj.TypeId)
                                             .FirstOrDefault(objectType => objectType.IsTechnology);
                }
            }
            return reqieredTech == null ? 0 : reqieredTech.Id;
        }

        /// <summary>
        /// Same resolution as GetTroopTech, but returns the static technology type rather than the
        /// user's instance, or null when no mapping exists.
        /// </summary>
        public static SceneObjectType GetTroopTechType(SceneObjectType unitType) {
            SceneObjectType regularType = GetRegularTroopIfCurrentMuntant(unitType);
            int typeId = regularType != null ? regularType.Id : unitType.Id;
            int technologyId;
            return !StaticData.Current.TroopsUpgradeTechnologiesIds.TryGetValue(typeId, out technologyId) ? null
                                                                                                           : StaticData.GetObjectType(technologyId);
        }

        /// <summary>
        /// Non-null only for mutant ids whose regular id differs; non-mutant types give null. The
        /// scene object id is treated directly as a TroopsTypeId.
        /// </summary>
        public static SceneObjectType GetRegularTroopIfCurrentMuntant(SceneObjectType unitType) {
            SceneObjectType newUnitType = null;
            TroopsTypeId unitTypeId = (TroopsTypeId) unitType.Id;
            if (!unitTypeId.IsMutant()) { return null; }
            TroopsTypeId regularUnitTypeId = unitTypeId.ToRegular();
            if (regularUnitTypeId != unitTypeId) { newUnitType = StaticData.GetObjectType((int) regularUnitTypeId); }
            return newUnitType;
        }

        /// <summary>
        /// Reverse mapping: null for mutants, otherwise the static type for ToMutant's id. Returns
        /// null when ToMutant leaves the id unchanged.
        /// </summary>
        public static SceneObjectType GetMuntantForCurrent(SceneObjectType unitType) {
            SceneObjectType newUnitType = null;
            TroopsTypeId unitTypeId = (TroopsTypeId) unitType.Id;
            if (unitTypeId.IsMutant()) { return null; }
            TroopsTypeId regularUnitTypeId = unitTypeId.ToMutant();
            if (regularUnitTypeId != unitTypeId) { newUnitType = StaticData.GetObjectType((int) regularUnitTypeId); }
            return newUnitType;
        }

        /// <summary>
        /// Unlike GetRegularTroopIfCurrentMuntant, a type that is neither mutant nor red is
        /// returned as itself. Mutant or red types map to their regular type, or to null if
        /// ToRegular leaves the id unchanged.
        /// </summary>
        public static SceneObjectType GetRegularUnit(SceneObjectType unitType) {
            SceneObjectType newUnitType = null;
            TroopsTypeId unitTypeId = (TroopsTypeId) unitType.Id;
            if (!unitTypeId.IsMutant() && !unitTypeId.IsRed()) { return unitType; }
            TroopsTypeId regularUnitTypeId = unitTypeId.ToRegular();
            if (regularUnitTypeId != unitTypeId) { newUnitType = StaticData.GetObjectType((int) regularUnitTypeId); }
            return newUnitType;
        }

        /// <summary>
        /// Id-only variant for mutants: null unless the id is a mutant with a different regular id.
        /// </summary>
        public static TroopsTypeId? GetRegularTroopIfCurrentMutant(TroopsTypeId unitType) {
            if (!unitType.IsMutant()) { return null; }
            TroopsTypeId regularUnitTypeId = unitType.ToRegular();
            return regularUnitTypeId == unitType ? (TroopsTypeId?) null : regularUnitTypeId;
        }

        /// <summary>
        /// Same as above, keyed on the red flag instead of the mutant flag.
        /// </summary>
        public static TroopsTypeId? GetRegularTroopIfCurrentRed(TroopsTypeId unitType) {
            if (!unitType.IsRed()) { return null; }
            TroopsTypeId regularUnitTypeId = unitType.ToRegular();
            return regularUnitTypeId == unitType ? (TroopsTypeId?) null : regularUnitTypeId;
        }

        /// <summary>
        /// Null when the type has no upgrade technology for this user.
        /// </summary>
        public static int? GetTroopTechLevel(UserReadGuard user, SceneObjectType unitType) {
            SceneObject technology = GetTroopTech(user, unitType);
            return technology == null ? null : (int?) technology.Level;
        }

        /// <summary>
        /// Both id variants of a group share one icon, and Robots has its own. Any other id falls
        /// back to the Infantry icon.
        /// </summary>
        public static TroopsGroupIconId GetTroopsGroupIconId(TroopsGroupId groupId) {
            switch (groupId) {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    return TroopsGroupIconId.Infantry;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    return TroopsGroupIconId.Armoured;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    return TroopsGroupIconId.Artillery;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    return TroopsGroupIconId.Aerospace;
                case TroopsGroupId.Robots:
                    return TroopsGroupIconId.Robots;

                default:
                    return TroopsGroupIconId.Infantry;
            }
        }

        /// <summary>
        /// Merges the troops payload of every unit into one new Troops, skipping units without a
        /// payload. Null input gives null, and an empty sequence gives an empty Troops.
        /// </summary>
        public static Troops UnitsToTroops(IEnumerable<global::Assets.Core.Model.Gameplay.Units.Unit> units) {
            if (units == null) { return null; }
            Troops result = new Troops();
            foreach (global::Assets.Core.Model.Gameplay.Units.Unit unit in units.Where(unit => unit.TroopsPayload != null)) { result.AddTroops(unit.TroopsPayload.Troops); }
            return result;
        }

        /// <summary>
        /// Formats the base time together with the time after this user's acceleration bonus. The
        /// sot argument is the troop type id.
        /// </summary>
        public static string GetTrainingTimeString(UserReadGuard user, int sot, long unitTainingTime, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own) {
            double fullTrainingTime = GetTrainingTimeWithBonuses(user, sot, unitTainingTime, troopsOwnerType);
            string trainingTimeString = GetTrainingTimeString(TimeSpan.FromSeconds(unitTainingTime), TimeSpan.FromSeconds(fullTrainingTime));
            return trainingTimeString;
        }

        /// <summary>
        /// The acceleration applies only to own troops, and only when TroopsAcceleration has an
        /// entry for the type id. Otherwise the base seconds come back unchanged. The accelerated
        /// duration arrives as ticks and is converted back to seconds.
        /// </summary>
        public static double GetTrainingTimeWithBonuses(UserReadGuard user, int sot, long unitTainingTime, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own) {
            double fullTrainingTime = unitTainingTime;
            double bonusTrainingTime;
            Dictionary<int, double> troopsAcceleration = user.ConstructionData.TroopsAcceleration;
            if (troopsOwnerType == TroopsOwnerType.Own && troopsAcceleration.TryGetValue(sot, out bonusTrainingTime)) {
                long fullTicksTrainingTime = ConstructionData.GetConstructionTicks3(TimeSpan.FromSeconds(unitTainingTime), bonusTrainingTime);
                fullTrainingTime = TimeSpan.FromTicks(fullTicksTrainingTime).TotalSeconds;
            }
            return fullTrainingTime;
        }

        /// <summary>
        /// Empty when the type has no base attack. Own troops show the bonus breakdown via
        /// GetString; other owners show the base value with generic bonus text, rounded to 0 or 2
        /// decimals.
        /// </summary>
        public static string GetAttackString(UserReadGuard user, SceneObjectType troopType, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own, bool round = false) {
            double pureAttackPower = user.Troops.GetPureAttackPower(troopType);
            double attackPower = user.Troops.GetAttackPower(troopType);
            if (pureAttackPower <= 0) { return string.Empty; }
            return troopsOwnerType != TroopsOwnerType.Own
                       ? string.Format("{0} + {1}", Math.Round(pureAttackPower, round ? 0 : 2), FormatHelper.DefaultTextBonus)
                       : GetString(pureAttackPower, attackPower, round);
        }

        /// <summary>
        /// Same pattern as GetAttackString, using average defender power.
        /// </summary>
        public static string GetDefenderString(UserReadGuard user, SceneObjectType troopType, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own, bool round = false) {
            double pureAverageDefenderPower = user.Troops.GetPureAverageDefenderPower(troopType);
            double averageDefenderPower = user.Troops.GetAverageDefenderPower(troopType);
            if (pureAverageDefenderPower <= 0) { return string.Empty; }
            return troopsOwnerType != TroopsOwnerType.Own
                       ? string.Format("{0} + {1}", Math.Round(pureAverageDefenderPower, round ? 0 : 2), FormatHelper.DefaultTextBonus)
                       : GetString(pureAverageDefenderPower, averageDefenderPower, round);
        }

        /// <summary>
        /// Same pattern as GetAttackString, using recon power.
        /// </summary>
        public static string GetReconString(UserReadGuard user, SceneObjectType troopType, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own, bool round = false) {
            double pureReconPower = user.Troops.GetPureReconPower(troopType);
            double reconPower = user.Troops.GetReconPower(troopType);
            if (pureReconPower <= 0) { return string.Empty; }
            return troopsOwnerType != TroopsOwnerType.Own
                       ? string.Format("{0} + {1}", Math.Round(pureReconPower, round ? 0 : 2), FormatHelper.DefaultTextBonus)
                       : GetString(pureReconPower, reconPower, round);
        }

        /// <summary>
        /// Power floored to an int, so 12.9 becomes 12. Own troops use bonus-adjusted values and
        /// other owners use pure values. The attacking case gives 0 for recon types or a type
        /// without troop info, and any kind not listed also gives 0.
        /// </summary>
        public static int GetPower(UserReadGuard user, SceneObjectType troopType, TroopsKindId kindId, TroopsOwnerType ownerType) {
            bool ownUnit = ownerType == TroopsOwnerType.Own;
            double power = 0;
            switch (kindId) {
                case TroopsKindId.Attacking:
                    if (troopType != null && troopType.TroopsInfo != null && troopType.TroopsInfo.KindId != TroopsKindId.Recon) {
                        power = ownUnit ? user.Troops.GetAttackPower(troopType) : user.Troops.GetPureAttackPower(troopType);
                    }
                    break;
                case TroopsKindId.Defensive:
                    power = ownUnit ? user.Troops.GetAverageDefenderPower(troopType) : user.Troops.GetPureAverageDefenderPower(troopType);
                    break;
                case TroopsKindId.Recon:
                    power = ownUnit ? user.Troops.GetReconPower(troopType) : user.Troops.GetPureReconPower(troopType);
                    break;
            }
            return (int) Math.Floor(power);
        }

        /// <summary>
        /// Shows only the base time when acceleration saved nothing or the base is not positive.
        /// Otherwise it shows "full (- saved)": a base of 100 s with a full time of 80 s shows 80 s
        /// with 20 s saved.
        /// </summary>
        [NotNull]
        private static string GetTrainingTimeString(TimeSpan baseTrainingTime, TimeSpan fullTrainingTime) {
            TimeSpan difference = baseTrainingTime - fullTrainingTime;
            if ((difference.TotalSeconds <= double.Epsilon) || (baseTrainingTime.TotalSeconds <= 0)) {
                return FormatHelper.GetDateTimeString(baseTrainingTime, DateFormatModes.Full, false, false, false, false);
            }
            return string.Format("{0} (- {1})", FormatHelper.GetDateTimeString(fullTrainingTime, DateFormatModes.Full, false, false, false, false),
                                 FormatHelper.GetDateTimeString(difference, DateFormatModes.Full, false, false, false, false));
        }

        /// <summary>
        /// Values within 0.0001 of each other print as the bonus value alone, with two decimals in
        /// invariant culture. Otherwise the output is "total (base sign diff)", with the sign
        /// placed before the absolute difference. Rounding to whole numbers is honoured only when
        /// the gap is at least 1: base 10.4 and bonus 12.6 give "13 (10 + 2)", while a gap of 0.5
        /// keeps two decimals.
        /// </summary>
        [NotNull]
        private static string GetString(double baseValue, double valueWithBonus, bool round) {
            double absDiff = Math.Abs(valueWithBonus - baseValue);
            if (absDiff < 1) { round = false; }
            int roundRate = round ? 0 : 2;
            double diff = Math.Round(valueWithBonus - baseValue, roundRate);
            return absDiff < 0.0001 ? Math.Round(valueWithBonus, 2).ToString(CultureInfo.InvariantCulture)
                                    : string.Format("{0} ({1} {3} {2})", Math.Round(valueWithBonus, roundRate), Math.Round(baseValue, roundRate),
                                                    Math.Abs(diff), diff > 0 ? "+" : "-");
        }

        /// <summary>
        /// Null when there is no quest requirement or exactly one unit is required. Otherwise this
        /// is the first factory order for the quest's troop type, or null if none is queued.
        /// </summary>
        [CanBeNull]
        public static TroopsOrder GetRequiredOrder(UserReadGuard user, QuestCompletionByTroops completionByTroops) {
            return completionByTroops == null || (completionByTroops.CountRequired == 1)
                       ? null
                       : user.Troops.Factory.Orders.FirstOrDefault(troop => troop.TypeId == (int) completionByTroops.TroopsTypeId);
        }

        /// <summary>
        /// For own troops a positive bonus shows "total (base + bonus)", otherwise just the base.
        /// For other owners the base value fills both slots, followed by the generic bonus text.
        /// </summary>
        public static string GetCapacityString(UserReadGuard user, SceneObjectType troopType, TroopsOwnerType ownerType) {
            double pureCapacity = Math.Round(user.Troops.GetPureResourcesCapacity(troopType), 2);
            double capacity = Math.Round(user.Troops.GetResourcesCapacity(troopType), 2);
            if (ownerType == TroopsOwnerType.Own) {
                double diff = Math.Round(capacity - pureCapacity, 2);
                return diff <= 0 ? pureCapacity.ToString(CultureInfo.InvariantCulture) : string.Format("{0} ({1} + {2})", capacity, pureCapacity, diff);
            }
            return string.Format("{0} ({1} + {2})", pureCapacity, pureCapacity, FormatHelper.DefaultTextBonus);
        }

        /// <summary>
        /// Other owners use the pure speed for both values. The robot flag is also set when
        /// BuildingInfo or TroopsInfo is null; GetParamterString uses it only for foreign owners.
        /// </summary>
        public static string GetSpeedString(UserReadGuard user, SceneObjectType troopType, TroopsOwnerType ownerType) {
            double pureSpeed = Math.Round(user.Troops.GetPureSpeed(troopType), 2);
            double speed = ownerType == TroopsOwnerType.Own ? Math.Round(user.Troops.GetSpeed(troopType, false), 2) : pureSpeed;
            bool isRobot = troopType.BuildingInfo == null || troopType.TroopsInfo == null || troopType.TroopsInfo.GroupId == TroopsGroupId.Robots;
            return string.Format("{0} {1}", GetParamterString(speed, pureSpeed, false, ownerType, isRobot), Localizer.Instance.Localize("forms-unitInfo-speedKmHour"));
        }

        /// <summary>
        /// Only the money component of consumption is used, as an absolute value. The own value is
        /// computed for a single unit of the type. Reverse mode is passed so that a lower
        /// bonus-adjusted cost is shown as a reduction.
        /// </summary>
        public static string GetConsumptionString(UserReadGuard user, SceneObjectType troopType, TroopsOwnerType ownerType) {
            double pureConsumptionHourlyBase = Math.Abs(user.Troops.GetPureConsumption(troopType).Money);
            double consumptionHourlyBase = Math.Round(Math.Abs(NEventBase.CalculateTroopsResources(user, new Troops(troopType.Id, 1L)).Money), 2);
            bool isRobot = troopType.BuildingInfo == null || troopType.TroopsInfo == null || troopType.TroopsInfo.GroupId == TroopsGroupId.Robots;
            return string.Format("{0} {1}", ownerType != TroopsOwnerType.Own
                                                ? pureConsumptionHourlyBase.ToString(CultureInfo.InvariantCulture)
                                                : GetParamterString(consumptionHourlyBase, pureConsumptionHourlyBase, true, ownerType, isRobot),
                                 Localizer.Instance.Localize("forms-unitInfo-meatPerHour"));
        }

        /// <summary>
        /// Foreign owners see the full value alone for robots, or the base value plus generic bonus
        /// text. Other owners get "full (base + gain)", or in reverse mode "full (base - saving)":
        /// full 8 with base 10 reversed gives "8 (10 - 2)". Equal values print the base alone.
        /// </summary>
        [NotNull]
        public static string GetParamterString(double fullValue, double baseValue, bool reverse, TroopsOwnerType ownerType, bool isRobot) {
            if (ownerType == TroopsOwnerType.Foreign) {
                return isRobot ? string.Format("{0}", fullValue) : string.Format("{0} + {1}", baseValue, FormatHelper.DefaultTextBonus);
            }
            if (!reverse) {
                return Math.Abs(fullValue - baseValue) > double.Epsilon ? string.Format("{0} ({1} + {2})", fullValue, baseValue, Math.Round(fullValue - baseValue, 2))
                                                                        : string.Format("{0}", baseValue);
            }
            return Math.Abs(baseValue - fullValue) > double.Epsilon ? string.Format("{0} ({1} - {2})", fullValue, baseValue, Math.Round(baseValue - fullValue, 2))
                                                                    : string.Format("{0}", baseValue);
        }

        /// <summary>
        /// Blends 80 % linear and 20 % logarithmic position. For initValue 100 with maxValue 1000
        /// this gives 0.08 + (2/3)(0.2) ≈ 0.213, and initValue equal to maxValue gives 1. An
        /// initValue of 0 makes Log10 negative infinity, and so the result as well.
        /// </summary>
        public static double GetProgressValue(double initValue, double maxValue) {
            double log10Max = Math.Log10(maxValue);
            return (initValue / maxValue * 0.8) + (Math.Log10(initValue) / log10Max * (1 - 0.8));
        }

        /// <summary>
        /// Only the first healing entry is consulted. The result is null when there are no entries,
        /// no construction info, or no finish time.
        /// </summary>
        [CanBeNull]
        public static DateTime? GetHealingTimeFinish(UserReadGuard user) {
            if (user.Troops.Healing.IsNullOrEmpty()) { return null; }
            TroopsHealing troopHealing = user.Troops.Healing.First();
            if ((troopHealing.ConstructionInfo == null) || (!troopHealing.ConstructionInfo.ConstructionFinishTime.HasValue)) { return null; }
            return troopHealing.ConstructionInfo.ConstructionFinishTime.Value;
        }

        /// <summary>
        /// Progress of the first healing entry, or 0 when it is missing or has no progress value.
        /// </summary>
        public static int GetHealingProgress(UserReadGuard user) {
            if (user.Troops.Healing.IsNullOrEmpty()) { return 0; }
            TroopsHealing troopHealing = user.Troops.Healing.First();
            if ((troopHealing.ConstructionInfo == null) || (!troopHealing.ConstructionInfo.Progress.HasValue)) { return 0; }
            return troopHealing.ConstructionInfo.Progress.Value;
        }

        /// <summary>
        /// True exactly when the first healing entry has construction info with a progress value,
        /// the same condition GetHealingProgress reads.
        /// </summary>
        public static bool IsHealing(UserReadGuard user) {
            if (user.Troops.Healing.IsNullOrEmpty()) { return false; }
            TroopsHealing troopHealing = user.Troops.Healing.First();
            return (troopHealing.ConstructionInfo != null) && troopHealing.ConstructionInfo.Progress.HasValue;
        }

        #endregion static

        /// <summary>
        /// Icon identifiers for troop groups; GetTroopsGroupIconId never returns Bugs.
        /// </summary>
        public enum TroopsGroupIconId {
            Infantry,
            Artillery,
            Armoured,
            Aerospace,
            Robots,
            Bugs
        }
    }
}
