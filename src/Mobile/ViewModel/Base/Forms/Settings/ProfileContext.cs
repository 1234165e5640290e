/*
 * Shows the player's profile state on a settings screen as observable properties and handles that
 * screen's buttons. Subscribe registers the Facebook login/logout, info-update and init events
 * with Subscriber. EnableChildren turns on the nested virality, Google Play Games and Viber
 * contexts. Refresh rebuilds the authorization, approval, name, email and logout-text properties
 * from the current device user, and then calls SetFacebookLoginInfo to derive the Facebook flags
 * from them. The action handlers open forms, run commands whose success callbacks open links or
 * dialogs, or ask the login manager to restart the login.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Authorization;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.Virality;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class ProfileContext : RefreshableContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Email = new StringProperty();
        public readonly StringProperty NotAuthorizedTextInfo = new StringProperty();
        public readonly BoolProperty IsAuthorized = new BoolProperty();
        public readonly BoolProperty IsApproved = new BoolProperty();
        public readonly BoolProperty IsLoginFromFacebookAndPlidExists = new BoolProperty();
        public readonly BoolProperty IsAnyAuthorized = new BoolProperty();
        public readonly StringProperty LogoutInfoText = new StringProperty();
        public readonly ViberContext Viber = new ViberContext();
        public readonly GooglePlayGamesContext GooglePlayGames = new GooglePlayGamesContext();
        public readonly ViralityInfoTabContext ViralityBlock = new ViralityInfoTabContext();

        public readonly BoolProperty FacebookIsAuthenticated = new BoolProperty();
        public readonly BoolProperty FacebookInited = new BoolProperty();
        public readonly BoolProperty CanUseFacebook = new BoolProperty();

        #region Construction

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(AppModel.Social.Facebook.OnLogInOut);
            Subscriber.Enable(AppModel.Social.Facebook.OnInfoUpdate);
            Subscriber.Enable(AppModel.Social.Facebook.OnInit);
        }

        protected override void EnableChildren()
        {
            // Titles mode is switched off on the virality block before that block is enabled.
            this.ViralityBlock.SetBlockTitlesMode(false);
            this.ViralityBlock.Enable();
            this.GooglePlayGames.Enable();
            this.Viber.Enable();
        }
        #endregion

        #region Refreshing
        protected override void Refresh(UserReadGuard user)
        {
            var deviceUser = AppModel.Auth.GetCurrent();
            // Only global credentials count as authorized here, so a guest or a user who is
            // connected only through Facebook gets false.
            var isAauthorized = deviceUser.GlobalCredentials != null;

            IsAuthorized.Set(isAauthorized);
            // Approval matters only for authorized users. An unauthorized user always gets true,
            // and an authorized user gets the stored IsApproved flag. So global credentials with
            // IsApproved false give false.
            IsApproved.Set(!isAauthorized || AppModel.Settings.SocialUser.Data.IsApproved);

            FacebookInited.Set(AppModel.Social.Facebook.IsInited);
            // This covers either login route. For example, a Facebook-only user has IsAuthorized
            // false but IsAnyAuthorized true.
            IsAnyAuthorized.Set(IsAuthorized || AppViewModel.Facebook.IsConnected);

            if (IsAnyAuthorized)
            {
                // Name and Email are filled independently. A Facebook-only user gets the social
                // full name and an empty email, and a global-only user gets an empty name and the
                // credential email.
                Name.Set(!AppViewModel.Facebook.IsConnected ? string.Empty : AppModel.Settings.SocialUser.Data.FullName);
                Email.Set(deviceUser.GlobalCredentials == null ? string.Empty : deviceUser.GlobalCredentials.Email);
                LogoutInfoText.SetLocalizedValue("forms-settings-logout_description_nonGuest");
            }
            else
            {
                // Name and Email are not cleared on this branch, so they keep whatever the last
                // authorized refresh set.
                LogoutInfoText.SetLocalizedValue("forms-settings-logout_description_guest");
            }
            // This must run after IsAuthorized is set, because SetFacebookLoginInfo reads it.
            SetFacebookLoginInfo();
        }

        private void SetFacebookLoginInfo()
        {
            CanUseFacebook.Set(AppViewModel.Facebook.CanUse);
            FacebookIsAuthenticated.Set(AppViewModel.Facebook.IsConnected);
            // True only without global credentials, with Facebook connected and a nonzero
            // BraredexGlobalId. It relies on IsAuthorized and FacebookIsAuthenticated being set
            // before it.
            IsLoginFromFacebookAndPlidExists.Set(!IsAuthorized && FacebookIsAuthenticated && AppModel.Settings.SocialUser.Data.BraredexGlobalId != 0);
            // The Facebook-login info key is chosen only in the Facebook-with-global-id case
            // above; every other case gets the general profile info key.
            NotAuthorizedTextInfo.Set(!IsLoginFromFacebookAndPlidExists ? "forms-settings-profile-info" : "forms-settings-profile-fbLoginInfo");
        }
        #endregion
        #region User actions
        /// <summary>
        /// Opens the virality form if a ViralityGenerator already exists. Otherwise it opens the
        /// building info form for buying one, in the slot the sector suggests.
        /// </summary>
        public void OnInviteFriends()
        {
            UserRef<SceneObject> building;
            int? id;
            bool hasBuilding;
            // All user data is read inside the read guard. The building is held as a UserRef, and
            // the forms are opened only after the guard is disposed.
            using (var user = AppModel.ReadUser())
            {
                var target = user.Sector.GetBuildingByType(SceneObjectTypeId.ViralityGenerator, 0);
                hasBuilding = target != null;
                if (!hasBuilding)
                {
                    // When no generator is built, the buying object for the generator type takes
                    // its place, so the building info form still has a target.
                    target = user.Buying.GetBuyingObject(StaticData.GetObjectType(SceneObjectTypeId.ViralityGenerator));
                }

                building = UserRef.Make(user, target);
                // The slot id is computed in both cases but is used only when the building info
                // form is opened.
                id = user.Sector.GetTargetSlot(SceneObjectTypeId.ViralityGenerator);
            }

            if (hasBuilding)
            {
                AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State(ViralityContext.Tab.ViralityInfo));
            }
            else 
            {
                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(building) { SlotId = id });
            }
        }

        public void OnChangeEmail()
        {
            var linkAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ChangeEmail);
            // The link comes from the server command, and a browser URL is opened only if the
            // command succeeds.
            linkAction.IfOk(cmd => Application.OpenURL(linkAction.Link)).Execute();
        }

        public void OnChangePassword()
        {
            var linkAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ChangePassword);
            linkAction.IfOk(cmd => Application.OpenURL(linkAction.Link)).Execute();
        }

        public void OnSendNewEmail()
        {
            var cmd = new SendConfirmationEmailCmd();
            // A message box confirms that the email was sent. It appears only when the command
            // succeeds.
            cmd.IfOk(c => AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("forms-settings-profile-confirmationEmailSent"),
                DialogResult.Ok, true, null, null, null, false, ButtonColor.Red)).Execute();
        }

        public void OnLogoutWithoutLogout()
        {
            // Asks for a login restart that requires user interaction, without running LogoffCmd
            // or clearing any social session first.
            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.With(AuthOption.InteractionRequired));
        }

        public void OnLogout()
        {
            var currentUser = AppModel.Auth.GetCurrent();
            // Without a current device user, no dialog is shown.
            if (currentUser == null) return;

            // Guests and non-guests see different confirmation texts.
            var locKey = !currentUser.IsGuest ? "popup-logoutConfirmation-text_nonGuest" : "popup-logoutConfirmation-text_guest";

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(locKey),
                DialogResult.Ok | DialogResult.Cancel, true, result =>
                {
                    // Any result other than Ok, including Cancel, leaves the session untouched.
                    if (result != DialogResult.Ok) return;

                    var logoutCmd = new LogoffCmd();
                    // The Viber, Facebook and advertising logouts and the restart happen only
                    // after LogoffCmd succeeds. A failed logoff leaves every session as it was.
                    logoutCmd.IfOk(cmd =>
                    {
                        AppViewModel.Viber.Logout();
                        AppViewModel.Facebook.Logout();
                        AppModel.Advertising.Logout();
                        AppViewModel<ILoginManager>.Impl.RequestRestart(
                            LoginParams.With(AuthOption.InteractionRequired));
                    }).Execute();
                },
                null, null, false, ButtonColor.Red);
        }
        #endregion

        public void OnCreateAccount()
        {
            AppViewModel.Forms.Open(FormType.RegistrationForm, null);
        }
        public void OnSignIn()
        {
            AppViewModel.Forms.Open(FormType.LoginForm,
                new LoginContext.State { ShowState = LoginContext.State.Operation.LoginWithAccount });
        }

        public void OnUserExistingAccount()
        {
            AppViewModel.Forms.Open(FormType.LoginForm,
                new LoginContext.State { ShowState = LoginContext.State.Operation.LinkAccount });
        }

        public void FacebookLogout()
        {
            // Unlike OnLogout, this ends only the Facebook session, after confirmation, and
            // requests no restart.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-logoutConfirmation-facebookLogout"),
                DialogResult.Ok | DialogResult.Cancel, true, result =>
                {
                    if (result != DialogResult.Ok) return;
                    AppViewModel.Facebook.Logout();
                },
                null, null, false, ButtonColor.Red);
        }

        public void FacebookLogIn()
        {
            AppViewModel.Facebook.LoginAndConnect();
        }
    }
}
