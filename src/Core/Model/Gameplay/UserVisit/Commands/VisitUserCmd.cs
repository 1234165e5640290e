/*
 * Switches the user being visited. Visiting one's own id or the demo user swaps the view locally
 * inside an edit scope and reports OnOk only if the visited user actually changed. Any other id is
 * sent to the server through the nested command, whose OnOk replaces the visited user with the
 * returned game data. OnStarting is raised first, and every branch ends with OnFinished, including
 * the error branch.
 */
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;
using JsonProperty = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.UserVisit.Commands
{
    public class VisitUserCmd : WrapperCmd<VisitUserCmd.Input, VisitUserCmd.Output>
    {
        public VisitUserCmd(long userId) : base(CmdHandlerNames.VisitUser)
        {
            Dto = new Input
            {
                UserId = userId,
                VisitorUserId = AppModel.UserId,
            };
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            if (Dto.UserId == AppModel.UserId)
            {
                using (var user = AppModel.EditUser())
                {
                    var changed = user.CurrentUser.SetPlayerUser();
                    if (changed)
                    {
                        // Choosing the user already visited skips OnOk but still reaches
                        // OnFinished.
                        Notifier.OnOk();
                    }
                    Notifier.OnFinished();
                }
            }
            else if (Dto.UserId == AppModel.DemoUser.UserId)
            {
                using (var user = AppModel.EditUser())
                {
                    var changed = user.CurrentUser.SetDemoUser();
                    if (changed)
                    {
                        Notifier.OnOk();
                    }
                    Notifier.OnFinished();
                }
            }
            else
            {
                var cmd = new VisitUserCmdInternal(Dto.UserId);
                cmd
                    .IfOk(_ =>
                        {
                            Notifier.OnOk();
                            Notifier.OnFinished();
                        })
                    .IfError(_ =>
                        {
                            // The inner command's fault is copied here so that callers of this
                            // outer command can read it.
                            FaultDto = cmd.Response.FaultDto;
                            Notifier.OnError();
                            Notifier.OnFinished();
                        }
                    ).Execute();
            }
        }

        public class Input
        {
            /// <summary>
            /// The short keys are the field names on the wire.
            /// </summary>
            [JsonProperty("v")]
            public long VisitorUserId;
            [JsonProperty("i")]
            public long UserId;
        }

        public class Output
        {
            [JsonProperty("i")]
            public long UserId;
            [JsonProperty("g")]
        	public UserGameData GameData;
        }

        private class VisitUserCmdInternal : GameCmd<Input, Output>
        {
            public VisitUserCmdInternal(long userId)
            {
                // The target's segment is read from the locally known user notes and attached to
                // the request.
                var segmentId = AppModel.UserNotes[userId].SegmentId;

                // Sent under VisitUser3, using the same Input shape as the outer command.
                Init(CmdHandlerNames.VisitUser3, new Input
                {
                    UserId = userId,
                    VisitorUserId = AppModel.UserId,
                }).SetSegment(segmentId);
            }

            protected override void OnOk(Output result)
            {
                using (var access = AppModel.EditUser())
                {
                    // Replaces the visited user, inside an edit scope, with one built from the id
                    // and game data the server returned.
                    access.CurrentUser.Set(new User(result.UserId, null, result.GameData));
                }
            }
        }
    }
}
