using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.SectorScene.Treasure;
using Json;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// A server copy of user data merged into the local one (IUpdatable): CalcHash tells whether
    /// the merge changed the data, and Update rebuilds what hangs on the changed fields.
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

        /// <summary>
        /// The invited friends, read twice from the same answer, hash alike.
        /// </summary>
        [Fact]
        public void InvitationData_ReadTwice_HashesAlike()
        {
            const string invitations = "{\"a\": [{\"i\": \"10\", \"u\": 2001, \"n\": \"Ironclad\", \"c\": 1}], \"r\": [{\"i\": \"11\", \"n\": \"Falcon\"}], \"i\": 2}";

            Assert.Equal(invitations.FromJsonStr<UserInvitationData>().CalcHash(), invitations.FromJsonStr<UserInvitationData>().CalcHash());
        }

        /// <summary>
        /// Treasure data from the server with a box for the user puts that box in the user's pool.
        /// </summary>
        [Fact]
        public void TreasureUpdate_WithANewUserBox_RefillsTheUsersBoxes()
        {
            ServerUser.Started(() =>
            {
                using (var user = AppModel.EditUser())
                {
                    Assert.Null(user.Treasure.UserBoxesQuantity);

                    user.RawGameData.TreasureData.Update(user, new UserTreasureData { UserBoxesQuantity = new Resources { Money = 1 } });

                    Assert.Equal(1, user.Treasure.GetBoxesForSlotId(user.Id, 1).Money);
                }
            });
        }
    }
}
