/*
 * Static wisdom skill tree loaded from JSON and keyed by wisdom level, together with the per-user
 * wisdom state and its supporting types. Cache must run before GetSkill, GetSkillLevel,
 * GetUserLevel or GetWisdomLevel, because those read lookup maps that JSON skips and only Cache
 * builds. GetLevel and GetSkill return null for an unknown key, while the other three lookups
 * throw ArgumentException. UserWisdomSkill resolves its static skill lazily by id, and
 * UserWisdomSkillsData is the serialized per-user state with its update and hash.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Json;
using JsonProperty = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.Wisdom.Data
{
    public class StaticWisdomSkillsData
    {
        [JsonProperty("t")]
        public Dictionary<int, WisdomLevel> WisdomSkillTree;

        [JsonSkip]
        private Dictionary<int, WisdomSkill> _skillsById;

        [JsonSkip]
        private Dictionary<int, int> _wisdomLevelBySkillId;

        [JsonSkip]
        private Dictionary<int, int> _userLevelToWisdomLevel;

        [JsonSkip]
        private Dictionary<int, int> _wisdomLevelToUserLevel;

        public WisdomLevel GetLevel(int level)
        {
            WisdomLevel result;
            WisdomSkillTree.TryGetValue(level, out result);
            return result;
        }

        public WisdomSkill GetSkill(int id)
        {
            WisdomSkill result;
            _skillsById.TryGetValue(id, out result);
            return result;
        }

        public int GetSkillLevel(int id)
        {
            int result;
            if (!_wisdomLevelBySkillId.TryGetValue(id, out result))
            {
                throw new ArgumentException("WisowmSkill id not found");
            }

            return result;
        }

        public int GetUserLevel(int wisdomLevel)
        {
            int result;
            if (!_wisdomLevelToUserLevel.TryGetValue(wisdomLevel, out result))
            {
                throw new ArgumentException("Wrong wisdom level");
            }

            return result;
        }

        public int GetWisdomLevel(int userLevel)
        {
            int result;
            if (!_userLevelToWisdomLevel.TryGetValue(userLevel, out result))
            {
                throw new ArgumentException("Wrong user level");
            }

            return result;
        }

        public void Cache(StaticUserLevelData userLevelData)
        {
            _skillsById = new Dictionary<int, WisdomSkill>();
            _wisdomLevelBySkillId = new Dictionary<int, int>();

            _userLevelToWisdomLevel = new Dictionary<int, int>();
            _wisdomLevelToUserLevel = new Dictionary<int, int>();

            // Add throws if a skill id appears in two levels or twice in one level. Levels with
            // null skill lists are skipped.
            foreach (var value in WisdomSkillTree)
            {
                if (value.Value.Skills == null) continue;

                foreach (var skill in value.Value.Skills)
                {
                    _wisdomLevelBySkillId.Add(skill.Id, value.Key);
                    _skillsById.Add(skill.Id, skill);
                }
            }

            // PointsForLevel[i] holds the wisdom points of user level i + 1.
            for (int i = 0; i < userLevelData.PointsForLevel.Length; i++)
            {
                var userLevel = i + 1;
                var userLevelWisdomPoints = userLevelData.PointsForLevel[i];

                // Level 1 is kept when no tree level's threshold is met.
                int wisdomLevel = 1;

                // Takes the last level reached before the first level that needs more points, so
                // the result relies on the tree enumerating in ascending level order. Example:
                // with thresholds 1:0, 2:100, 3:250 and 180 points, the result is 2.
                foreach (var kv in WisdomSkillTree)
                {
                    if (kv.Value.WisdomPointsToAchieve > userLevelWisdomPoints)
                    {
                        break;
                    }

                    wisdomLevel = kv.Key;
                }
                
                _userLevelToWisdomLevel.Add(userLevel, wisdomLevel);

                // Keeps only the lowest user level that reaches each wisdom level. A wisdom level
                // that no user level reaches is absent, so GetUserLevel throws for it.
                if (!_wisdomLevelToUserLevel.ContainsKey(wisdomLevel))
                {
                    _wisdomLevelToUserLevel.Add(wisdomLevel, userLevel);
                }
            }
        }
    }

    public class UserWisdomSkill
    {
        [JsonProperty("i")]
        public int Id;

        [JsonSkip]
        private WisdomSkill _type;
        [JsonSkip]
        public WisdomSkill Type
        {
            // A found skill is cached on first access. A null result is not cached and is looked
            // up again on each access.
            get { return _type ?? (_type = StaticData.Current.WisdomSkillsData.GetSkill(Id)); }
        }
    }


    public class UserWisdomSkillsData : IUpdatable<UserWisdomSkillsData>
    {
        [JsonProperty("w")]
        public long WisdomPoints;

        /// <summary>
        /// New data starts at wisdom level 1 until the server state is copied in.
        /// </summary>
        [JsonProperty("l")]
        public int CurrentWisdomLevel = 1;

        [JsonProperty("s")]
        public List<UserWisdomSkill> ActiveWisdomSkills;

        public void Update(UserEditGuard user, UserWisdomSkillsData other)
        {
            CurrentWisdomLevel = other.CurrentWisdomLevel;
            WisdomPoints = other.WisdomPoints;
            // The list reference is shared with other, not copied.
            ActiveWisdomSkills = other.ActiveWisdomSkills;
        }

        public int CalcHash()
        {
            var result = CurrentWisdomLevel;
            result = (result * 397) ^ WisdomPoints.GetHashCode();

            // Hashes the skill ids in list order, so equal skill lists in different instances
            // hash the same.
            if (ActiveWisdomSkills != null)
            {
                foreach (var skill in ActiveWisdomSkills)
                {
                    // A null entry still shifts the hash and contributes 0, so its position in the
                    // list matters.
                    result = (result * 397) ^ (skill == null ? 0 : skill.Id);
                }
            }

            return result;
        }
    }

    public class WisdomLevel
    {
        /// <summary>
        /// Skills that can be chosen at this level. May be null, which Cache skips.
        /// </summary>
        [JsonProperty("w")]
        public List<WisdomSkill> Skills;

        /// <summary>
        /// Compared against the wisdom points of each user level to build the level maps.
        /// </summary>
        [JsonProperty("p")]
        public int WisdomPointsToAchieve;

        [JsonProperty("r")]
        public Resources Price;
    }

    public class WisdomSkill
    {
        [JsonProperty("i")]
        public int Id;

        [JsonProperty("b")]
        public List<WisdomSkillBonusInfo> ProvidedBonuses;

        [JsonProperty("v")]
        public WisdomSkillVisualData VisualData;
    }

    public class WisdomSkillVisualData
    {
        [JsonProperty("d")]
        public LocalizedText Description;
    }

    public class WisdomSkillBonusInfo
    {
        [JsonProperty("t")]
        public WisdomSkillBonusType Type;

        [JsonProperty("p")]
        public int Percents;
    }
}
