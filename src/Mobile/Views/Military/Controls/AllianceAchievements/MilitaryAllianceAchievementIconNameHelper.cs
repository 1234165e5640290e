/*
 * Serializable project configuration that builds alliance achievement sprite names from a type id
 * and an achievement level. Each configured type says whether it uses the shared small or big
 * level thresholds or its own custom list. GetSpriteName chooses that list and asks GetSpriteLevel
 * for the threshold the level falls into. The result goes into the mask, and an empty string is
 * returned whenever no type or threshold matches.
 */
namespace Assets.Mobile.Views.Military.Controls.AllianceAchievements
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Core.Dependencies.Config;

    [Serializable]
    public class MilitaryAllianceAchievementIconNameHelper : ProjectConfigurationObject<MilitaryAllianceAchievementIconNameHelper>, IProjectRuntimeConfig
    {
        #region Constants

        /// <summary>
        /// First placeholder is the type id and the second the matched threshold, for example
        /// "Achiv_3_5".
        /// </summary>
        private const string AchievementMask = "Achiv_{0}_{1}";

        #endregion

        #region Fields

        /// <summary>
        /// Looked up by TypeId; when several entries share a TypeId, only the first is used.
        /// </summary>
        public List<AllianceAchievementTypeInfo> AchievementTypes;

        /// <summary>
        /// Thresholds shared by every type marked Big; they are expected in ascending order for
        /// GetSpriteLevel.
        /// </summary>
        public List<int> BigAchievementLevels;

        /// <summary>
        /// Thresholds shared by every type marked Small, in ascending order.
        /// </summary>
        public List<int> SmallAchievementLevels;

        #endregion
        
        #region Nested Types

        [Serializable]
        public class AllianceAchievementTypeInfo
        {
            #region Fields

            public int TypeId;

            public AchievementType AchievementStateId;

            /// <summary>
            /// Thresholds read only when AchievementStateId is Custom.
            /// </summary>
            public List<int> Levels;

            #endregion

            #region Nested Types

            public enum AchievementType
            {
                Small = 0,
                Big = 1,
                Custom = 2
            }

            #endregion
        }

        #endregion

        #region Instance Methods

        public string GetSpriteName(int typeId, int achievementLevel)
        {
            // A null or empty type list, or an unknown typeId, gives an empty string rather than
            // an error.
            if (this.AchievementTypes == null || !this.AchievementTypes.Any())
            {
                return string.Empty;
            }

            AllianceAchievementTypeInfo achievementTypeInfo =
                this.AchievementTypes.FirstOrDefault(t => t.TypeId == typeId);

            if (achievementTypeInfo == null)
            {
                return string.Empty;
            }

            List<int> levels;
            // Small and Big share the config-wide lists, while Custom uses the per-type list; any
            // enum value outside the three cases throws ArgumentOutOfRangeException.
            switch (achievementTypeInfo.AchievementStateId)
            {
                case AllianceAchievementTypeInfo.AchievementType.Small:
                    {
                        levels = this.SmallAchievementLevels;
                        break;
                    }
                case AllianceAchievementTypeInfo.AchievementType.Big:
                    {
                        levels = this.BigAchievementLevels;
                        break;
                    }
                case AllianceAchievementTypeInfo.AchievementType.Custom:
                    {
                        levels = achievementTypeInfo.Levels;
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }

            // A null list or a level below every threshold gives null, so an empty string is
            // returned.
            int? spriteLevel = GetSpriteLevel(achievementLevel, levels);

            return spriteLevel.HasValue
                      ? string.Format(AchievementMask, typeId, spriteLevel)
                      : string.Empty;
        }

        /// <summary>
        /// Returns the threshold whose range holds the level, meaning level &gt;= levels[i] and
        /// either i is last or level &lt; levels[i+1]. With [1, 5, 10], level 7 gives 5, level 12
        /// gives 10 and level 0 gives null. With an ascending list this is the highest threshold
        /// not above the level.
        /// </summary>
        private static int? GetSpriteLevel(int achievementLevel, IList<int> typeIdLevels)
        {
            if (typeIdLevels == null)
            {
                return null;
            }

            int count = typeIdLevels.Count;

            for (int i = 0; i < count; i++)
            {
                int nextI = i + 1;
                if (achievementLevel < typeIdLevels[i])
                {
                    continue;
                }

                // With equal neighbours such as [5, 5] and level 5, the first entry fails this
                // check and the last one matches.
                if (nextI == count || achievementLevel < typeIdLevels[nextI])
                {
                    return typeIdLevels[i];
                }
            }

            return null;
        }

        #endregion
    }
}
