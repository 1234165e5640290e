/*
 * Data for one skill level: the effect it grants and how long researching it takes.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Skills
{
    public class SkillLevelInfo
    {
        [JsonAttribute("v")] public double EffectValue;
        [JsonAttribute("t")] public long ImprovementSeconds;
    }
}
