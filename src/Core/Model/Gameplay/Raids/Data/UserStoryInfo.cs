/*
 * StepId of the last completed step in one story.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class UserStoryInfo
    {
        [Json("s")]
        public int CompletedStep;
    }
}
