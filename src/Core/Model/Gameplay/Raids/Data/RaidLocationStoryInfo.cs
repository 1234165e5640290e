/*
 * Tags a raid location with the story and step it belongs to.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class RaidLocationStoryInfo
    {
        [Json("i")]
        public int StoryId;

        [Json("s")]
        public int StepId;
    }
}
