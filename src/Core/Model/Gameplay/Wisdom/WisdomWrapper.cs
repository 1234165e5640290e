/*
 * Changes the wisdom progress kept on a user's game data: the point total, the level derived from
 * it and the list of active skills. Every writer first calls TryInitialize, which creates the data
 * record lazily, so the inherited getters return their defaults until the first write. AddPoints
 * and RemovePoints work out the level again from the static skill tree after changing the points,
 * then enqueue OnChanged. The Level and Points setters and the skill methods change data without
 * raising it.
 */
using System;
using System.Collections.Generic;

using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Wisdom.Data;

namespace Assets.Core.Model.Gameplay.Wisdom
{
    public class WisdomWrapper : WisdomWrapperReadOnly
    {
        public WisdomWrapper(User user)
            : base(user)
        {
        }

        /// <summary>
        /// Writes the level directly, without checking it against the points or the static tree and
        /// without raising OnChanged.
        /// </summary>
        public new int Level
        {
            get { return base.Level; }
            set
            {
                TryInitialize();
                WisdomSkillsData.CurrentWisdomLevel = value;
            }
        }

        public new long Points
        {
            get { return base.Points; }
            set
            {
                TryInitialize();
                WisdomSkillsData.WisdomPoints = value;
            }
        }

        public void AddPoints(long points)
        {
            // While the feature is disabled, points and level stay unchanged; the setters and
            // skill methods below have no such check.
            if (!AppModel.Settings.Features.WisdomSkills.Enabled) return;

            TryInitialize();
            WisdomSkillsData.WisdomPoints += points;

            var staticData = StaticData.Current.WisdomSkillsData;
            // Climbs one level at a time while the points reach the threshold of the entry after
            // the current level. Example: at level 1 with 150 points, where entry 2 needs 100 and
            // entry 3 needs 200, the level becomes 2 and the loop stops at entry 3.
            while(WisdomSkillsData.CurrentWisdomLevel < staticData.WisdomSkillTree.Count)
            {
                var nextLevel = staticData.WisdomSkillTree[WisdomSkillsData.CurrentWisdomLevel + 1];
                if (nextLevel.WisdomPointsToAchieve > WisdomSkillsData.WisdomPoints) break;

                WisdomSkillsData.CurrentWisdomLevel++;
            }

            OnChanged.Enqueue();
        }

        public void RemovePoints(long points)
        {
            if (!AppModel.Settings.Features.WisdomSkills.Enabled) return;

            TryInitialize();
            WisdomSkillsData.WisdomPoints -= points;

            var staticData = StaticData.Current.WisdomSkillsData;
            // Walks down, never below level 1, comparing the points with the entry one below the
            // current level, and stops as soon as that entry's threshold is within the points.
            while (WisdomSkillsData.CurrentWisdomLevel > 1)
            {
                var wisdomlevel = staticData.WisdomSkillTree[WisdomSkillsData.CurrentWisdomLevel - 1];
                if (wisdomlevel.WisdomPointsToAchieve <= WisdomSkillsData.WisdomPoints) break;

                WisdomSkillsData.CurrentWisdomLevel--;
            }

            OnChanged.Enqueue();
        }

        /// <summary>
        /// The new skill carries only its Id, and nothing stops the same id from being added twice.
        /// </summary>
        public UserWisdomSkill CrearteAndAddSkill(int id)
        {
            TryInitialize();
            var skill = new UserWisdomSkill { Id = id };
            WisdomSkillsData.ActiveWisdomSkills.Add(skill);
            return skill;
        }

        public void AddSkills(IEnumerable<UserWisdomSkill> skills)
        {
            TryInitialize();
            WisdomSkillsData.ActiveWisdomSkills.AddRange(skills);
        }

        public void RemoveSkill(int id)
        {
            // Unlike the writers, this does not initialize data. With no data or no skills it does
            // nothing; otherwise every entry with the id is removed, duplicates included.
            if (!HasData) return;
            if (WisdomSkillsData.ActiveWisdomSkills.IsNullOrEmpty()) return;
            WisdomSkillsData.ActiveWisdomSkills.RemoveAll(s => s.Id == id);
        }

        /// <summary>
        /// Removes the active skills whose ids appear in the static entry for the given level and
        /// returns them. Returns null when there is no data, no active skill, no such level or no
        /// match, because the list is created only on the first match.
        /// </summary>
        public List<UserWisdomSkill> RemoveSkillWithLevel(int level)
        {
            if (!HasData) return null;
            if (WisdomSkillsData.ActiveWisdomSkills.IsNullOrEmpty()) return null;

            var itemToRemove = StaticData.Current.WisdomSkillsData.GetLevel(level);
            if (itemToRemove == null) return null;

            List<UserWisdomSkill> removed = null;
            WisdomSkillsData.ActiveWisdomSkills.RemoveAll(sk =>
                {
                    if (itemToRemove.Skills.Exists(s => s.Id == sk.Id))
                    {
                        if (removed == null) removed = new List<UserWisdomSkill>();
                        removed.Add(sk);
                        return true;
                    }

                    return false;
                });

            return removed;
        }

        /// <summary>
        /// Creates the record once, at level 1 with an empty skill list, and stores it on the game
        /// data through the inherited property so that later reads see it.
        /// </summary>
        private void TryInitialize()
        {
            if (WisdomSkillsData != null) return;

            WisdomSkillsData = new UserWisdomSkillsData {CurrentWisdomLevel = 1, ActiveWisdomSkills = new List<UserWisdomSkill>()};
        }
    }
}
