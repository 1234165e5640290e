/*
 * Static definition of a raid story: its id, its steps and the location types it uses.
 */
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class RaidLocationStoryType
    {
        [Json("i")]
        public int StoryId;

        [Json("s")]
        public List<RaidLocationStoryTypeStep> Steps;

        [Json("r")]
        public List<RaidLocationType> RaidLocationTypes;

        /// <summary>
        /// Returns the first step in list order whose StepId is larger than lastStepId, or null
        /// when there is none.
        /// </summary>
        public RaidLocationStoryTypeStep GetNextStep(int lastStepId)
        {
            return Steps.FirstOrDefault(s => s.StepId > lastStepId);
        }
    }
}
