using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Logs in with public_profile, user_friends and email, then compares the Facebook user with
    /// the one bound to the current device user. If none is bound yet, it binds the account on the
    /// game server. Result and Message tell the caller which path was taken.
    /// </summary>
    public class LoginAndConnectFacebookCmd : WrapperCmd
    {
        public enum ResultType
        {
            AlreadyBoundToAnotherId,
            AlreadyBoundToThisId,
            SuccessBound,
            NeedsToRebound,
            ConnectionError,
            CanceledRequest
        }

        public string Message;
        public ResultType Result;
        public ConnectFacebookCmd.ConnectFbAccountError ConnectionError;

        public LoginAndConnectFacebookCmd() : base("LoginAndConnectFacebookCmd") {}

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();

            new FacebookLoginCmd(new[] {"public_profile", "user_friends", "email"}, false)
                .IfOk(cmd =>
                {
                    string facebookId = null;
                    DeviceUser deviceUser = AppModel.Auth.GetCurrent();
                    // A missing device user or missing credentials count as no binding.
                    if ((deviceUser != null) && (deviceUser.FacebookCredentials != null)) facebookId = deviceUser.FacebookCredentials.UserId;

                    // No Facebook ID is bound yet, so the outcome is reported by
                    // ConnectFacebookCmd.
                    if (string.IsNullOrEmpty(facebookId))
                    {
                        ConnectAccountWithFacebook();
                        AppModel.Social.Facebook.SetLoginState(false);
                    }
                    else if (!AppModel.Social.Facebook.UserId.Equals(facebookId))
                    {
                        // The device user is bound to a different Facebook user. The fresh login
                        // is not used, and the command ends as an error with a localized message.
                        AppModel.Social.Facebook.SetLoginState(false);
                        Message = Localizer.Instance.Localize("forms-settings-profile-accountBoundToOtherFacebook");
                        Result = ResultType.AlreadyBoundToAnotherId;
                        Notifier.OnError();
                        Notifier.OnFinished();
                    }
                    else
                    {
                        AppModel.Social.Facebook.SetLoginState(true);
                        Result = ResultType.AlreadyBoundToThisId;
                        Notifier.OnOk();
                        Notifier.OnFinished();
                    }

                })
                .IfError(cmd =>
                {
                    // Every login failure is reported as CanceledRequest, with the login command's
                    // text as Message.
                    AppModel.Social.Facebook.SetLoginState(false);
                    Result = ResultType.CanceledRequest;
                    Message = cmd.ResultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                })
                .Execute();
        }

        private void ConnectAccountWithFacebook()
        {
            new ConnectFacebookCmd(null, true)
                .IfOk(c =>
                {
                    ConnectFacebookCmd cmd = (ConnectFacebookCmd)c;
                    ConnectFacebookCmd.ConnectFbAccountError error = cmd.ResultDto.Error;
                    if (error == null)
                    {
                        AppModel.Social.Facebook.SetLoginState(true);
                        Result = ResultType.SuccessBound;
                        Notifier.OnOk();
                        Notifier.OnFinished();
                    }
                    else
                    {
                        // The server answered but reported a binding error. The login state stays
                        // true, the error is kept in ConnectionError for the caller, and the
                        // result is NeedsToRebound.
                        AppModel.Social.Facebook.SetLoginState(true);
                        Result = ResultType.NeedsToRebound;
                        ConnectionError = error;
                        Notifier.OnError();
                        Notifier.OnFinished();
                    }
                })
                .IfError(cmd =>
                {
                    // Here the request itself failed, as opposed to the server refusing the
                    // binding.
                    AppModel.Social.Facebook.SetLoginState(false);
                    Result = ResultType.ConnectionError;
                    Notifier.OnError();
                    Notifier.OnFinished();
                })
                .Execute();
        }
    }
}
