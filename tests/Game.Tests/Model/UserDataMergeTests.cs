using Assets.Core.Model.Gameplay.Raids.Data;
using Json;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// A server copy of user data merged into the local one (IUpdatable): CalcHash tells whether
    /// the merge changed the data.
    /// </summary>
    public class UserDataMergeTests
    {
        /// <summary>
        /// A story raid location and the story progress, each read twice from the same answer,
        /// hash alike.
        /// </summary>
        [Fact]
        public void StoryRaidData_ReadTwice_HashesAlike()
        {
            const string location = "{\"i\": 7, \"t\": 1, \"l\": 2, \"r\": {\"i\": 1, \"s\": 2}}";
            const string story = "{\"s\": {\"1\": {\"s\": 2}}}";

            Assert.Equal(location.FromJsonStr<RaidLocation>().CalcHash(), location.FromJsonStr<RaidLocation>().CalcHash());
            Assert.Equal(story.FromJsonStr<UserRaidStoryData>().CalcHash(), story.FromJsonStr<UserRaidStoryData>().CalcHash());
        }
    }
}
