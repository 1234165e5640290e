/*
 * Read side of a user's skill data, kept in the user's GameData and shared with the writing
 * subclass along with the OnChanged and OnDiscard events. Most queries first check that skill data
 * exists and return empty, null, zero or false otherwise. Several queries join the user's skills
 * with static skill data for tree positions, troop speed bonuses and discard prices. A skill
 * counts as researched when its construction level is above zero, and as researching when its
 * construction info is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Skills {
    public abstract class SkillWrapperReadOnly {
        protected readonly UserGameData GameData;
        public readonly Dictionary<int, int> SkillsToDiscard = new Dictionary<int, int>();

        public readonly UserEvent OnDiscard = new UserEvent("Skills.OnDiscard");

        public readonly UserEvent<Skill> OnChanged = new UserEvent<Skill>("Skills.OnChanged");


        protected SkillWrapperReadOnly(User user) {
            // GameData is taken once through UpdatableUtils.MustBeUpdatable and never reassigned,
            // so every read and write goes to that same object.
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
        }

        #region properties
        public bool HasSkillData {get{return this.GameData.SkillData != null;}}
        /// <summary>
        /// Skills at level 0 do not count, so a record holding only unresearched entries reports
        /// false.
        /// </summary>
        public bool HasSkills {get{return HasSkillData && this.GameData.SkillData.Skills.Any(skill=>skill.ConstructionInfo.Level > 0);}}
        public Skill ResearchingSkill {get{
            return GetResearchingSkill();
            }
        }

        /// <summary>
        /// Reads SkillData without checking it, so callers need HasSkillData first. Each static
        /// skill type needs a user skill whose level equals that type's LevelsCount exactly.
        /// </summary>
        public bool AllSkillsResearched {
            get {
                foreach (var skillType in StaticData.Current.SkillData.SkillTypes) {
                    var skill = this.GameData.SkillData.Skills.Find(s => s.TypeId == skillType.Id && s.ConstructionInfo.Level == skillType.LevelsCount);
                    if (skill == null) return false;
                }

                return true;
            }
        }
        #endregion

        #region methods
        public IEnumerable<Skill> Get() {
            return HasSkillData ? GameData.SkillData.Skills.AsReadOnly() : Enumerable.Empty<Skill>();
        }

        /// <summary>
        /// Returns the first in-progress skill in list order, skipping skills without construction
        /// info; null when there is no data.
        /// </summary>
        public Skill GetResearchingSkill()
        {
            var skillData = GameData.SkillData;
            if (skillData == null || skillData.Skills == null) return null;
            return skillData.Skills.Find(x => x.ConstructionInfo != null && x.ConstructionInfo.IsInProgress);
        }

        public Skill this[int skillTypeId] {
            get {
                return HasSkillData ? GameData.SkillData.Skills.Find(s => s.TypeId == skillTypeId) : null;
            }
        }

        public int Points {
            get { return HasSkillData ? GameData.SkillData.SkillPoints : 0; }
        }

        public int PointDiscardsCount {
            get { return HasSkillData ? GameData.SkillData.PointDiscardsCount : 0; }
        }

        /// <summary>
        /// Uses the same in-progress test as GetResearchingSkill, but only reports whether any
        /// match exists.
        /// </summary>
        public bool IsSkillResearching() {
            return HasSkillData && GameData.SkillData.Skills.Count(s => s.ConstructionInfo != null && s.ConstructionInfo.IsInProgress) > 0;
        }

        /// <summary>
        /// Maps each skill of level 1 or more to its skill tree entry and takes the largest Y,
        /// minus 2 and floored at 0. Example: Y values 3 and 6 give 4; a largest Y of 1, or no
        /// researched skills, gives 0.
        /// </summary>
        public int LastResearchedSkill() {
            var a = Get().Where(s => s.ConstructionInfo.Level >= 1).Select(s => StaticData.Current.SkillTreeData.Find(ss => ss.TypeId == s.TypeId));

            int maxY = 0;
            foreach (var skill in a) {
                maxY = Math.Max(maxY, skill.Y);
            }

            return Math.Max(maxY - 2, 0);
        }

        /// <summary>
        /// Returns 0 both when there is no skill data (null map) and when no bonus applies.
        /// </summary>
        public double GetTroopsSpeedBonus(int typeId) {
            var bonusesByTypeId = GetTroopsSpeedBonus(new[] {typeId});
            if (bonusesByTypeId == null) {
                return 0;
            }
            double result;
            bonusesByTypeId.TryGetValue(typeId, out result);
            return result;
        }

        /// <summary>
        /// Returns null without skill data; otherwise each requested type id starts at 0.0, and a
        /// repeated id makes ToDictionary throw. Each movement-speed skill above level 0 adds its
        /// current level's EffectValue to every requested type it affects. Example: effects 0.05
        /// and 0.1 both affecting type 3 give 0.15. Types that were not requested are ignored.
        /// </summary>
        public Dictionary<int, double> GetTroopsSpeedBonus(IEnumerable<int> typeIds) {

            if (GameData.SkillData == null)
                return null;



            var bonusesByType = typeIds.ToDictionary(typeId => typeId, typeId => 0.0) ;
            foreach (var skill in GameData.SkillData.Skills) {

                var skillType = skill.SkillType;

                if (skill.ConstructionInfo.Level == 0) continue;
                if (skillType.EffectTypeId != SkillEffectTypeId.TroopsMovementSpeed) continue;
                if (skillType.AffectedTypes == null || skillType.AffectedTypes.Count == 0) continue;

                var totalBonus = skillType.GetLevelInfo(skill.ConstructionInfo.Level).EffectValue;
                foreach (var type in skillType.AffectedTypes) {
                    if (bonusesByType.ContainsKey(type)) {
                        bonusesByType[type] = bonusesByType[type] + totalBonus;
                    }
                }
            }
            return bonusesByType;
        }



        /// <summary>
        /// The price is indexed by the number of discards already made, and the last entry is
        /// reused past the end. Example: three prices and five discards give prices[2]. An empty
        /// price array makes Last throw.
        /// </summary>
        public Resources GetDiscardPrice() {

            int discardsCount = GameData.SkillData != null ? GameData.SkillData.PointDiscardsCount : 0;

            var prices = StaticData.Current.SkillData.PointsDiscardPriceByAttempt;

            return discardsCount < prices.Length ? prices[discardsCount] : prices.Last();
        }
        #endregion
    }
}
