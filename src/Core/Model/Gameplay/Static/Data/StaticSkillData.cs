/*
 * Holds skill types and skill point settings from JSON and looks up a skill type by id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Skills;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticSkillData
    {
        [Json.Json("s")]
        public List<SkillType> SkillTypes;

        [Json.Json("r")]
        public int SkillPointsForRaidLocationLevel;
        
        [Json.Json("d")]
        public Resources[] PointsDiscardPriceByAttempt;

        [Json.Json("p")]
        public Dictionary<int, int> SkillPointsPerLevel;

        public SkillType GetSkillType(int typeId)
        {
            // SingleOrDefault gives null for no match but throws if two skill types share the id.
            return SkillTypes.SingleOrDefault(s => s.Id == typeId);
        }
    }
}
