/*
 * Holds raid story types and finds one step by story id and step id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Raids.Data;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticStoryLocationsData
    {
        public List<RaidLocationStoryType> RaidLocationStoryTypes;

        public StaticStoryLocationsData()
        {
        }

        public RaidLocationStoryTypeStep GetStoryStep(int storyId, int stepId)
        {
            // SingleOrDefault throws if two stories share the id; a missing story returns null
            // before the steps are searched.
            var story = RaidLocationStoryTypes.SingleOrDefault(s => s.StoryId == storyId);
            if (story == null)
            {
                return null;
            }

            // No matching step gives null, and duplicate step ids throw.
            return story.Steps.SingleOrDefault(s => s.StepId == stepId);
        }
    }
}
