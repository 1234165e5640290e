/*
 * Reads wisdom progress stored on a user's game data and turns active skills into bonus
 * percentages for combat. All data access goes through WisdomSkillsData, which reads and writes
 * the user's game data, so the wrapper keeps no state of its own beyond that reference. With no
 * data the getters return defaults: level 1, points 0 and a null skill list. Bonus lookups return
 * zero or null while the feature is disabled. GetTroopsAttackBonus and GetTroopsDefenceBonus build
 * on GetActiveBonuses and add up the entries that apply to the troop group, tower and alliance
 * city.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Wisdom.Data;

namespace Assets.Core.Model.Gameplay.Wisdom
{
    public abstract class WisdomWrapperReadOnly
    {
        /// <summary>
        /// The point-changing methods of the writing subclass enqueue this after working out the
        /// level again.
        /// </summary>
        public readonly UserEvent OnChanged = new UserEvent("WisdomWrapper.OnChanged");

        protected readonly UserGameData GameData;
 
        protected WisdomWrapperReadOnly(User user)
        {
            // The game data is taken through MustBeUpdatable and kept for the wrapper's lifetime;
            // all later reads and writes go to it.
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserWisdomSkillsData WisdomSkillsData
        {
            get { return GameData.WisdomSkillsData; }
            set { GameData.WisdomSkillsData = value; }
        }

        public bool HasData
        {
            get { return WisdomSkillsData != null; }
        }

        public int Level
        {
            get { return !HasData ? 1 : WisdomSkillsData.CurrentWisdomLevel; }
        }

        public long Points
        {
            get { return !HasData ? 0 : WisdomSkillsData.WisdomPoints; }
        }


        /// <summary>
        /// Returns null, not an empty list, when there is no data.
        /// </summary>
        public List<UserWisdomSkill> ActiveSkills
        {
            get { return !HasData ? null : WisdomSkillsData.ActiveWisdomSkills; }
        }

        /// <summary>
        /// Does not check the feature flag, so it reports stored skills even while the feature is
        /// off.
        /// </summary>
        public bool IsSkillActive(int id)
        {
            if (!HasData) return false;
            if (WisdomSkillsData.ActiveWisdomSkills.IsNullOrEmpty()) return false;

            return WisdomSkillsData.ActiveWisdomSkills.Exists(s => s.Id == id);
        }

        public double GetBonus(WisdomSkillBonusType bonusType)
        {
            if (!HasData) return 0;
            if (!AppModel.Settings.Features.WisdomSkills.Enabled) return 0;
            if (WisdomSkillsData.ActiveWisdomSkills.IsNullOrEmpty()) return 0;

            // Each skill contributes only the first bonus of the requested type in its list, and
            // the percentages are summed. For example, two skills each giving 5 percent for the
            // type yield 10.
            return WisdomSkillsData.ActiveWisdomSkills
                .Where(s => s.Type.ProvidedBonuses != null)
                .Select(s => s.Type.ProvidedBonuses.Find(b => b.Type == bonusType))
                .Where(b => b != null)
                .Select(b => b.Percents)
                .Sum();
        }

        /// <summary>
        /// Returns null while there is no data, the feature is off or no skill is active. An empty
        /// dictionary means skills are active but none provides bonuses. Unlike GetBonus, every
        /// bonus entry of each skill is passed to AddValueByKey, keyed by the int value of its
        /// type.
        /// </summary>
        public Dictionary<int, double> GetActiveBonuses()
        {
            if (!HasData) return null;
            if (!AppModel.Settings.Features.WisdomSkills.Enabled) return null;
            if (WisdomSkillsData.ActiveWisdomSkills.IsNullOrEmpty()) return null;

            var result = new Dictionary<int, double>();
            foreach (var skill in WisdomSkillsData.ActiveWisdomSkills)
            {
                if (skill.Type.ProvidedBonuses == null) continue;

                foreach (var bonus in skill.Type.ProvidedBonuses)
                {
                    result.AddValueByKey((int) bonus.Type, bonus.Percents);
                }
            }

            return result;
        }

        /// <summary>
        /// The all-troops attack bonus and the combined attack-and-defence bonus always count. One
        /// group-specific key is added for infantry, armoured, artillery or aerospace, and nothing
        /// for any other group. Tower and alliance-city keys are added only when flagged. Example:
        /// an infantry troop with tower set and entries of 5 for all troops, 3 for infantry and 2
        /// for tower gives 10.
        /// </summary>
        public double GetTroopsAttackBonus(SceneObjectType type, bool tower = false, bool alliaceCity = false)
        {
            // Non-troop types are rejected before any feature check, so this throws even while
            // wisdom is disabled.
            if (!type.IsTroop) throw new ArgumentException("Type isn't troops");

            var wisdomBonuses = GetActiveBonuses();
            if (wisdomBonuses == null) return 0;

            double result = wisdomBonuses.SafeGet((int) WisdomSkillBonusType.AllTroopsAttackBonus);
            result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.AllTroopsAttackAndDefenceBonus);

            switch (type.TroopsInfo.GroupId.ToRegular())
            {
                case TroopsGroupId.Infantry:
                    result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.InfantryAttackBonus);
                    break;

                case TroopsGroupId.Armoured:
                    result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.ArmoredAttackBonus);
                    break;

                case TroopsGroupId.Artillery:
                    result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.ArtileryAttackBonus);
                    break;

                case TroopsGroupId.Aerospace:
                    result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.AirAttackBonus);
                    break;
            }

            if (tower)
            {
                result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.TowerAttackBonus);
            }

            if (alliaceCity)
            {
                result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.AllianceCityAttackBonus);
            }
            return result;
        }

        /// <summary>
        /// Mirrors the attack calculation with defence keys. The combined attack-and-defence bonus
        /// is counted here as well, so it raises both results.
        /// </summary>
        public double GetTroopsDefenceBonus(SceneObjectType type, bool isTower = false, bool isAlliaceCity = false)
        {
            if (!type.IsTroop) throw new ArgumentException("Type isn't troops");

            var wisdomBonuses = GetActiveBonuses();
            if (wisdomBonuses == null) return 0;

            var result = wisdomBonuses.SafeGet((int) WisdomSkillBonusType.AllTroopsAttackAndDefenceBonus);
            result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.AllTroopsDefenceBonus);

            switch (type.TroopsInfo.GroupId.ToRegular())
            {
                case TroopsGroupId.Infantry:
                    result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.InfantryDefenceBonus);
                    break;

                case TroopsGroupId.Armoured:
                    result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.ArmoredDefenceBonus);
                    break;

                case TroopsGroupId.Artillery:
                    result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.ArtileryDefenceBonus);
                    break;

                case TroopsGroupId.Aerospace:
                    result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.AirDefenceBonus);
                    break;
            }

            if (isTower)
            {
                result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.TowerDefenceBonus);
            }

            if (isAlliaceCity)
            {
                result += wisdomBonuses.SafeGet((int) WisdomSkillBonusType.AllianceCityDefenceBonus);
            }
            return result;
        }
    }
}
