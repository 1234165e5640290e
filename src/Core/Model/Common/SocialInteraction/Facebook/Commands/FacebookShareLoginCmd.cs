/*
 * Asks for additional publish permissions by running FacebookLoginCmd with the publish flag and
 * relaying its outcome. On success, the requested permissions are appended to the cached account
 * permissions. The inner command's finish handler copies its ResultDto and ends this command.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;


namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    public class FacebookShareLoginCmd : WrapperCmd<string>
    {
        private readonly IEnumerable<string> _permissions;

        public FacebookShareLoginCmd(IEnumerable<string> permissions)
            : base("FacebookShareLoginCmd")
        {
            _permissions = permissions;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            var loginCmd = new FacebookLoginCmd(_permissions, true);
            loginCmd.IfOk(cmd =>
                              {
                                  // The permissions recorded are the ones requested, not ones read
                                  // back from the SDK.
                                  AppModel.Social.Facebook.AccountInfo.Permissions.Append(_permissions);
                                  Notifier.OnOk();
                              }).
                IfError(cmd =>
                        {
                            Notifier.OnError();
                        }).
                IfFinished(cmd =>
                           {
                               // This is the only OnFinished call for this command.
                               // FacebookLoginCmd notifies OK or error before it finishes, so the
                               // OK and error handlers above run first.
                               ResultDto = cmd.ResultDto;
                               Notifier.OnFinished();
                           }).Execute();
        }
    }
}
