using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Sends the friends' ids to the game server, then loads notes for those same ids and stores
    /// the note ids as the user's friends. Error popups are off in both steps. A failure in either
    /// step ends the command with FaultDto set.
    /// </summary>
    public class SetFriendUserIdsCmd : WrapperCmd
    {
        private class RealCmd : GameCmdNoResult<List<string>>
        {
            public RealCmd(List<string> ids)
            {
                Init("SetFriendUserIds", ids);
            }

            protected override void OnOk()
            {
            }
        }

        private readonly List<string> _userIds;

        public SetFriendUserIdsCmd(List<string> ids)
            : base("SetFriendUserIds")
        {
            _userIds = ids;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            var command = new RealCmd(_userIds);
            command
                .DisableErrorPopup()
                .IfOk(cmd => LoadNotes())
                .IfError(cmd => OnError(cmd.Response.FaultDto))
                .Execute();
        }

        private void LoadNotes()
        {
            var cmd = new UserGetNotesCmd(_userIds);
            cmd
                .DisableErrorPopup()
                .IfOk(c =>
                      {
                          var getNotes = (UserGetNotesCmd) c;
                          var data = getNotes.Response.Dto;
                          // A response without notes still counts as success. It leaves the stored
                          // friend list unchanged rather than clearing it.
                          if (data == null || data.Notes == null)
                          {
                              OnOk(null);
                          }
                          else
                          {
                              OnOk(data.Notes.Select(n => n.Id));
                          }
                      })
                .IfError(c => OnError(c.Response.FaultDto))
                .Execute();
        }

        private void OnOk(IEnumerable<long> friendUserIds)
        {
            using (var user = AppModel.EditUser())
            {
                if (friendUserIds != null)
                {
                    user.KnownUsers.SetFriendUserIds(friendUserIds);
                }
            }

            Notifier.OnOk();
            Notifier.OnFinished();
        }

        private void OnError(FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }
    }
}
