/*
 * Builds the list of bonus rows that one level of a scene object's building grants, for display
 * and comparison. The constructor looks up that level's BuildingLevelInfo, and GetBonusList lazily
 * yields one SingleBuildingBonus per field that is set, in a fixed order of checks. The result is
 * then sorted by bonus type code. The query members read that list, and TryAddZeroBonuses appends
 * empty rows for requested types not yet present. Some rows also depend on global feature flags in
 * AppModel.Settings, so the same level info can give different lists when those flags change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Views.Base.Common.Misc;

using UnityEngine;

namespace Assets.Core.Model.Gameplay.Common
{
    public class BuildingBonuses
    {
        /// <summary>
        /// Factor passed to Resources.Scale on the copy of the mining acceleration in
        /// GetMiningAccelerationBonus.
        /// </summary>
        private const int Percentage = 100;

        /// <summary>
        /// Starts as an empty list, so an early return from the constructor leaves an empty,
        /// non-null list; the field is readonly but the list itself is still appended to by
        /// TryAddZeroBonuses.
        /// </summary>
        public readonly List<SingleBuildingBonus> BonusesList = new List<SingleBuildingBonus>();

        /// <summary>
        /// Level and the two flags below keep their defaults (0 and false) when the constructor
        /// returns early.
        /// </summary>
        public readonly int Level;
        public readonly bool IsCurrentLevel;
        public readonly bool IsMaxLevel;

        /// <summary>
        /// Returns early, leaving an empty list, when the object, its type, its building info or
        /// the level info for the requested level is null.
        /// </summary>
        public BuildingBonuses(SceneObject so, int level)
        {
            if (so == null || so.Type == null || so.Type.BuildingInfo == null)
            {
                return;
            }

            var sot = so.Type;
            var levelInfo = sot.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(level);
            if (levelInfo == null)
            {
                return;
            }

            this.Level = level;
            // The flags compare the requested level with the object's current and maximum level,
            // so a caller can build one instance per level and mark which one is current or last.
            this.IsCurrentLevel = so.Level == level;
            this.IsMaxLevel = so.MaxLevel == level;

            // OrderBy is a stable sort, so the two FreeLossesResurrection rows, which share a type
            // code, keep the order GetBonusList yields them in.
            this.BonusesList = GetBonusList(levelInfo, sot.Id, level).OrderBy(b => b.BonusType).ToList();
        }

        public bool HasBonus
        {
            get
            {
                // True when at least one row has values or a Resources object, even an empty one.
                return !this.BonusesList.IsNullOrEmpty() && this.BonusesList.Any(b => b.HasBonus);
            }
        }

        public bool IsEmpty
        {
            get
            {
                // True when the list is empty or every row either has no bonus or has no values
                // and empty resources; a list holding only empty Resources rows is both HasBonus
                // and IsEmpty.
                return this.BonusesList.IsNullOrEmpty() || this.BonusesList.All(b => !b.HasBonus || b.IsEmpty);
            }
        }

        public bool HasExtraBonus
        {
            get
            {
                return this.HasBonus && this.BonusesList.Any(b => b.IsExtraBonus);
            }
        }

        public bool HasBonusType(int bonusType)
        {
            // Relies on IsTypeOf, which also requires the row to have a bonus, so a row of that
            // type with no values or resources does not count.
            return this.HasBonus && this.BonusesList.Any(b => b.IsTypeOf(bonusType));
        }

        /// <summary>
        /// An overload, not an override of object.Equals, so it is not used by hashing or by
        /// collections; it is true only when both lists are non-empty, equally long and equal
        /// position by position.
        /// </summary>
        public bool Equals(BuildingBonuses bonuses)
        {
            return bonuses != null && this.CompareBonusesLists(bonuses.BonusesList);
        }

        public IEnumerable<int> GetNonResourcesBonusTypes()
        {
            // Lazily filters by type only, so rows without a bonus are included too; both resource
            // types and the local storage type are left out.
            return this.BonusesList.Where(b => !b.IsResourcesType && !b.IsResourcesStorageType).Select(b => b.BonusType);
        }

        /// <summary>
        /// Returns false only for a null or empty input; otherwise true, even if nothing was added.
        /// New rows go on the end and are not re-sorted. A non-resource row added here has no
        /// values, so HasBonusType stays false for it and a second call appends that type again.
        /// </summary>
        public bool TryAddZeroBonuses(List<int> bonusTypes)
        {
            if (bonusTypes.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var type in bonusTypes)
            {
                if (this.HasBonusType(type))
                {
                    continue;
                }

                var bonus = SingleBuildingBonus.GetEmptyBuildingBonus(type);
                if (bonus == null)
                {
                    continue;
                }

                this.BonusesList.Add(bonus);
            }

            return true;
        }

        public int? GetFirstResourceBonusType()
        {
            if (!this.HasBonus)
            {
                return null;
            }

            // Picks the first matching row in list order, which after sorting is the lowest
            // resource type code, unless rows were appended by TryAddZeroBonuses; the row found
            // need not have a bonus of its own.
            var resBonus = this.BonusesList.FirstOrDefault(b => b.IsResourcesType || b.IsResourcesStorageType);
            return resBonus == null ? (int?)null : resBonus.BonusType;
        }

        private bool CompareBonusesLists(List<SingleBuildingBonus> bonusesListToCompare)
        {
            var currentListIsEmpty = this.BonusesList.IsNullOrEmpty();
            var comparingListIsEmpty = bonusesListToCompare.IsNullOrEmpty();

            // One list empty and the other not means unequal.
            if (currentListIsEmpty != comparingListIsEmpty)
            {
                return false;
            }

            if (currentListIsEmpty || this.BonusesList.Count != bonusesListToCompare.Count)
            {
                return false;
            }

            // The indexed Where compares element i with element i of the other list, so the same
            // rows in a different order count as unequal.
            return !this.BonusesList.Where((t, i) => !t.Equals(bonusesListToCompare[i])).Any();
        }
        
        private static SingleBuildingBonus GetMiningAccelerationBonus(Resources miningAcceleration)
        {
            if(miningAcceleration == null)
            {
                return null;
            }

            // Scaling is applied to the clone rather than to the level info's own
            // MiningAcceleration object.
            var miningAccelerationCopy = miningAcceleration.Clone();
            miningAccelerationCopy.Scale(Percentage);

            // ALWAYS show. Even if 0.
            return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceMiningAcceleration, miningAccelerationCopy, true);
        }

        /// <summary>
        /// True when the defence percent is above zero and there is no attack percent above zero or
        /// the two differ; e.g. defence 10 and attack 10 gives false, defence 10 and attack 5 gives
        /// true.
        /// </summary>
        private static bool HasDefResurectionBonus(BuildingLevelInfo levelInfo)
        {
            var defResBonus = levelInfo.FreeLossesResurrectionPercentDefence;
            var offResBonus = levelInfo.FreeLossesResurrectionPercentAttack;

            if (!defResBonus.HasValue || !MathHelper.IsGreaterThanZero(defResBonus.Value))
            {
                return false;
            }

            return !offResBonus.HasValue || !MathHelper.IsGreaterThanZero(offResBonus.Value) || MathHelper.IsGreaterThanZero(Math.Abs(offResBonus.Value - defResBonus.Value));
        }

        /// <summary>
        /// Iterator, so nothing runs until the constructor enumerates it; each check is independent
        /// and can add at most one row, apart from the two resurrection checks.
        /// </summary>
        private static IEnumerable<SingleBuildingBonus> GetBonusList(BuildingLevelInfo levelInfo, int sotId, int level)
        {
            if (levelInfo == null)
            {
                yield break;
            }

            // Abs lets a negative percent yield a row too; the value is rounded to an int, e.g.
            // -12.6 becomes -13.
            if (MathHelper.IsGreaterThanZero(Math.Abs(levelInfo.ConsumptionBonusPercent)))
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ConsumptionBonusPercent, Mathf.RoundToInt((float)levelInfo.ConsumptionBonusPercent));
            }

            if (levelInfo.BuildingAcceleration.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.BuildingAcceleration, levelInfo.BuildingAcceleration.Value);
            }

            if (levelInfo.CaravanQuantity.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.CaravanQuantity, levelInfo.CaravanQuantity.Value);
            }

            if (levelInfo.CaravanCapacityPercent.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.CaravanCapacityPercent, levelInfo.CaravanCapacityPercent.Value);
            }

            if (levelInfo.CaravanSpeed.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.CaravanSpeed, levelInfo.CaravanSpeed.Value);
            }

            if (levelInfo.DefenceBonusPoints.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.DefenceBonusPoints, levelInfo.DefenceBonusPoints.Value);
            }

            // Needs both the attack percent and the power limit, and shows the power limit, not
            // the percent.
            if (levelInfo.FreeLossesResurrectionPercentAttack.HasValue && levelInfo.FreeLossesPowerLimit.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.FreeLossesResurrection, levelInfo.FreeLossesPowerLimit.Value);
            }
            // A second FreeLossesResurrection row carrying the defence percent; see
            // HasDefResurectionBonus for when it appears.
            if (HasDefResurectionBonus(levelInfo))
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.FreeLossesResurrection, levelInfo.FreeLossesResurrectionPercentDefence.Value);
            }

            if (levelInfo.DefenceIntelligencePoints.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.DefenceIntelligencePoints, levelInfo.DefenceIntelligencePoints.Value);
            }
            if (levelInfo.NumberOfAllies.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.NumberOfAllies, levelInfo.NumberOfAllies.Value);
            }
            if (levelInfo.MineRadarRadius.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.MineRadarRadius, levelInfo.MineRadarRadius.Value);
            }
            if (levelInfo.MaxHideTroopsPower.HasValue)
            {
                // The cast picks the double constructor, so the value is formatted as an
                // invariant-culture double string.
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.MaxHideTroopsPower, (double)levelInfo.MaxHideTroopsPower.Value);
            }
            if (levelInfo.ResearchAcceleration.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResearchAcceleration, levelInfo.ResearchAcceleration.Value);
            }
            if (!levelInfo.TroopsAcceleration.IsNullOrEmpty() && levelInfo.TroopsQueueHoursLimit.IsNullOrEmpty())
            {
                // It seems that incoming data is right only for infantry, when other group of companies are accelerated
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsAcceleration, levelInfo.TroopsAcceleration.First().Value);
            }

            if (!levelInfo.TroopsQueueHoursLimit.IsNullOrEmpty())
            {
                // Uses the value of the dictionary's first entry as hours, e.g. 2.5 becomes 2
                // hours 30 minutes before short formatting.
                var time = TimeSpan.FromHours(levelInfo.TroopsQueueHoursLimit.First().Value);
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsQueueHoursLimit, FormatHelper.GetDateTimeString(time, DateFormatModes.Short, false, true, false, false));
            }

            if (levelInfo.Resources != null && !levelInfo.Resources.IsEmpty())
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceProduction, levelInfo.Resources);
            }

            // Added whenever the object is present, even if all amounts are zero, unlike the
            // production resources check above.
            if (levelInfo.MiningAcceleration != null)
            {
                yield return GetMiningAccelerationBonus(levelInfo.MiningAcceleration);
            }

            // Protection and both storage limits are yielded whenever non-null, even if their
            // amounts are empty.
            if (levelInfo.ProtectedResources != null)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceProtection, levelInfo.ProtectedResources);
            }

            if (levelInfo.StorageLimit != null)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceStorageLimit, levelInfo.StorageLimit);
            }

            if (levelInfo.LocalStorageLimit != null)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceLocalStorageLimit, levelInfo.LocalStorageLimit);
            }

            if (!levelInfo.TroopsAttackBonus.IsNullOrEmpty())
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsAttackBonus, levelInfo.TroopsAttackBonus.First().Value);
            }

            // Both alliance help rows appear only while the global AllianceHelp feature is on.
            if (AppModel.Settings.Features.AllianceHelp.Enabled)
            {
                if (levelInfo.AllianceHelpMaxConstructionBoostSeconds > 0)
                {
                    yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.AllianceHelpMaxConstructionBoostSeconds, GetAllianceHelpMaxConstructionBoost(levelInfo));
                }

                if (levelInfo.AllianceHelpMaxMembersAbleToRespond > 0)
                {
                    yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.AllianceHelpMaxMembersAbleToRespond, levelInfo.AllianceHelpMaxMembersAbleToRespond);
                }
            }

            if (levelInfo.GemCraftLevelLimit.HasValue)
            {
                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.GemCraftLevelLimit, levelInfo.GemCraftLevelLimit.Value);
            }

            // Only building type 110 gets this row; the settings array is indexed by level minus
            // one, so level 1 reads element 0 and levels past the array's length yield nothing.
            if (sotId == 110 && AppModel.Settings.Features.ExternalSlots.BuildingsEnabled)
            {
                var maxScrews = AppModel.Settings.Features.ExternalSlots.BuildingsSettings.MaxScrewsByCommandCenterLevel;
                var levelIndex = level - 1;
                if (!maxScrews.IsNullOrEmpty() && maxScrews.Length > levelIndex)
                {
                    yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ScrewsStorage, maxScrews[levelIndex]);
                }
            }

            // Only building types 112, 114, 116 and 118 map to a troop group, so every other type
            // gets no queue row.
            var regularUnitGroup = GetRegularTroopsGroupId(sotId);
            if (regularUnitGroup.HasValue)
            {
                var limits = levelInfo.TroopsQueueCountLimit;
                if (!limits.IsNullOrEmpty())
                {
                    long regularUnitLimit;
                    // Type 112 pairs its group's queue count limit with the limit stored under key
                    // 1 and yields when either is positive; both keys must exist.
                    if (sotId == 112)
                    {
                        long additionalUnitLimit;
                        if (limits.TryGetValue((int)regularUnitGroup.Value, out regularUnitLimit)
                            && limits.TryGetValue(1, out additionalUnitLimit))
                        {
                            if (additionalUnitLimit > 0 || regularUnitLimit > 0)
                            {
                                yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsQueueCountLimit, new[] { regularUnitLimit.ToString(), additionalUnitLimit.ToString() });
                            }
                        }
                    }
                    else
                    {
                        // The other groups pair the group's queue count limit with its order size
                        // limit, and yield whenever both keys exist, whatever their values.
                        long sizeLimitValue;
                        if (!levelInfo.TroopsOrderSizeLimit.IsNullOrEmpty()
                            && limits.TryGetValue((int)regularUnitGroup.Value, out regularUnitLimit)
                            && levelInfo.TroopsOrderSizeLimit.TryGetValue((int)regularUnitGroup.Value, out sizeLimitValue))
                        {
                            yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsOrderSizeLimit, new[] { regularUnitLimit.ToString(), sizeLimitValue.ToString() });
                        }
                    }
                }
            }
        }

        private static string GetAllianceHelpMaxConstructionBoost(BuildingLevelInfo levelInfo)
        {
            // Total time is per-member seconds times the member count, e.g. 60 seconds times 10
            // members gives 600 seconds, formatted as full text.
            var approvedAmount = levelInfo.AllianceHelpMaxConstructionBoostSeconds * levelInfo.AllianceHelpMaxMembersAbleToRespond;
            return FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(approvedAmount), DateFormatModes.Full, false, false, false, false);
        }

        private static TroopsGroupId? GetRegularTroopsGroupId(int buildingType)
        {
            // Maps a building type code to the troop group whose queue limits it shows; unknown
            // codes give null.
            switch (buildingType)
            {
                case 112:
                    return TroopsGroupId.Infantry;
                case 116:
                    return TroopsGroupId.Artillery;
                case 114:
                    return TroopsGroupId.Armoured;
                case 118:
                    return TroopsGroupId.Aerospace;
            }

            return null;
        }
    }
}
