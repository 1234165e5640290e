/*
 * Requests the user notes around a map position within a given radius; on success the returned
 * notes are merged into AppModel.UserNotes, where other code reads them.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Map.Commands
{
    public class GetFreeUsersMapCmd : GameCmd<GetFreeUsersMapCmd.Input, GetFreeUsersMapCmd.Output>
    {
        public GetFreeUsersMapCmd(MapPos position, int radius)
        {
            Init("GetFreeUsersMap", new Input{Position = position, Radius = radius});
        }

        protected override void OnOk(Output result)
        {
            AppModel.UserNotes.Update(result.UserNotes);
        }

        public class Input
        {
            [Json("p")]
            public MapPos Position;

            [Json("r")]
            public int Radius;
        }

        public class Output
        {
            [Json("n")]
            public List<UserNote> UserNotes;
        }
    }
}
