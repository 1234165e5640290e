/*
 * On a successful server reply, raises change notifications for both the alliance and its city so
 * that listeners can refresh. The input names the alliance, the member, and whether that member
 * may perform city operations.
 */
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class UpdateCityPermissionsCmd : AllianceCmd<UpdateCityPermissionsCmd.Input>
    {
        private readonly Input _input;

        public UpdateCityPermissionsCmd()
        {
            
        }

        protected override void OnOkPartial()
        {
            using (var user = AppModel.EditUser())
            {
                // Both events are queued inside the edit guard's using block, so they go through
                // the guard opened here.
                user.Alliance.OnChanged.Enqueue();
                user.Alliance.City.OnChanged.Enqueue();
            }
        }

        public class Input
        {
            [Json("a")]
            public long AllianceId;

            [Json("u")]
            public long UserId;
            
            [Json("p")]
            public bool CanPerformCityOperations;
        }
    }
}
