/*
 * Binds Google Play Games support and sign-in state for the UI and handles login, logout and
 * achievements. Refresh reads both flags from the service, and Subscribe listens to its
 * login-status event. Login results are also written straight to the authenticated flag from the
 * callback, and a successful login processes social achievements.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using DialogResult = Assets.Core.ViewModel.Common.Misc.DialogResult;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class GooglePlayGamesContext : RefreshableContext
    {
        public readonly BoolProperty GooglePlayIsAvailable = new BoolProperty();
        public readonly BoolProperty GooglePlayIsAuthenticated = new BoolProperty();

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(AppModel.Social.GooglePlay.OnLoginStatusChaged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            GooglePlayIsAvailable.Set(AppModel.Social.GooglePlay.IsSupported);
            GooglePlayIsAuthenticated.Set(AppModel.Social.GooglePlay.IsAuthenticated);
        }

        public void OnLogin()
        {
            // On failure, granted picks the message: true gives the login-error text, false the
            // not-granted text, shown in an OK dialog with a red button.
            AppModel.Social.GooglePlay.ForceLogin((success, granted) =>
            {
                // Written directly from the callback rather than waiting for the next Refresh; on
                // success the user's stats then process social achievements under a read guard.
                GooglePlayIsAuthenticated.Set(success);
                if (!success)
                    AppViewModel.Dialogs.OpenMessageBox(granted
                            ? Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceLoginError")
                            : Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceNotGranted"),
                        DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);

                else
                    using (var user = AppModel.ReadUser())
                        user.Stats.ProcessSocialAchievements();
            });
        }

        public void OnGooglePlusLogout()
        {
            AppModel.Social.GooglePlay.Logout();
            // Cleared at once after logout without waiting for the login-status event.
            GooglePlayIsAuthenticated.Set(false);
        }
        
        public void OnGooglePlayAchievementsClick()
        {
            AppModel.Social.GooglePlay.ShowAchievements();
        }
    }
}
