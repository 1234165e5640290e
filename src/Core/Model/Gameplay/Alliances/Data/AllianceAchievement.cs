/*
 * One alliance achievement entry: type id, long progress value and int level.
 */
using Assets.Core.Model.Gameplay.Achievements;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceAchievement
    {
        [Json("i")]
        public AllianceAchievementTypeId TypeId;
        [Json("v")]
        public long Value;
        [Json("c")]
        public int Level;
    }
}
