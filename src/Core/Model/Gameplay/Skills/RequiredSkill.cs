using Json;

namespace Assets.Core.Model.Gameplay.Skills
{
    /// <summary>
    /// Required depending skill for some skill research
    /// </summary>
    public class RequiredSkill
    {
        [JsonAttribute("i")]
        public int SkillTypeId;
        /// <summary>
        /// Met when that skill's level is at least this; an absent skill never meets it.
        /// </summary>
        [JsonAttribute("l")]
        public int RequiredLevel;

    }
}
