/*
 * Drives the login popup: Set prefills the email and a placeholder password from the optional
 * State, shows a continue block whose content depends on how many saved users AppModel.Auth
 * reports, and reads whether Facebook and Viber can be used. Most user actions end by asking the
 * login manager to restart with a LoginParams for the chosen route: an email with a password hash,
 * a saved cluster, a new game on a chosen cluster, Facebook or Viber. When a choice needs a
 * cluster and there is not exactly one, a server selection popup opens with one of this class's
 * handlers as its callback. ShowMode switches the view between the main page and the Braredex ID
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Authorization;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class AuthorizationContext : PopupContext<AuthorizationContext.State>
    {
        #region State class
        /// <summary>
        /// Optional input passed when the popup opens; every read of it checks CurrentState for
        /// null first.
        /// </summary>
        public class State
        {
            /// <summary>
            /// When true, Set opens the popup on the Braredex ID page, and OnBackClick restarts
            /// login instead of going back to the main page.
            /// </summary>
            public bool BraredexIdMode = false;
            public string Email;
            /// <summary>
            /// A hash computed earlier; OnEnter sends it as it is instead of hashing the password
            /// field again.
            /// </summary>
            public string PasswordHash;
        }
        #endregion

        #region Enums
        /// <summary>
        /// The values are stored in ShowMode as ints.
        /// </summary>
        public enum Mode
        {
            Main = 0,
            LoginWithPlId = 1
        }
        #endregion


        /// <summary>
        /// Hash carried over from State; it lasts only until the user edits the password field,
        /// after which OnEnter hashes the typed text.
        /// </summary>
        private string _passwordHash;

        #region Properties
        public readonly IntProperty ShowMode = new IntProperty();

        public readonly StringProperty Email = new StringProperty();
        public readonly StringProperty Password = new StringProperty();

        public readonly BoolProperty IsAdditionalInfoAvaliable = new BoolProperty();
        public readonly StringProperty AdditionalInfoText = new StringProperty();

        public readonly BoolProperty IsContinueBlockAvaliable = new BoolProperty();
        /// <summary>
        /// True only when exactly one saved user exists; in that case that user's note is loaded
        /// into the continue block.
        /// </summary>
        public readonly BoolProperty IsContinueBlockUserAvaliable = new BoolProperty();
        public readonly BoolProperty IsContinueBlockUserInLoading = new BoolProperty();
        public readonly BoolProperty IsUserLoadingFailed = new BoolProperty();

        public readonly BoolProperty ContinueBlockUserHasFacebook = new BoolProperty();
        public readonly BoolProperty ContinueBlockUserHasBraredexId = new BoolProperty();
        public readonly BoolProperty ContinueBlockUserHasViber = new BoolProperty();

        public readonly UserNoteContext ContinueBlockUser = new UserNoteContext();
        public readonly StringProperty ContinueInfoText = new StringProperty();

        public readonly BoolProperty CanUseFacebok = new BoolProperty();

        public readonly BoolProperty ShowViberButton = new BoolProperty();
        #endregion

        #region Init
        public AuthorizationContext()
        {
        }

        protected override void Set()
        {
            Email.Set(GetEmail());
            _passwordHash = GetPasswordHash();
            // The stored password is never shown; a non-empty placeholder stands in for the stored
            // hash, so the empty-password check in OnEnter passes without retyping.
            Password.Set(!string.IsNullOrEmpty(_passwordHash) ? "fake_pass" : string.Empty);

            IsAdditionalInfoAvaliable.Set(true);
            AdditionalInfoText.SetLocalizedValue("forms-autorization-additionalLoginInfo");

            // Zero saved users leaves the whole continue block hidden. One user shows that user's
            // note and the single-user text. Two or more show only the several-users text.
            var usersCount = AppModel.Auth.GetUsersCount();

            if (usersCount > 0)
            {
                IsContinueBlockAvaliable.Set(true);

                string info;

                var isSingleUser = usersCount == 1;
                IsContinueBlockUserAvaliable.Set(isSingleUser);

                if (isSingleUser)
                {
                    LoadUserNote(AppModel.Auth.GetFirstBlock());

                    info = Localizer.Instance.Localize("forms-autorization-continueBlock_singleUser");
                }
                else
                {
                    info = Localizer.Instance.Localize("forms-autorization-continueBlock_severalUsers");
                }

                ContinueInfoText.Set(info);
            }

            CanUseFacebok.Set(AppViewModel.Facebook.CanUse);

            ShowViberButton.Set(AppViewModel.Viber.IsAvailable);

            // This is subscribed after the placeholder is set above, so that first assignment does
            // not clear the stored hash. Any later edit does clear it, so OnEnter hashes what was
            // typed.
            Password.OnChange += () => _passwordHash = null;

            AppModel.Advertising.Report(Assets.Core.Model.Common.Advertising.Enum.EAdvertisingEvent.LoginScreen);

            if (CurrentState != null && CurrentState.BraredexIdMode)
            {
                ShowMode.Set((int)Mode.LoginWithPlId);
            }
        }
        #endregion

        #region Login by official account
        /// <summary>
        /// Checks, in this order, for an empty email, a bad email format and an empty password, and
        /// shows only the first failure in a message box. On success it restarts login with the
        /// trimmed email and a password hash.
        /// </summary>
        public void OnEnter()
        {
            string note = null;

            if (string.IsNullOrEmpty(Email.Value))
            {
                note = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
            }
            else if (!AuthenticateCmd.EmailRegex.IsMatch(Email.Value))
            {
                note = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
            }
            else if (string.IsNullOrEmpty(Password.Value))
            {
                note = Localizer.Instance.Localize("forms-registration-errorEmptyPass");
            }

            if (!string.IsNullOrEmpty(note))
            {
                AppViewModel.Dialogs.OpenMessageBox(note, DialogResult.Ok);
                return;
            }

            // A stored hash that is still present is used. Otherwise the typed password is
            // MD5-hashed here, so LoginParams carries only a hash.
            var passwordHash = !string.IsNullOrEmpty(_passwordHash)
                ? _passwordHash
                : SignatureUtils.GetMd5Hash(Password.Value);

            AppModel.Advertising.Logout();
            // The email is trimmed only here; the checks above ran on the untrimmed value.
            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Global(Email.Value.Trim(), passwordHash));
        }

        public void OnForgotPassword()
        {
            // Asks the server for the forgot-password link and opens it in the system browser only
            // when the command succeeds.
            var getAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ForgotPassword);
            getAction.IfOk(cmd => UnityEngine.Application.OpenURL(getAction.Link)).Execute();
        }
        #endregion


        #region New game, Continue - Input
        /// <summary>
        /// With exactly one cluster, the server list is skipped and the new-game check runs at
        /// once. A null, empty or multi-cluster list opens server selection, with
        /// OnNewGameClusterSelected as the callback.
        /// </summary>
        public void OnNewGame()
        {
            var clusters = AppModel.Auth.GetClusters();

            if (clusters != null && clusters.Count == 1)
            {
                OnNewGameClusterSelected(clusters.FirstOrDefault());
            }
            else
            {
                AppViewModel.Popups.CloseAllPopups();
                AppViewModel.Popups.Open(PopupType.ServerSelectionPopup, new ServerSelectionPopupContext.State
                {
                    OnClusterSelect = OnNewGameClusterSelected
                });
            }
        }

        /// <summary>
        /// With one saved user, the restart targets that user's cluster directly. With several,
        /// server selection opens in its continue view and passes the chosen cluster to
        /// OnContinueClusterSelected.
        /// </summary>
        public void OnContinueGame()
        {
            var usersCount = AppModel.Auth.GetUsersCount();
            if (usersCount <= 0)
            {
                return;
            }

            if (usersCount == 1)
            {
                var block = AppModel.Auth.GetFirstBlock();
                AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Cluster(block.Cluster.Id));
            }
            else
            {
                AppViewModel.Popups.CloseAllPopups();
                AppViewModel.Popups.Open(PopupType.ServerSelectionPopup, new ServerSelectionPopupContext.State
                {
                    ViewState = ServerSelectionPopupContext.ViewState.Countinue,
                    OnClusterSelect = OnContinueClusterSelected
                });
            }
        }
        #endregion

        #region Facebook
        public void OnFacebookLogin()
        {
            // Any previous Facebook session is logged out before the new login starts;
            // LoginWithFacebook runs as the completion callback.
            AppViewModel.Facebook.Logout();

			AppViewModel.Facebook.Login(LoginWithFacebook);
        }
        #endregion

        #region Viber
        public void OnViberLogin()
        {
            // Same logout-then-login order as Facebook, ending in LoginWithViber.
            AppViewModel.Viber.Logout();

            AppViewModel.Viber.Login(LoginWithViber);
        }
        #endregion

        #region Support
        public void OnSupport()
        {
            AppViewModel.KayakoSupport.OpenSupportForm(null);
        }
        #endregion

        #region Login form
        public void OnOpenLoginForm()
        {
            AppViewModel.Forms.Open(FormType.LoginForm,
                new LoginContext.State {ShowState = LoginContext.State.Operation.LinkAccount});

            AppViewModel.Forms.Close();
        }
        #endregion

        #region Work with Braredex ID
        public void OnBraredexLogin()
        {
            ShowMode.Set((int)Mode.LoginWithPlId);
        }

        /// <summary>
        /// In Braredex ID mode, going back restarts login with default options when the auth model
        /// already has state, and with interaction required when it does not. Outside that mode it
        /// only switches the view back to the main page.
        /// </summary>
        public void OnBackClick()
        {
            if (CurrentState != null && CurrentState.BraredexIdMode)
            {
                var backAuthOption = AppModel.Auth.HasState() ? AuthOption.Default : AuthOption.InteractionRequired;
                AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.With(backAuthOption));
            }
            else
            {
                ShowMode.Set((int) Mode.Main);
            }
        }
        #endregion

        #region Common work

        /// <summary>
        /// Logs out of Facebook, Viber and advertising, then builds NewGame params with ForceLogin
        /// for the chosen cluster.
        /// </summary>
        private void LoginWithNewUser(int clusterId)
        {
            AppViewModel.Facebook.Logout();
            AppViewModel.Viber.Logout();
            AppModel.Advertising.Logout();
            LoginWithNewUserEnding(LoginParams.NewGame(AuthOption.ForceLogin, clusterId));
        }

        /// <summary>
        /// Virtual, so a subclass can change how the new-game restart is carried out; the base
        /// closes all popups and restarts with the given params.
        /// </summary>
        protected virtual void LoginWithNewUserEnding(LoginParams loginParams)
        {
            AppViewModel.Popups.CloseAllPopups();
            AppViewModel.RestartAndContinue(loginParams);
        }

        private static void LoginWithFacebook()
        {
            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Facebook());
        }

        private static void LoginWithViber()
        {
            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Viber());
        }

        private string GetEmail()
        {
            return CurrentState != null && CurrentState.Email != null 
                ? CurrentState.Email
                : String.Empty;
        }

        /// <summary>
        /// Returns the stored hash only when State and its Email are both non-null, and an empty
        /// string otherwise. Set treats an empty or null result as no stored hash.
        /// </summary>
        private string GetPasswordHash()
        {
            return CurrentState != null && CurrentState.Email != null
                ? CurrentState.PasswordHash
                : String.Empty;
        }

        /// <summary>
        /// Fills the continue block from one saved cluster block. The credential flags come from
        /// its non-guest account. The note of the user picked by priority is fetched from that
        /// block's cluster without a session and without error popups.
        /// </summary>
        private void LoadUserNote(ClusterBlock block)
        {
            if (block == null)
            {
                return;
            }

            if (block.NonGuest != null)
            {
                ContinueBlockUserHasFacebook.Set(block.NonGuest.FacebookCredentials != null);
                ContinueBlockUserHasBraredexId.Set(block.NonGuest.GlobalCredentials != null);

                // When Viber is unavailable, the Viber flag is left as it was.
                if (AppViewModel.Viber.IsAvailable)
                {
                    ContinueBlockUserHasViber.Set(block.NonGuest.ViberCredentials != null);
                }
            }

            var user = block.GetUserByPriority();

            var cmd = new UserGetNotesCmd(new List<string> { AuthManager.CreateSocialId(user.Credentials.Id) }, false);
            cmd.SetCluster(block.Cluster.Id)
                .IgnoreSession()
                .DisableErrorPopup()
                .IfStarting(x =>
                {
                    // IsContinueBlockUserInLoading is raised here and lowered again in IfFinished.
                    IsContinueBlockUserInLoading.Set(true);
                })
                .IfOk(x =>
                {
                    UserNote note = null;
                    var notes = ((UserGetNotesCmd)x).Response.Dto;

                    if (notes != null && notes.Notes != null)
                    {
                        // Only the first note in the response is used. A missing list gives a null
                        // note, which is still passed on together with the cluster id.
                        note = notes.Notes.FirstOrDefault();
                    }

                    ContinueBlockUser.SetStatic(note, block.Cluster.Id);
                })
                .IfError(() =>
                {
                    IsUserLoadingFailed.Set(true);
                })
                .IfFinished(() =>
                {
                    IsContinueBlockUserInLoading.Set(false);
                })
                .Execute();
        }

        private void OnNewGameClusterSelected(GameCluster cluster)
        {
            // A cluster that already holds a guest account needs a Yes in the warning before a new
            // user is created; any other answer does nothing.
            if (AppModel.Auth.HasGuest(cluster.Id))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-login-hasGuestAccountWarning"), DialogResult.Yes | DialogResult.No, false,
                    result =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            LoginWithNewUser(cluster.Id);
                        }
                    });
            }
            else
            {
                LoginWithNewUser(cluster.Id);
            }
        }
        #endregion

        #region Other

        private void OnContinueClusterSelected(GameCluster cluster)
        {
            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Cluster(cluster.Id));
        }
        #endregion
    }
}
