/*
 * Edits a force-login configuration through bindable properties. OnEnabled copies
 * AppViewModel.Config.ForceLoginConfig into those properties when force login is active and clears
 * them otherwise. DoLogin validates the cluster id, writes each field back into that same config
 * object and asks the config to apply it. On success it requests a restart with the config's login
 * parameters, and each failure is reported with a message box.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ForceLoginPopupContenxt : PopupContext
    {
        public readonly StringProperty SocialId = new StringProperty();
        public readonly StringProperty Password = new StringProperty();
        public readonly BoolProperty PasswordIsMd5 = new BoolProperty();
        public readonly StringProperty AuthKey = new StringProperty();
        public readonly StringProperty Email = new StringProperty();
        public readonly StringProperty ClusterId = new StringProperty();

        protected override void OnEnabled()
        {
            // Only an active force login pre-fills the fields; otherwise they start empty with the
            // MD5 flag off.
            if (AppViewModel.Config.ForceLoggedIn)
            {
                var config = AppViewModel.Config.ForceLoginConfig;
                SocialId.Set(config.SocialId);
                PasswordIsMd5.Set(config.PassIsMd5);
                Password.Set(config.Password);
                AuthKey.Set(config.AuthSecurityKey);
                Email.Set(config.Email);
                ClusterId.Set(config.ClusterId);
            }
            else
            {
                // The string cast selects which Set overload receives the null.
                SocialId.Set((string)null);
                PasswordIsMd5.Set(false);
                Password.Set((string)null);
                AuthKey.Set((string)null);
                Email.Set((string)null);
                ClusterId.Set((string)null);
            }
        }

        public void DoLogin()
        {
            int clusterId;
            // ClusterId is the only field parsed. "12" becomes 12, while empty or non-numeric text
            // stops here before the config is touched.
            if(!int.TryParse(ClusterId, out clusterId))
            {
                AppViewModel.Dialogs.OpenMessageBox("Failed to force login: invalid clusterId",
                    DialogResult.Ok, true, null);
                return;
            }

            // The values go straight into the shared config object, so they remain there even when
            // applying fails below.
            var config = AppViewModel.Config.ForceLoginConfig;
            config.SocialId = SocialId;
            config.PassIsMd5 = PasswordIsMd5;
            config.Password = Password;
            config.AuthSecurityKey = AuthKey;
            config.Email = Email;
            config.ClusterId = clusterId;

            if(AppViewModel.Config.ApplyForceLoginIfRequired())
            {
                // Falls back to LoginParams.Default() when TryGetLoginParams returns null.
                AppViewModel<Core.Model.Gameplay.Login.ILoginManager>.Impl.RequestRestart(config.TryGetLoginParams()??Core.Model.Gameplay.Login.LoginParams.Default());
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox("Failed to force login: invalid input data",
                    DialogResult.Ok, true, null);
            }
        }

        public void InvertIsMd5()
        {
            // Flips the flag, and DoLogin later copies it into PassIsMd5.
            PasswordIsMd5.Set(!PasswordIsMd5.Value);
        }
    }
}
