/*
 * Wraps a user's skill data for writing. The skill data record is created lazily on the first
 * write, and its starting skill points come from account level and raid progress. Once the record
 * exists, this class adds and removes skills and sets the point and discard counters. Add and
 * Remove enqueue the affected skill on the inherited OnChanged event. Reads come from the base
 * class, which reports empty or zero until the record exists.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Skills {
    public class SkillWrapper :SkillWrapperReadOnly {

        public SkillWrapper(User user) : base(user) {}

        /// <summary>
        /// Builds a skill of the given type with a fresh construction info and adds it, so it
        /// throws when that type is already present.
        /// </summary>
        public Skill MakeAndAdd(int skillTypeId) {
            InitializeIfNeeded();
            var skill = MakeSkill(skillTypeId);
            Add(skill);
            return skill;
        }

        public void Add(Skill skill) {
            InitializeIfNeeded();
            // Rejecting a TypeId that is already present keeps at most one skill per type in the
            // list, which the indexer and Remove depend on.
            var existing = this[skill.TypeId];
            if (existing != null) {
                throw new ArgumentException("skill already added");
            }
            GameData.SkillData.Skills.Add(skill);
  
            OnChanged.Enqueue(skill);
        }

        public void Remove(int skillTypeId) {
            // Remove never creates skill data; with no data or no matching skill it returns
            // without raising OnChanged.
            if (GameData.SkillData == null) return;

            var existingSkill = this[skillTypeId];
            if (existingSkill == null) return;

            GameData.SkillData.Skills.RemoveAll(s => s.TypeId == existingSkill.TypeId);

            OnChanged.Enqueue(existingSkill);
        }

        /// <summary>
        /// The setter creates skill data before writing, so setting the counter also fixes the
        /// initial points; code holding a SkillWrapperReadOnly reference sees only the getter.
        /// </summary>
        public new int PointDiscardsCount {
            get { return base.PointDiscardsCount; }
            set {
                InitializeIfNeeded();
                GameData.SkillData.PointDiscardsCount = value;
            }
        }
        public new int Points {
            get { return base.Points; }
            set {
                InitializeIfNeeded();
                GameData.SkillData.SkillPoints = value;
            }
        }

        

        
        private Skill MakeSkill(int skillTypeId) {
            var result = new Skill();
            result.TypeId = skillTypeId;
            result.ConstructionInfo = new ConstructionObjInfo();
            
            return result;
        }

        /// <summary>
        /// Runs before each write. The initial point total is computed only here, once, when the
        /// record is first created; later level changes do not add points through this path.
        /// </summary>
        private void InitializeIfNeeded() {
            if (GameData.SkillData != null) return;

            GameData.SkillData = new UserSkillData() {
                Skills = new List<Skill>(),
                SkillPoints = GetInitialPoints()
            };
        }

        /// <summary>
        /// Adds the points for each user level from 5 up to the account level inclusive, then two
        /// per raid level won. Example: account level 7 gives levels 5, 6 and 7; at 1 point each
        /// and MaxWonLevel 3, the result is 3 + 6 = 9. Below level 5 the loop adds nothing.
        /// </summary>
        private int GetInitialPoints() {
            int result = 0;
            for (int userLevel = 5; userLevel <= GameData.Account.Level; userLevel++) {
                result += GetPointsByUserLevel(userLevel);
            }

            if (GameData.RaidData != null) {
                result += (GameData.RaidData.MaxWonLevel * 2);
            }

            return result;
        }        

        /// <summary>
        /// Scans SkillPointsPerLevel in its enumeration order and returns the value of the first
        /// entry whose key is at least the level, so keys act as upper bounds. Example: entries
        /// 10→1 and 20→2 give 2 for level 12. A missing table gives 0, and a level above every key
        /// throws.
        /// </summary>
        private int GetPointsByUserLevel(int level) {
            if (StaticData.Current.SkillData == null || StaticData.Current.SkillData.SkillPointsPerLevel == null) return 0;

            foreach (var pointsPerLevel in StaticData.Current.SkillData.SkillPointsPerLevel) {
                if (pointsPerLevel.Key >= level) return pointsPerLevel.Value;
            }

            throw new ArgumentException();
        }
    }
}
