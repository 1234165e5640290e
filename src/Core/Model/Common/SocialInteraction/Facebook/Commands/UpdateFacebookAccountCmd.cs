using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Loads Facebook account info, starts a friends refresh, copies the profile fields into the
    /// social user settings, and pushes them to the game server when the app is active.
    /// </summary>
    public class UpdateFacebookAccountCmd : WrapperCmd<string>
    {
        public UpdateFacebookAccountCmd() : base ("UpdateFacebookAccountCmd")
        {
        }

        /// <summary>
        /// True only when the SDK is logged in as the same Facebook user whose credentials the
        /// current auth user holds. A different logged-in account counts as not connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                var activeUser = AppModel.Auth.GetCurrent();
                if (activeUser == null || activeUser.FacebookCredentials == null)
                {
                    return false;
                }
                return AppModel.Social.Facebook.IsLoggedIn && activeUser.FacebookCredentials.UserId == AppModel.Social.Facebook.UserId;
            }
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();

            var cmd = new LoadFacebookAccountInfoCmd();
            cmd.IfOk(c =>
                     {
                         // The friends refresh runs on its own, even when the checks below fail,
                         // and its outcome does not affect this command.
                         new UpdateFacebookFriendsCmd().Execute();

                         if (!IsConnected)
                         {
                             Notifier.OnError();
                             Notifier.OnFinished();
                             return;
                         }

                         var activeFbUser = AppModel.Social.Facebook.AccountInfo;
                         if (activeFbUser == null)
                         {
                             Notifier.OnError();
                             Notifier.OnFinished();
                             return;
                         }

                         var socialData = AppModel.Settings.SocialUser.Data;
                         socialData.FullName = activeFbUser.Name;
                         // Assumes Picture and Picture.Data are present whenever account info is.
                         socialData.PhotoUrl = activeFbUser.Picture.Data.Url;
                         socialData.Sex = activeFbUser.Gender;
                         socialData.ProfileUrl = activeFbUser.LinkToProfile;
                         socialData.FacebookEmail = activeFbUser.Email;

                         // Listeners are notified before the server update, and also when the app
                         // is inactive. In that case the settings change only locally.
                         AppModel.Social.Facebook.OnInfoUpdate.Enqueue();
                         if (AppModel.IsActive)
                         {
                             var updateSocialDataCmd = new UpdateSocialDataCmd(socialData);
                             updateSocialDataCmd
                                 .IfOk(Notifier.OnOk)
                                 .IfError(Notifier.OnError)
                                 .IfFinished(Notifier.OnFinished)
                                 .Execute();
                         }
                         else
                         {
                             Notifier.OnOk();
                             Notifier.OnFinished();
                         }
                     })
                .IfError(() =>
                         {
                             Notifier.OnError();
                             Notifier.OnFinished();
                         })
                .Execute();
        }
    }
}
