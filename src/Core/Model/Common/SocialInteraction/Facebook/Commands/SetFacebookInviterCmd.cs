using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Invitation.Commands;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Two steps: the auth server resolves the Facebook inviter id to a game user id, then the game
    /// server stores that user as the inviter. The notifier finishes when either step fails or the
    /// second one succeeds.
    /// </summary>
    public class SetFacebookInviterCmd : WrapperCmd
    {
        private class Input
        {
            /// <summary>
            /// "r" and "i" are the wire keys. The fields may be renamed, but the keys must stay as
            /// they are.
            /// </summary>
            [JsonAttribute("r")]
            public string InviterId;
        }

        private class Output
        {
            [JsonAttribute("i")]
            public long? InviterUserId;
        }

        private class RealCmd : BaseAuthExtCmd<Input, Output>
        {
            public RealCmd(string inviterId) : base("SetFacebookInviterExt", true)
            {
                Init(new Input
                {
                    InviterId = inviterId
                });
            }
        }

        private readonly string _fbInviterId;

        public SetFacebookInviterCmd(string fbInviterId)
            : base("SetInviterCmd")
        {
            _fbInviterId = fbInviterId;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            StartAuthCmd();
        }

        private void StartAuthCmd()
        {
            var authCmd = new RealCmd(_fbInviterId);
            authCmd.SwitchNotifierToSyncMode()
                .IfOk(cmd =>
                      {
                          var realAuthCmd = (RealCmd) cmd;
                          var inviterUserId = realAuthCmd.ResultDto.InviterUserId;
                          // A missing game user counts as failure with a null FaultDto, and the
                          // game server step is skipped.
                          if (inviterUserId == null)
                          {
                              OnError(null);
                              return;
                          }

                          StartGameCmd(inviterUserId.Value);
                      })
                .IfError(cmd => OnError(cmd.FaultDto))
                .Execute();
        }

        private void StartGameCmd(long inviterUserId)
        {
            // The resolved game user id is turned into a social id before it is stored.
            var gameCmd = new SetUserInviterCmd(AuthManager.CreateSocialId(inviterUserId), SocialInvitationNetworkId.Facebook);
            gameCmd.SwitchNotifierToSyncMode()
                .IfOk(cmd => OnOk())
                .IfError(cmd => OnError(cmd.Response.FaultDto))
                .Execute();
        }

        private void OnError(FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        private void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }
    }
}
