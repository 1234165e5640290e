/*
 * Static helpers that turn the static wisdom tree and a user's wisdom progress into display data.
 * They build localized bonus names and signed percent strings. They find the user's last active
 * level and how it maps to a row index, and pick each skill's ResearchState. They also report
 * whether a prerequisite level or a new skill is pending. Most methods read
 * StaticData.Current.WisdomSkillsData afresh. They compare level keys directly, not positions,
 * except GetUserWisdomLevelIndex and GetEmptyLevelsIndent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo.Wisdom
{
    public static class WisdomHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// WisdomItemContext stores this as an int and casts it back, so reordering members changes
        /// those stored values (Locked 0 through Active 3).
        /// </summary>
        public enum ResearchState
        {
            Locked,
            NotResearched,
            Researched,
            Active
        }

        /// <summary>
        /// Maps each bonus type to its localization key; GetWisdomBonusName appends "-multiline" to
        /// get the multi-line variant.
        /// </summary>
        private static readonly Dictionary<int, string> BonusTypeStringKeys = new Dictionary<int, string>
        {
            { (int) WisdomSkillBonusType.ConstructionAcceleration, "forms-userInfo-masteries-bonusType-constructionAcceleration"},
            { (int) WisdomSkillBonusType.ResearchAcceleration, "forms-userInfo-masteries-bonusType-researchAcceleration"},
            { (int) WisdomSkillBonusType.InfantryAttackBonus, "forms-userInfo-masteries-bonusType-infantryAttackBonus"},
            { (int) WisdomSkillBonusType.InfantryDefenceBonus, "forms-userInfo-masteries-bonusType-infantryDefenceBonus"},
            { (int) WisdomSkillBonusType.ArmoredAttackBonus, "forms-userInfo-masteries-bonusType-armoredAttackBonus"},
            { (int) WisdomSkillBonusType.ArmoredDefenceBonus, "forms-userInfo-masteries-bonusType-armoredDefenceBonus"},
            { (int) WisdomSkillBonusType.ArtileryAttackBonus, "forms-userInfo-masteries-bonusType-artileryAttackBonus"},
            { (int) WisdomSkillBonusType.ArtileryDefenceBonus, "forms-userInfo-masteries-bonusType-artileryDefenceBonus"},
            { (int) WisdomSkillBonusType.AirAttackBonus, "forms-userInfo-masteries-bonusType-airAttackBonus"},
            { (int) WisdomSkillBonusType.AirDefenceBonus, "forms-userInfo-masteries-bonusType-airDefenceBonus"},
            { (int) WisdomSkillBonusType.AllTroopsAttackBonus, "forms-userInfo-masteries-bonusType-allTroopsAttackBonus"},
            { (int) WisdomSkillBonusType.AllTroopsDefenceBonus, "forms-userInfo-masteries-bonusType-allTroopsDefenceBonus"},
            { (int) WisdomSkillBonusType.AllTroopsAttackAndDefenceBonus, "forms-userInfo-masteries-bonusType-allTroopsAttackAndDefenceBonus"},
            { (int) WisdomSkillBonusType.UraniumProduction, "forms-userInfo-masteries-bonusType-uraniumProduction"},
            { (int) WisdomSkillBonusType.TitanitProduction, "forms-userInfo-masteries-bonusType-titanitProduction"},
            { (int) WisdomSkillBonusType.MoneyProduction, "forms-userInfo-masteries-bonusType-moneyProduction"},
            { (int) WisdomSkillBonusType.AllResourcesProduction, "forms-userInfo-masteries-bonusType-allResourcesProduction"},
            { (int) WisdomSkillBonusType.DynamicMinesBonusMining, "forms-userInfo-masteries-bonusType-dynamicMinesBonusMining"},
            { (int) WisdomSkillBonusType.TroopsSpeedBoost, "forms-userInfo-masteries-bonusType-troopsSpeedBoost"},
            { (int) WisdomSkillBonusType.TroopsCapacityBoost, "forms-userInfo-masteries-bonusType-troopsCapacityBoost"},
            { (int) WisdomSkillBonusType.BunkerCapacity, "forms-userInfo-masteries-bonusType-bunkerTroopsPowerCapacity"},
            { (int) WisdomSkillBonusType.AllianceCityAttackBonus, "forms-userInfo-masteries-bonusType-allianceCityAttackBonus"},
            { (int) WisdomSkillBonusType.AllianceCityDefenceBonus, "forms-userInfo-masteries-bonusType-allianceCityDefenceBonus"},
            { (int) WisdomSkillBonusType.TroopsConsumptionBonus, "forms-userInfo-masteries-bonusType-troopsConsumptionBonus"},
            { (int) WisdomSkillBonusType.HospitalHealingPower, "forms-userInfo-masteries-bonusType-hospitalHealingPower"},
            { (int) WisdomSkillBonusType.HospitalHealingSpeed, "forms-userInfo-masteries-bonusType-hospitalHealingSpeed"},
            { (int) WisdomSkillBonusType.TowerAttackBonus, "forms-userInfo-masteries-bonusType-towerAttackBonus"},
            { (int) WisdomSkillBonusType.TowerDefenceBonus, "forms-userInfo-masteries-bonusType-towerDefenceBonus"}
        };


        public static string GetWisdomBonusName(WisdomSkillBonusType bonusType, bool multiLine)
        {
            string key;
            // A type absent from the map leaves key null; a StringBuilder built from null starts
            // empty, so only "" or "-multiline" gets localized.
            BonusTypeStringKeys.TryGetValue((int)bonusType, out key);

            var builder = new StringBuilder(key);
            if (multiLine)
                builder.Append("-multiline");

            return Localizer.Instance.Localize(builder.ToString());
        }

        public static int GetUserWisdomLevelIndex(UserReadGuard user)
        {
            var wisdomTree = StaticData.Current.WisdomSkillsData.WisdomSkillTree;
            // Finds the position of the last active level in the tree's key order, then subtracts
            // the leading levels without skills. Example: keys 0,10,20,30, level 0 without skills,
            // last active 20: FindIndex 2, indent 1, result 1. If the last active level is not a
            // key, FindIndex gives -1 and the result falls below -1.
            return wisdomTree.Keys.ToList().FindIndex(i => i == GetLastActiveWisdomLevel(user)) - GetEmptyLevelsIndent();
        }

        /// <summary>
        /// Counts the levels, in the tree's enumeration order, before the first level whose Skills
        /// is non-null. If no level has skills, the index runs past the list and the list indexer
        /// throws.
        /// </summary>
        private static int GetEmptyLevelsIndent()
        {
            var wisdomTree = StaticData.Current.WisdomSkillsData.WisdomSkillTree;
            var pairs = wisdomTree.ToList();

            bool hasSkills;
            int index = -1;
            do
            {
                index++;
                hasSkills = pairs[index].Value.Skills != null;
            } 
            while (!hasSkills);

            return index;
        }

        public static int GetLastActiveWisdomLevel(UserReadGuard user)
        {
            if (user.Wisdom.ActiveSkills == null || user.Wisdom.ActiveSkills.Count == 0)
            {
                // Obviously active user hasn't yet turned on his wisdom branch, so 0
                return 0;
            }

            // Supposing level ordering == skills ordering
            var skills = user.Wisdom.ActiveSkills;
            // Takes the highest level among the active skills, each looked up by skill id.
            return
                skills.Max(skill => StaticData.Current.WisdomSkillsData.GetSkillLevel(skill.Id));
        }

        /// <summary>
        /// A user who activated nothing always qualifies. Otherwise the result is true only when
        /// the last active level is below the wisdom level reached at userLevel: last active 20 and
        /// wisdom level 30 gives true, 30 and 30 gives false.
        /// </summary>
        public static bool CanBeShownInLevelUp(UserReadGuard user, int userLevel)
        {
            if (user.Wisdom.ActiveSkills == null || user.Wisdom.ActiveSkills.Count == 0)
            {
                // Never researched anything
                return true;
            }

            var lastActive = GetLastActiveWisdomLevel(user);
            var wisdomLevel = StaticData.Current.WisdomSkillsData.GetWisdomLevel(userLevel);

            // If you researched Master, you can see him again
            return lastActive < wisdomLevel;
        }

        public static bool GetIfPrevWisdomNeeded(UserReadGuard user, int wisdomSkillTypeId)
        {
            // True when the user's last active level is below the closest lower level that has
            // skills. Example: skill at 30, levels with skills 10, 20, 30, last active 10: 10 <
            // 20, so the previous level is needed.
            return GetLastActiveWisdomLevel(user) < GetPrevRequiredLevel(wisdomSkillTypeId);
        }

        public static int GetPrevRequiredLevel(int wisdomTypeId)
        {
            var wisdomSkillsData = StaticData.Current.WisdomSkillsData;
            // Getting current level
            var level = wisdomSkillsData.GetSkillLevel(wisdomTypeId);
            // Getting all previous levels
            var prevLevels = wisdomSkillsData.WisdomSkillTree
                .Where(pair => pair.Value.Skills != null && pair.Key < level)
                .ToList();
            // For a skill on the lowest level with skills no earlier level qualifies, so 0 is
            // returned.
            return prevLevels.Count > 0 ? prevLevels.Max(pair => pair.Key) : 0;
        }

        public static string GetWisdomBonusValueString(WisdomSkillBonusType bonusType, int value)
        {
            // All listed types show a "+" percent and TroopsConsumptionBonus shows "-". Any other
            // value logs an error and still formats with "+". Example: value 15 becomes "+15%".
            switch (bonusType)
            {
                case WisdomSkillBonusType.ConstructionAcceleration:
                case WisdomSkillBonusType.ResearchAcceleration:
                case WisdomSkillBonusType.InfantryAttackBonus:
                case WisdomSkillBonusType.InfantryDefenceBonus:
                case WisdomSkillBonusType.ArmoredAttackBonus:
                case WisdomSkillBonusType.ArmoredDefenceBonus:
                case WisdomSkillBonusType.ArtileryAttackBonus:
                case WisdomSkillBonusType.ArtileryDefenceBonus:
                case WisdomSkillBonusType.AirAttackBonus:
                case WisdomSkillBonusType.AirDefenceBonus:
                case WisdomSkillBonusType.AllTroopsAttackBonus:
                case WisdomSkillBonusType.AllTroopsDefenceBonus:
                case WisdomSkillBonusType.AllTroopsAttackAndDefenceBonus:
                case WisdomSkillBonusType.UraniumProduction:
                case WisdomSkillBonusType.TitanitProduction:
                case WisdomSkillBonusType.MoneyProduction:
                case WisdomSkillBonusType.AllResourcesProduction:
                case WisdomSkillBonusType.DynamicMinesBonusMining:
                case WisdomSkillBonusType.TroopsSpeedBoost:
                case WisdomSkillBonusType.TroopsCapacityBoost:
                case WisdomSkillBonusType.BunkerCapacity:
                case WisdomSkillBonusType.AllianceCityAttackBonus:
                case WisdomSkillBonusType.AllianceCityDefenceBonus:
                case WisdomSkillBonusType.HospitalHealingPower:
                case WisdomSkillBonusType.HospitalHealingSpeed:
                case WisdomSkillBonusType.TowerAttackBonus:
                case WisdomSkillBonusType.TowerDefenceBonus:
                    return string.Format("+{0}%", value);
                case WisdomSkillBonusType.TroopsConsumptionBonus:
                    return string.Format("-{0}%", value);
                default:
                    Log.Error("Unknown " + typeof(WisdomSkillBonusType).Name + " value");
                    return string.Format("+{0}%", value);
            }
        }

        public static string RemoveLineBreak(string str)
        {
            // The hyphen-plus-newline pair is replaced first; otherwise its newline would already
            // be a space and the hyphen would stay. Example: "Con-\nstruction" becomes "Con
            // struction", "A\nB" becomes "A B".
            return str.Replace("-\n", " ").Replace('\n', ' ');
        }

        /// <summary>
        /// Active wins if the skill is switched on. Otherwise Researched if the user's wisdom level
        /// has reached the skill's level. Otherwise NotResearched if the skill's level is at most
        /// the last active level plus one, else Locked. Example: last active 0, wisdom level 0,
        /// skill at 1: NotResearched; skill at 10: Locked.
        /// </summary>
        public static ResearchState GetWisdomState(UserReadGuard user, int typeId)
        {
            ResearchState state;
            if (user.Wisdom.IsSkillActive(typeId))
            {
                state = ResearchState.Active;
            }
            else
            {
                var level = StaticData.Current.WisdomSkillsData.GetSkillLevel(typeId);
                if (user.Wisdom.Level >= level)
                {
                    state = ResearchState.Researched;
                }
                else
                {
                    state = GetLastActiveWisdomLevel(user) + 1 >= level ? ResearchState.NotResearched : ResearchState.Locked;
                }
            }

            return state;
        }

        public static int GetLowestLevel()
        {
            // Enumerable.Min throws on an empty key set.
            return StaticData.Current.WisdomSkillsData.WisdomSkillTree.Keys.Min();
        }

        public static bool HasNewWisdomSkill(UserReadGuard user)
        {
            // With the feature switched off nothing counts as new.
            if (!AppModel.Settings.Features.WisdomSkills.Enabled)
                return false;

            var wisdomData = StaticData.Current.WisdomSkillsData;
            // True when some level with skills is at or below the user's wisdom level and no
            // active skill sits on that level. A null ActiveSkills counts every such level as
            // undeveloped.
            var result = wisdomData.WisdomSkillTree.Any(pair =>
                    pair.Value.Skills != null && // Level has skills only
                    pair.Key <= user.Wisdom.Level && // Every skill from lower level is active
                    (user.Wisdom.ActiveSkills == null || user.Wisdom.ActiveSkills.All(skill => wisdomData.GetSkillLevel(skill.Id) != pair.Key))); // Such skill tree level is not developed yet

            return result;
        }
    }
}
