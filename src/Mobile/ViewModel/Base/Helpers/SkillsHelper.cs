/*
 * Computes skill availability and the strings shown in skill popups: current and next-level bonus
 * labels and values, upgrade time, extra descriptions and icon index. Most text methods localize a
 * key chosen by the skill's effect type, round values to three decimals, and return an empty
 * string when there is nothing to show. StartSkillLevelWithBonus finds the first level with a
 * positive effect value. The location-limit and extra-robbery effects use it to hide bonuses
 * before that level and to word their next-level text around it.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.ViewModel.Common.Misc;
using System.Linq;
using System;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    static class SkillsHelper
    {
        /// <summary>
        /// A skill is available when it is below max level, where max is the number of level infos
        /// and a missing skill counts as level 0. It must also have either no requirement list or
        /// at least one met requirement, because Any means one prerequisite is enough. An empty but
        /// non-null list makes Any false. For example, with 3 level infos and a skill at level 3
        /// the result is false.
        /// </summary>
        public static bool IsAvailable(UserReadGuard user, SkillType type, Skill skill)
        {
            var maxLevel = type.LevelInfos.Length;
            var level = skill == null ? 0 : skill.ConstructionInfo.Level;
            return
                maxLevel != level
                && ((type.RequiredSkills == null)
                || type.RequiredSkills.Any(requiredSkill => CheckRequired(requiredSkill, user)));
        }

        public static bool CheckRequired(RequiredSkill requiredSkill, UserReadGuard user)
        {
            // A null entry means the user has not learned that skill, so the requirement fails.
            // Otherwise the level must meet or exceed the required level.
            var skill = user.Skills[requiredSkill.SkillTypeId];
            return (skill != null && (skill.ConstructionInfo.Level >= requiredSkill.RequiredLevel));
        }

        public static string GetNextLevelBonusText(SkillType skillType, int currLevel, bool isEchelon)
        {
            // Nothing is shown without a skill type, at the last level, or for echelons.
            if (skillType == null
                || currLevel == skillType.LevelsCount
                || isEchelon)
            {
                return string.Empty;
            }

            string requiredKeyParam = string.Empty;
            bool isCurrLevelPositive = (currLevel > 0);

            switch (skillType.EffectTypeId)
            {
                case SkillEffectTypeId.OccupiedLocationsLimit:
                case SkillEffectTypeId.AdditionalRobberyCount:
                    // These two effects name the first bonus-bearing level and its value, not
                    // currLevel + 1. For example, with effect values 0, 0, 1 the text is formatted
                    // with level 3 and value 1.
                    var startLevel = StartSkillLevelWithBonus(skillType);
                    var levelInfo = skillType.GetLevelInfo(startLevel);
                    if (levelInfo == null)
                    {
                        return string.Empty;
                    }

                    var nextLevelBonusText = Localizer.Instance.Localize(skillType.EffectTypeId == SkillEffectTypeId.OccupiedLocationsLimit
                        ? "popup-skillInfo-occupiedLocationLimit-afterUpgradingToLevel-additionalLocations"
                        : "popup-skillInfo-robbery-afterUpgradingToLevel-additionalRobbery");
                    return string.Format(
                            nextLevelBonusText,
                            startLevel,
                            Math.Round(levelInfo.EffectValue, 3));
                    
                case SkillEffectTypeId.TroopsMovementSpeed:
                case SkillEffectTypeId.TechnologyResearchSpeed:
                case SkillEffectTypeId.CyborgsCount:
                case SkillEffectTypeId.BuildingRepairSpeed:
                case SkillEffectTypeId.BattleExperience:
                    // The key choice depends only on whether any level has been learned yet.
                    requiredKeyParam = !isCurrLevelPositive ? "popup-skillInfo-firstBonus" : "popup-skillInfo-nextBonus";
                    break;
                case SkillEffectTypeId.TroopsTrainingSpeed:
                case SkillEffectTypeId.TroopsResourcesConsumtion:
                case SkillEffectTypeId.MutationCost:
                    requiredKeyParam = !isCurrLevelPositive ? "popup-skillInfo-firstDecreasingBonus" : "popup-skillInfo-nextDecreasingBonus";
                    break;
            }

            // Effect types without a case leave the key empty, and that empty key is still passed
            // to Localize.
            return Localizer.Instance.Localize(requiredKeyParam);
        }

        public static string GetNextLevelBonusValue(SkillType skillType, int currLevel)
        {
            // Returns empty when the first positive-effect level equals LevelsCount, whatever
            // currLevel is.
            if (StartSkillLevelWithBonus(skillType) == skillType.LevelsCount)
                return string.Empty;

            var curr = skillType.GetLevelInfo(currLevel + 1);
            // Hides the value when the next level is missing or its effect is zero.
            if (curr == null || Math.Abs(curr.EffectValue) < double.Epsilon)
            {
                return string.Empty;
            }

            // Reuses the percent key from global missions, with the value rounded to three
            // decimals, so 0.12345 becomes 0.123.
            var nextLevelTotalBonusText = Localizer.Instance.Localize(
                "forms-GlobalMission-totalCollectedBonusPercent",
                new object[] {Math.Round(curr.EffectValue, 3)});

            return nextLevelTotalBonusText;
        }

        public static string GetCurrentBonusText(SkillType skillType, int currLevel, bool isEchelon)
        {
            // Level 0 means nothing has been learned, so there is no current bonus.
            if (skillType == null
                || currLevel == 0 ||
                isEchelon)
            {
                return string.Empty;
            }

            var curr = skillType.GetLevelInfo(currLevel);
            if (curr == null)
                return string.Empty;

            var currValue = Math.Round(curr.EffectValue, 3);

            string requiredKeyParam = string.Empty;

            switch (skillType.EffectTypeId)
            {
                case SkillEffectTypeId.OccupiedLocationsLimit:
                    // The bonus stays hidden until the first level whose effect is positive.
                    return currLevel < StartSkillLevelWithBonus(skillType)
                        ? string.Empty
                        : Localizer.Instance.Localize("popup-skillInfo-occupiedLocationLimit-currentBonus-additionalLocations",
                            new object[] {currValue});
                case SkillEffectTypeId.AdditionalRobberyCount:
                    return currLevel < StartSkillLevelWithBonus(skillType)
                        ? string.Empty
                        : Localizer.Instance.Localize("popup-skillInfo-robbery-currentBonus-additionalRobbery",
                            new object[] {currValue});
                case SkillEffectTypeId.TroopsMovementSpeed:
                case SkillEffectTypeId.TechnologyResearchSpeed:
                case SkillEffectTypeId.CyborgsCount:
                case SkillEffectTypeId.BuildingRepairSpeed:
                case SkillEffectTypeId.BattleExperience:
                    requiredKeyParam = "popup-skillInfo-currentBonus";
                    break;
                case SkillEffectTypeId.TroopsTrainingSpeed:
                case SkillEffectTypeId.TroopsResourcesConsumtion:
                case SkillEffectTypeId.MutationCost:
                    requiredKeyParam = "popup-skillInfo-currentDecreasingBonus";
                    break;
                default:
                    break;
            }

            // The default case leaves the key empty, and that empty key is still passed to
            // Localize.
            return Localizer.Instance.Localize(requiredKeyParam);
        }

        public static string GetCurrentBonusValue(SkillType skillType, int currLevel)
        {
            string requiredKeyParam;

            switch (skillType.EffectTypeId)
            {
                // These two effects put their value inside the text itself, so no separate value
                // is returned.
                case SkillEffectTypeId.OccupiedLocationsLimit:
                case SkillEffectTypeId.AdditionalRobberyCount:
                    return string.Empty;
                default:
                    var curr = skillType.GetLevelInfo(currLevel);
                    if (curr == null || Math.Abs(curr.EffectValue) < double.Epsilon)
                    {
                        return string.Empty;
                    }
                    requiredKeyParam = Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonusPercent",
                        new object[] { Math.Round(curr.EffectValue, 3) });
                    break;
            }

            return requiredKeyParam;
        }

        /// <summary>
        /// Scans levels from 1 to the number of level infos through GetLevelInfo. It returns 0 when
        /// no level has a positive effect. For example, effect values 0, 0, 2 give 3.
        /// </summary>
        private static int StartSkillLevelWithBonus(SkillType skillType)
        {
            if (skillType == null || skillType.LevelInfos == null)
                return 0;
            for (var i = 1; i <= skillType.LevelInfos.Length; i++)
            {
                var levelInfo = skillType.GetLevelInfo(i);
                if (levelInfo != null && levelInfo.EffectValue > 0)
                    return i;
            }
            return 0;
        }

        public static string GetUpgradeTime(Skill skill, SkillType skillType, int currLevel)
        {
            // ReferenceEquals tests for a null reference without going through any == overload on
            // Skill.
            var hasSkill = !ReferenceEquals(skill, null);
            if (skillType == null || (hasSkill && skill.IsMaxLevel))
                return string.Empty;

            // A skill counts as upgrading only when construction is in progress and a remaining
            // time is known.
            var isUpgrading = hasSkill && skill.ConstructionInfo.IsInProgress && skill.ConstructionInfo.LeftTime != null;
            var curr = skillType.GetLevelInfo(currLevel + 1);
            if (curr == null)
                return string.Empty;

            // Shows the time left during an upgrade, and otherwise the full improvement time of
            // the next level.
            var time = isUpgrading ? skill.ConstructionInfo.LeftTime.Value : TimeSpan.FromSeconds(curr.ImprovementSeconds);
            return FormatHelper.GetDateTimeString(time, DateFormatModes.Short, false, false, false, false);
        }


        public static string GetAdditionalDescription(SkillType skillType, int level)
        {
            switch (skillType.EffectTypeId) {
                case SkillEffectTypeId.AdditionalRobberyCount:
                    // The extra robbery description appears only from the first bonus-bearing
                    // level on.
                    return level < StartSkillLevelWithBonus(skillType) 
                        ? string.Empty 
                        : Localizer.Instance.Localize("popup-skillInfoPopup-additionalRobberyCount-additionalDescription");
                default:
                    return string.Empty;
            }
        }

        public static int GetSkillIconIndex(SkillType type)
        {
            int iconId;
            // A numeric UnityIcon is preferred and IconUrl is the fallback. If both fail to parse,
            // TryParse leaves 0, so the icon index is 0.
            if(int.TryParse(type.UnityIcon, out iconId))
                return iconId;

            int.TryParse(type.IconUrl, out iconId);

            return iconId;
        }
    }
}
