/*
 * Reward tied to a story step's attacking or defensive location: resources, troops and skill
 * points.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class RaidLocationStoryBonus
    {
        [Json("r")]
        public Resources Resources;

        [Json("t")]
        public Troops.Troops Troops;

        [Json("s")]
        public int SkillPoints;
    }
}
