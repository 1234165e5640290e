/*
 * Serialized outcome of a raid on a location: strength left, location kind, resources found and
 * taken, troops, quest and league data, and optional skill points and story step.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;
using Assets.Core.Model.Gameplay.Raids.Data;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class RaidResult
    {
        [JsonAttribute("s")]
        public int LocationStrengthLeft;
        [JsonAttribute("k")]
        public RaidLocationKindId Kind;
        [JsonAttribute("e")]
        public Resources ResourcesFound;
        [JsonAttribute("r")]
        public Resources ResourcesTaken;
        [JsonAttribute("f")]
        public Troops Troops;
        [JsonAttribute("q")]
        public int QuestPrototypeId;
        [JsonAttribute("l")]
        public int UserLeague;
        [JsonAttribute("g")]
        public long QuestBonus;
        /// <summary>
        /// Nullable, so a raid that grants no skill points can leave it unset.
        /// </summary>
        [JsonAttribute("p")]
        public int? SkillPoints;
        [JsonAttribute("a")]
        public double AStrength;
        [JsonAttribute("y")]
        public double AStrengthTotal;
        /// <summary>
        /// StoryId and StepId are both nullable and are set only when the raid is tied to a story
        /// step.
        /// </summary>
        [JsonAttribute("x")]
        public int? StoryId;
        [JsonAttribute("t")]
        public int? StepId;
    }
}
