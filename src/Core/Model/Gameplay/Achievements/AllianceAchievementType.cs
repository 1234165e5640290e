/*
 * Alliance achievement definitions: each type has localized texts and an array of levels, each
 * with a value and a bonus. A bonus mixes alliance-wide effects with rewards for members, and
 * AllianceAchievementUserLevelInfo records a member's bonus state with the alliance ids involved.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Common.Threads;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Achievements
{
    public class AllianceAchievementType : ILeveledTypeInfo<AllianceAchievementLevelInfo>
    {
        [Json.Json("i")]
        public AllianceAchievementTypeId TypeId;

        [Json.Json("n")]
        public LocalizedText TextName;

        [Json.Json("g")]
        public LocalizedText TextGoal;

        [Json.Json("p")]
        public LocalizedText TextProgress;

        [Json.Json("c")]
        public LocalizedText TextCompleted;

        [Json.Json("li")]
        public AllianceAchievementLevelInfo[] LevelInfos { get; set; }
    }

    public class AllianceAchievementLevelInfo
    {        
        [Json.Json("v")]
        public long Value;

        [Json.Json("b")]
        public AlianceAchievementBonusInfo BonusInfo;
    }

    public class AlianceAchievementBonusInfo
    {
        [Json.Json("r")]
        public double BonusAllianceRatingK;

        [Json.Json("s")]
        public int BonusUserSkillPoints;

        [Json.Json("t")]
        public Troops.Troops BonusUserTroops;

        [Json.Json("a")]
        public int? BonusArtifactTypeId;

        [Json.Json("m")]
        public double AntigenBonus;

        [Json.Json("o")]
        public double AttackBonus;

        [Json.Json("d")]
        public double DefenseBonus;

        [Json.Json("f")]
        public double InfluencePoints;
        
        /// <summary>
        /// Counts only member rewards: true when skill points are non-zero, troops are present and
        /// not empty, or an artifact type is set. The rating, antigen, attack, defense and
        /// influence values are ignored. Example: 0 skill points, null troops and artifact 5 give
        /// true.
        /// </summary>
        public bool HasUserBonus()
        {
            return BonusUserSkillPoints != 0 || (BonusUserTroops != null && !BonusUserTroops.IsEmpty) 
                || BonusArtifactTypeId != null;
        }
    }

    public class AllianceAchievementUserLevelInfo
    {
        [Json.Json("b")]
        public AllianceAchievementBonusState BonusState;

        [Json.Json("c")]
        public long AppendAllianceId;

        /// <summary>
        /// Null means no alliance id is recorded for that field.
        /// </summary>
        [Json.Json("w")]
        public long? CompletedAllianceId;

        [Json.Json("u")]
        public long? AppliedBonusAllianceId;
    }
}
