/*
 * Runs end-to-end xUnit tests of the account, settings, profile, login, server-switching and
 * main-scene HUD flows, each wrapped in Isolated.Run and LoggedIn.Run so that it starts from a
 * logged-in game. Each test calls the handlers of view-model contexts directly, then polls with
 * session.Until or waits with session.Frames until the UI or the server reacts. It then checks the
 * requests recorded in session.Server.Requests, the server's stored state, the user model read
 * through AppModel, and session.Errors. The private helpers open the settings form on a chosen tab
 * and find open popups and forms by type, pulling their Context property by reflection. Some tests
 * set session.Server.Rewrite to alter one reply and re-sign it before the client receives it.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Settings;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Forms.AllianceSettings;
using Assets.Mobile.ViewModel.Base.Forms.Authorization;
using Assets.Mobile.ViewModel.Base.Forms.PlayerLevelsInfoForm;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Military.Forms.Authorization;
using Assets.Mobile.ViewModel.Military.Forms.Quests;
using Assets.Mobile.ViewModel.Military.Forms.UserInfo;
using Assets.Mobile.ViewModel.Military.Popups;
using Assets.Mobile.Views.Base.Controls;
using Assets.Mobile.Views.Military.Controls.MainScene;
using Assets.Mobile.Views.Military.Forms;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.Military.Controls.LoadingScene;
using Game.Tests.Start;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The jobs of the start and account, the settings and profile, the tutorial and the main
    /// scene's HUD, each run after the login as the program reaches it, against the game server
    /// stand-in (stubs/GameServer/Areas/Account.cs).
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Reads the loading view's context straight after the login, without polling, so the
        /// asserts check the values the view was left with once the main scene took over.
        /// </summary>
        [Fact]
        public void Launch_TheLoadingScreenFollowsTheLoginsStages() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The loading scene's view stays over the main scene as it loads.
            var loading = LoggedIn.Opened<MilitaryLoadingStateView>(v => true).Context;
            Assert.Equal("Loading the main scene", loading.ProgressStatus.Value);
            // The progress is compared with exact float equality, so the view-model has to set
            // exactly 0.95 and not a computed value near it.
            Assert.Equal(0.95f, loading.ProgressValue.Value);
        }));

        [Fact]
        public void Settings_SavesTheNotificationGroups_AndTakesAGiftCode() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // Options opens the settings form and moves to the options tab. The two count checks
            // only make sure the lists are filled before the first item is used below.
            var options = Options(session);
            Assert.True(options.Notifications.Count >= 2);
            Assert.True(options.Languages.Count >= 2);

            // The first group is disabled and then saved. The save reaches the server before the
            // test looks at the requests, so the test waits until an alert popup is open.
            options.Notifications.First<NotificationSettingsItemContext>().OnDisabledClick();
            options.OnSave();
            session.Until(() => Alert() != null);

            // First is called again to get the group that was clicked. This relies on the list
            // keeping its order, and the user is read inside a using block that ends the read.
            Assert.Contains(session.Server.Requests, r => r.Method == "UnityNotificationManager.SaveSettings");
            using (var user = AppModel.ReadUser())
                Assert.Equal(Assets.Core.Model.Gameplay.Misc.NotificationState.Disabled,
                    user.Notifications.GetStateForGroup(user, options.Notifications.First<NotificationSettingsItemContext>().Group));

            // A gift code: an empty one is pointed out; a wrong one blocks codes for a while.
            options.GiftCode.OnApplyClick();
            // ShowAlert comes only from the empty apply. Setting the code's text clears it again,
            // as the next two asserts show.
            Assert.True(options.GiftCode.ShowAlert);
            options.GiftCode.GiftCode.Set("NOSUCHCODE");
            Assert.False(options.GiftCode.ShowAlert);
            options.GiftCode.OnApplyClick();
            // IsAvailable turning false is the sign that the server's refusal has arrived. Single
            // also proves that the empty apply sent no Gift.ApplyCode request at all.
            session.Until(() => !options.GiftCode.IsAvailable);
            // The request body is parsed as JSON and its "o" member must serialize to the typed
            // code as a quoted JSON string.
            Assert.Equal("\"NOSUCHCODE\"", System.Text.Json.Nodes.JsonNode.Parse(session.Server.Requests.Single(r => r.Method == "Gift.ApplyCode").Body)["o"].ToJsonString());
        }));

        [Fact]
        public void Settings_OpenFromTheGuestsAccountQuest() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The quest list's "create a global account" quest goes to the settings' profile.
            LoggedIn.Opened<MilitaryQuestButtonView>(v => true).Context.OnClick();
            // The quest button's click opens the quests form some frames later, so the test polls
            // for it before reading the list.
            session.Until(() => LoggedIn.Opened<MilitaryQuestsForm>(f => f.IsOpened) != null);
            // Single needs exactly one quest with id 215000 in the list. Its item is cast to
            // MilitaryQuestItemContext to reach QuestTransfer.
            var quests = LoggedIn.Opened<MilitaryQuestsForm>(f => f.IsOpened).Context.QuestsCollection.List;
            ((MilitaryQuestItemContext)quests.Single(q => q.QuestPrototypeId.Value == 215000)).QuestTransfer.Value.ClickTransfer();
            session.Until(() => Form<SettingsContext>(FormType.SettingsForm) != null);
            // Tabs.Index is an int, so the enum value is cast before it is compared.
            Assert.Equal((int)SettingsContext.Tab.Profile, Form<SettingsContext>(FormType.SettingsForm).Tabs.Index);
            // An empty session.Errors means nothing was logged as an error during the whole
            // navigation.
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ChooseLanguage_SetsTheLocaleAndRestarts() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The restart gives the test no return value, so a flag set from
            // AppViewModel.OnRestarting is the only way to see that it happened. It is subscribed
            // before any action.
            var restarted = false;
            AppViewModel.OnRestarting += () => restarted = true;
            var options = Options(session);
            options.OnChangeLanguage();
            // Three frames let the language popup open. Popup returns null until the popup's state
            // reports IsOpened.
            session.Frames(3);
            var popup = Popup<ChooseLanguageContext>(PopupType.ChooseLanguagePopup);
            Assert.True(popup.Languages.Count >= 2);

            // Picking German does not restart at once: it opens an alert, and only its first
            // button's callback leads to the restart that the flag waits for.
            popup.Languages.First<LanguageListItemContext>(l => l.LanguageValue == Language.German).OnClick();
            session.Until(() => Alert() != null);
            Alert().FirstButtonClickCallback();
            session.Until(() => restarted);

            // Three places must agree on the new locale: the last SetUserLocale body (a bare JSON
            // string), the saved game-server credentials, and the server's game data at
            // ["s"]["c"].
            Assert.Equal("\"de-DE\"", session.Server.Requests.Last(r => r.Method == "SetUserLocale").Body);
            Assert.Equal("de-DE", AppModel.Settings.GameServer.Credentials.Locale);
            Assert.Equal("de-DE", (string)session.Server.State.GameData["s"]["c"]);
        }));

        [Fact]
        public void ChangeName_RenamesTheSector() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The user info's inventory opens the popup with no state.
            var popup = session.OpenPopup<MilitaryChangeNamePopupContext>(PopupType.ChangeNamePopup);
            // With no state passed in, the popup's item name reads "Rename".
            Assert.Equal("Rename", popup.ChangeName.Name.Value);
            popup.ChangeName.NewName.Set("Ironside");
            popup.ChangeName.OnUseItem();
            // The popup closing is the sign that the rename went through; the checks below then
            // confirm it on the server and in the user model.
            session.Until(() => Popup<MilitaryChangeNamePopupContext>(PopupType.ChangeNamePopup) == null);

            // The check matches the literal text "b":true in the body, so any change in how the
            // body is serialized, such as spacing, would fail it.
            Assert.Contains("\"b\":true", session.Server.Requests.Single(r => r.Method == "SetSectorNameForItem").Body);
            using (var user = AppModel.ReadUser())
                Assert.Equal("Ironside", user.Sector.Name);
            // The ChangeName tests all start from the sector name "Outpost" (see the next tests),
            // so reading "Ironside" here shows the user model was updated.
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ChangeName_RefusesAnEmptyOrTakenName() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // Only the ChangeName part of the popup's context is kept, because every handler and
            // value the test uses lives there.
            var changeName = session.OpenPopup<MilitaryChangeNamePopupContext>(PopupType.ChangeNamePopup).ChangeName;

            // An empty name is refused before any command.
            changeName.OnUseItem();
            // The refusal happens on the client: an alert text is set, and no
            // CheckUserNameNotTaken request is recorded.
            Assert.NotEmpty(changeName.AlertText.Value);
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "CheckUserNameNotTaken");

            // A taken name offers the server's alternatives; picking one fills the name in.
            changeName.NewName.Set("Warlord");
            changeName.OnUseItem();
            // Both conditions are awaited together: IsAlreadyUsed alone could come true before the
            // list of alternatives is filled with its three items.
            session.Until(() => changeName.IsAlreadyUsed && changeName.Items.Count == 3);
            ((AvailableNameItem)changeName.Items[1]).OnClick();
            // Clicking the item at index 1 copies its name into NewName, here "WarlordX".
            Assert.Equal("WarlordX", changeName.NewName.Value);
            // Offering or picking an alternative never sends the rename command itself.
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "SetSectorNameForItem");
        }));

        [Fact]
        public void ChangeName_KeepsThePopupOpenForANameTheServerCallsInvalid() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The server's check finds words it refuses in the name: the popup stays open with
            // its warning and nothing is renamed.
            session.Server.Rewrite = (method, reply) =>
            {
                // Rewrite is called with each method name and its reply. Replies to other methods
                // are returned unchanged.
                if (method != "CheckUserNameNotTaken")
                    return reply;
                // The reply's JSON starts after its first newline. The text before it is dropped
                // and rebuilt by Reply.Sign, which is keyed with the method name, the social id
                // and the game auth key, so the altered body stays signed.
                var result = System.Text.Json.Nodes.JsonNode.Parse(reply.Substring(reply.IndexOf('\n') + 1));
                // The altered reply carries "i" set to true, and the rest of this test checks how
                // the client handles that.
                result["i"] = true;
                return global::GameServer.Reply.Sign(result.ToJsonString(), method + session.Server.State.SocialId + session.Server.State.GameAuthKey);
            };
            var changeName = session.OpenPopup<MilitaryChangeNamePopupContext>(PopupType.ChangeNamePopup).ChangeName;
            changeName.NewName.Set("Ironside");
            changeName.OnUseItem();
            // The test waits until the check was sent and ChangingInProgress has gone false, then
            // runs three more frames. Any close that would follow gets time to happen before the
            // popup is found still open.
            session.Until(() => session.Server.Requests.Any(r => r.Method == "CheckUserNameNotTaken") && !changeName.ChangingInProgress);
            session.Frames(3);

            Assert.NotNull(Popup<MilitaryChangeNamePopupContext>(PopupType.ChangeNamePopup));
            Assert.NotEmpty(changeName.AlertText.Value);
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "SetSectorNameForItem");
            // The sector keeps its starting name "Outpost".
            using (var user = AppModel.ReadUser())
                Assert.Equal("Outpost", user.Sector.Name);
        }));

        [Fact]
        public void LevelUp_ShowsTheGiftsAndThenTheUnlockedFeature() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // Experience that a finished building brings (static ul: level 2 at 100 points).
            using (var user = AppModel.EditUser())
                user.Experience.AddPoints(150, true);
            // The edit is applied when its using block ends. The level-up popup then appears
            // later, so the test polls for it.
            session.Until(() => Popup<MilitaryLevelUpContext>(PopupType.LevelUpPopup) != null);
            var levelUp = Popup<MilitaryLevelUpContext>(PopupType.LevelUpPopup);
            // After adding 150 points the user is at level 2, reached at 100 per the note above.
            // The popup's Experience reads that 100, not the 150 that was added.
            Assert.Equal(2, levelUp.Level.Value);
            Assert.Equal(100, levelUp.Experience.Value);
            // Level 2 brings exactly two gifts.
            Assert.Equal(2, levelUp.Gifts.Count);
            // Among the features that level 2 unlocks: the warehouse's and the barracks' second levels.
            Assert.Contains(levelUp.OpenedFeatures.List, f => f.SceneObjectTypId.Value == 108);
            Assert.Contains(levelUp.OpenedFeatures.List, f => f.SceneObjectTypId.Value == 112);

            // Level 2 also unlocks the embassy's second level: closing introduces the alliances
            // instead of the opened-feature popup.
            Assert.Contains(levelUp.OpenedFeatures.List, f => f.SceneObjectTypId.Value == 101);
            // Closing the level-up popup leads to the clan introduction, and the asserts confirm
            // that no opened-feature popup appears.
            levelUp.ClosePopup();
            session.Until(() => Popup<MilitaryIntroductionClanContext>(PopupType.IntroductionClanPopup) != null);
            Assert.Null(Popup<OpenedFeaturePopupContext>(PopupType.OpenedFeaturePopup));
            // For a level without the embassy, the popup that it opens shows the level's first unlock.
            var opened = session.OpenPopup<OpenedFeaturePopupContext>(PopupType.OpenedFeaturePopup, new OpenedFeaturePopupContext.State { PlayerLevel = 2 });
            // The opened-feature popup, opened by hand with PlayerLevel 2, must show one of the
            // feature ids listed in the level-up popup.
            Assert.Contains(levelUp.OpenedFeatures.List, f => f.SceneObjectTypId.Value == opened.UnlockedFeature.SceneObjectTypId.Value);

            // The header's level control opens what each level unlocks.
            LoggedIn.Opened<UserLevelControl>(v => true).Context.OnOpenLevelsInfo();
            // The levels info form reports the current level 2 and two items.
            session.Until(() => Form<PlayerLevelsInfoContext>(FormType.PlayerLevelsInfoForm) != null);
            var levels = Form<PlayerLevelsInfoContext>(FormType.PlayerLevelsInfoForm);
            Assert.Equal(2, levels.Level.Value);
            Assert.Equal(2, levels.Items.Count);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void Register_LinksTheUserToANewAccount() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The profile context is taken once and kept. IsApproved and the later handler calls
            // run on that same object after the registration form has come and gone.
            var profile = Profile(session);
            profile.OnCreateAccount();
            session.Until(() => Form<MilitaryRegistrationContext>(FormType.RegistrationForm) != null);
            var registration = Form<MilitaryRegistrationContext>(FormType.RegistrationForm);
            registration.EMail.Set("commander@example.com");
            registration.Password.Set("secret1");
            registration.ConfirmPassword.Set("secret1");
            registration.OnSend();
            // The test waits for both the alert and the settings form, since registration ends by
            // showing an alert with the settings form open again.
            session.Until(() => Alert() != null && Form<SettingsContext>(FormType.SettingsForm) != null);

            // Single proves the link request went out once, and its body must contain "n":true.
            Assert.Contains("\"n\":true", session.Server.Requests.Single(r => r.Method == "ConnectToGlobalId").Body);
            Assert.Equal("commander@example.com", AppModel.Auth.GetCurrent().GlobalCredentials.Email);
            // The new account is not yet approved, which is why the profile then offers to resend
            // the confirmation.
            Assert.False(profile.IsApproved);

            // The unconfirmed account's profile sends the confirmation again and links to a new password.
            Alert().FirstButtonClickCallback();
            // Both handlers are called before waiting. The test then waits for an alert and a
            // GetActionLinkExt request together.
            profile.OnSendNewEmail();
            profile.OnChangePassword();
            session.Until(() => Alert() != null && session.Server.Requests.Any(r => r.Method == "GetActionLinkExt"));
            Assert.Contains(session.Server.Requests, r => r.Method == "SendConfirmationEmailExt");
            // The password link's request carries "a":1. The forgotten-password link in the later
            // test carries "a":3.
            Assert.Contains("\"a\":1", session.Server.Requests.Single(r => r.Method == "GetActionLinkExt").Body);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void LogIn_RestartsWithTheAccount() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var restarted = false;
            AppViewModel.OnRestarting += () => restarted = true;
            // OnSignIn on the profile opens the login form. Its action click with an email and a
            // password leads to a restart.
            Profile(session).OnSignIn();
            session.Until(() => Form<LoginContext>(FormType.LoginForm) != null);
            var login = Form<LoginContext>(FormType.LoginForm);
            login.EMail.Set("commander@example.com");
            login.Password.Set("secret1");
            login.OnActionClick();
            // Two waits are needed: after the restart, the app must also become active again with
            // current credentials that include global ones.
            session.Until(() => restarted);
            session.Until(() => AppModel.IsActive && AppModel.Auth.GetCurrent() != null && AppModel.Auth.GetCurrent().GlobalCredentials != null);

            // The old session is logged off before the login with the account, and the last
            // AuthenticateExtended body carries the typed email.
            Assert.Contains(session.Server.Requests, r => r.Method == "Logoff");
            Assert.Contains("commander@example.com", session.Server.Requests.Last(r => r.Method == "AuthenticateExtended").Body);
            Assert.Equal("commander@example.com", AppModel.Auth.GetCurrent().GlobalCredentials.Email);
        }));

        [Fact]
        public void LinkExistingAccount_AsksTheUserFirst() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // Linking an existing account goes through the same login form, but its action click
            // asks a question first instead of restarting.
            Profile(session).OnUserExistingAccount();
            session.Until(() => Form<LoginContext>(FormType.LoginForm) != null);
            var login = Form<LoginContext>(FormType.LoginForm);
            login.EMail.Set("commander@example.com");
            login.Password.Set("secret1");
            login.OnActionClick();
            session.Until(() => Popup<AuthQuestionContext>(PopupType.AuthQuestionPopup) != null);
            var question = Popup<AuthQuestionContext>(PopupType.AuthQuestionPopup);
            // The question's message and button text are compared exactly, so any change to their
            // wording fails the test.
            Assert.Equal("Link this game to commander@example.com?", question.Message.Value);
            Assert.Equal("Link", question.FirstButtonText.Value);

            // The first button confirms the link, and login.IsLinked turning true ends the wait.
            question.FirstButtonClickCallback();
            session.Until(() => login.IsLinked);
            // Exactly two ConnectToGlobalId requests are recorded once the link is done.
            Assert.Equal(2, session.Server.Requests.Count(r => r.Method == "ConnectToGlobalId"));
            Assert.Equal("commander@example.com", AppModel.Auth.GetCurrent().GlobalCredentials.Email);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void LogOff_WaitsInTheIntro_WhoseLoginPopupLogsInWithTheAccount() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // OnLogout first shows an alert; its first button confirms the log-off.
            Profile(session).OnLogout();
            session.Until(() => Alert() != null);
            Alert().FirstButtonClickCallback();
            // Both the active scene's name and an active, enabled intro view are awaited. The
            // scene can change before its view is enabled.
            session.Until(() => SceneManager.GetActiveScene().name == "IntroLoading" && LoggedIn.Opened<MilitaryIntroLoadingStateView>(v => v.isActiveAndEnabled) != null);
            Assert.Contains(session.Server.Requests, r => r.Method == "Logoff");

            // The intro view is found without the enabled filter here, since the wait above
            // already made sure it is active.
            var intro = LoggedIn.Opened<MilitaryIntroLoadingStateView>(v => true).Context;
            intro.OnOpenLoginPopup();
            session.Until(() => Popup<AuthorizationContext>(PopupType.AuthorizationPopup) != null);
            var authorization = Popup<AuthorizationContext>(PopupType.AuthorizationPopup);
            // The device's user, to continue with, shows from its note.
            session.Until(() => authorization.ContinueBlockUser.SectorName.Value == "Outpost");
            // The popup's own email and password fields are filled, and OnEnter logs in from the
            // intro. Success is seen as the "Main" scene being active with the app active.
            authorization.Email.Set("commander@example.com");
            authorization.Password.Set("secret1");
            authorization.OnEnter();
            session.Until(() => SceneManager.GetActiveScene().name == "Main" && AppModel.IsActive);

            // The last AuthenticateExtended body carries the typed email, and the current auth's
            // global credentials hold it too.
            Assert.Contains("commander@example.com", session.Server.Requests.Last(r => r.Method == "AuthenticateExtended").Body);
            Assert.Equal("commander@example.com", AppModel.Auth.GetCurrent().GlobalCredentials.Email);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ChooseServer_ForANewGameAtTheLogin() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // Logged off, the intro's login popup starts a new game; with two servers known (the
            // settings' server list fetched them) it asks which.
            var servers = ServerList(session);
            // Opening the settings' server list is what loads the two servers. The test waits for
            // both before logging off, so the login popup later knows them.
            session.Until(() => servers.ServersList.Count == 2);
            // OnLogoutWithoutLogout reaches the intro without the confirming alert that OnLogout
            // shows.
            Profile(session).OnLogoutWithoutLogout();
            session.Until(() => LoggedIn.Opened<MilitaryIntroLoadingStateView>(v => v.isActiveAndEnabled) != null);
            LoggedIn.Opened<MilitaryIntroLoadingStateView>(v => true).Context.OnOpenLoginPopup();
            session.Until(() => Popup<AuthorizationContext>(PopupType.AuthorizationPopup) != null);
            // OnNewGame on the login popup leads to the server choice, because two servers are
            // known.
            Popup<AuthorizationContext>(PopupType.AuthorizationPopup).OnNewGame();
            session.Until(() => Popup<ServerSelectionPopupContext>(PopupType.ServerSelectionPopup) != null);
            var selection = Popup<ServerSelectionPopupContext>(PopupType.ServerSelectionPopup);
            // The popup fills its server list after opening, so the count is awaited separately.
            session.Until(() => selection.Servers.Count == 2);

            ((ServerSelectionItemContext)selection.Servers[1]).OnClick();
            // The second server is picked, then OnOk confirms. The game reaches the main scene on
            // cluster 2.
            selection.OnOk();
            session.Until(() => SceneManager.GetActiveScene().name == "Main" && AppModel.IsActive && AppModel.Auth.GetCurrentClusterId() == 2);
            // The last authentication body for the new game must contain "n":true.
            Assert.Contains("\"n\":true", session.Server.Requests.Last(r => r.Method == "AuthenticateExtended").Body);
        }));

        [Fact]
        public void LogInAndRegister_RefuseAMissingOrUnconfirmedPassword_AndLinkAForgottenOne() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var profile = Profile(session);
            profile.OnSignIn();
            session.Until(() => Form<LoginContext>(FormType.LoginForm) != null);
            var login = Form<LoginContext>(FormType.LoginForm);
            login.EMail.Set("commander@example.com");
            // Only the email is set, so the action click is refused with an alert.
            login.OnActionClick();
            session.Until(() => Alert() != null);
            Alert().FirstButtonClickCallback();
            // The forgotten password's link instead.
            login.OnRestorePassword();
            // The restore request is awaited, and Single proves that the restore link was asked
            // for only once.
            session.Until(() => session.Server.Requests.Any(r => r.Method == "GetActionLinkExt"));
            Assert.Contains("\"a\":3", session.Server.Requests.Single(r => r.Method == "GetActionLinkExt").Body);
            // Waiting for the alert to close keeps it from being mistaken for the registration
            // alert awaited later.
            session.Until(() => Alert() == null);

            // OpenPrevious returns to the settings form. The three frames let it reopen before the
            // same profile context is used again.
            AppViewModel.Forms.OpenPrevious();
            session.Frames(3);
            profile.OnCreateAccount();
            session.Until(() => Form<MilitaryRegistrationContext>(FormType.RegistrationForm) != null);
            var registration = Form<MilitaryRegistrationContext>(FormType.RegistrationForm);
            registration.EMail.Set("commander@example.com");
            registration.Password.Set("secret1");
            // The confirmation differs from the password, so sending is refused with an alert.
            registration.ConfirmPassword.Set("secret2");
            registration.OnSend();
            session.Until(() => Alert() != null);

            // Across the whole test, neither refusal logged off or linked the account.
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "Logoff" || r.Method == "ConnectToGlobalId");
        }));

        [Fact]
        public void MoveToAnotherServer_RestartsOnItsCluster() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var restarted = false;
            AppViewModel.OnRestarting += () => restarted = true;
            var servers = ServerList(session);
            // The first entry's ServerInfo.IsUserExist is awaited as well, because the server's
            // user info arrives after the list itself is filled.
            session.Until(() => servers.ServersList.Count == 2 && ((ServerSelectionItemContext)servers.ServersList[0]).ServerInfo.IsUserExist);
            var current = (ServerSelectionItemContext)servers.ServersList[0];
            // Entry 0 is the current server and shows the user's sector name "Outpost".
            Assert.True(current.IsCurrentServer);
            Assert.Equal("Outpost", current.ServerInfo.User.SectorName.Value);

            ((ServerSelectionItemContext)servers.ServersList[1]).SwithToServer();
            // SwithToServer on the second entry opens the switching popup for server number 2. Its
            // Click starts the restart.
            session.Until(() => Popup<ServerSwitchingPopupContext>(PopupType.ServerSwitchingPopup) != null);
            var switching = Popup<ServerSwitchingPopupContext>(PopupType.ServerSwitchingPopup);
            Assert.Equal(2, switching.ServerInfo.ServerNumber.Value);
            switching.Click();
            session.Until(() => restarted);
            // After the restart, the app has to become active on cluster 2.
            session.Until(() => AppModel.IsActive && AppModel.Auth.GetCurrentClusterId() == 2);

            // The last authentication body after the switch must contain "c":2.
            Assert.Contains("\"c\":2", session.Server.Requests.Last(r => r.Method == "AuthenticateExtended").Body);
        }));

        [Fact]
        public void DeveloperPanel_ForcesALoginWithTypedCredentials() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var restarted = false;
            AppViewModel.OnRestarting += () => restarted = true;
            // The sector's development button opens the panel; its buttons are its marked methods.
            ((MilitarySectorContext)AppViewModel<MainSceneManager>.Impl.Context.Sector).OnShowDevelopmentPopup();
            // OnShowDevelopmentPopup is called on the sector context, cast to
            // MilitarySectorContext, from the main scene manager.
            session.Until(() => Popup<DevelopmentPopupContext>(PopupType.DevelopmentPopup) != null);
            var panel = Popup<DevelopmentPopupContext>(PopupType.DevelopmentPopup);
            // First throws if no button is named "ForceLogin". The count check only makes sure the
            // panel's buttons were built.
            Assert.True(panel.Buttons.Count >= 2);
            panel.Buttons.First<DevelopmentButtonContext>(b => b.ButtonName.Value == "ForceLogin").OnButtonClick();
            session.Until(() => Popup<ForceLoginPopupContenxt>(PopupType.ForceLoginPopup) != null);
            var forceLogin = Popup<ForceLoginPopupContenxt>(PopupType.ForceLoginPopup);

            // A cluster id that is no number is refused.
            forceLogin.Email.Set("qa@example.com");
            // With email and password filled in, only the cluster id decides whether the login
            // goes ahead.
            forceLogin.Password.Set("secret1");
            forceLogin.ClusterId.Set("one");
            // "one" is not a number, so DoLogin shows an alert instead of restarting.
            forceLogin.DoLogin();
            session.Until(() => Alert() != null);
            // The alert is dismissed so that the next alert wait is not met by this one.
            Alert().FirstButtonClickCallback();

            // The numeric id "1" lets DoLogin restart the app with the typed credentials.
            forceLogin.ClusterId.Set("1");
            forceLogin.DoLogin();
            session.Until(() => restarted);
            session.Until(() => SceneManager.GetActiveScene().name == "Main" && AppModel.IsActive);
            // The current auth's global credentials and the last authentication request both carry
            // the typed email.
            Assert.Equal("qa@example.com", AppModel.Auth.GetCurrent().GlobalCredentials.Email);
            Assert.Contains("qa@example.com", session.Server.Requests.Last(r => r.Method == "AuthenticateExtended").Body);
        }));

        [Fact]
        public void Alerts_ShowTheServersFaultAndACountdown() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // A command that the server refuses with a fault of no known code: the error popup
            // says that it went wrong, the rename is undone and the popup's context shows the refusal.
            session.Server.Rewrite = (method, reply) => method == "SetSectorNameForItem" ? GameServer.Reply.Fault("Name refused") : reply;
            // The rewrite turns every SetSectorNameForItem reply into a fault, so the rename
            // command always fails.
            var changeName = session.OpenPopup<MilitaryChangeNamePopupContext>(PopupType.ChangeNamePopup).ChangeName;
            changeName.NewName.Set("Ironside");
            changeName.OnUseItem();
            // The error popup's message is the fixed text checked here, not the fault's own text.
            session.Until(() => Popup<ErrorPopupContext>(PopupType.ErrorPopup) != null);
            Assert.Equal("Something went wrong. Please try again.", Popup<ErrorPopupContext>(PopupType.ErrorPopup).Message.Value);
            // After the fault, IsAlreadyUsed is true and the user model still holds "Outpost".
            Assert.True(changeName.IsAlreadyUsed);
            using (var user = AppModel.ReadUser())
                Assert.Equal("Outpost", user.Sector.Name);

            // The session chest's timer counts down to the chest's finish time.
            new SessionChestLoyaltyIconContext().OnClickTimer();
            // The icon context is built directly with new, not taken from a view. OnClickTimer
            // opens the timer popup with non-empty timer text.
            session.Until(() => Popup<TimerPopupContext>(PopupType.TimerPopup) != null);
            Assert.NotEmpty(Popup<TimerPopupContext>(PopupType.TimerPopup).Timer.Value);
        }));

        [Fact]
        public void MainScene_FollowsTheSoundSettings() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The main scene's context is taken from the scene manager before the options change,
            // and the same object is polled afterwards.
            var mainScene = AppViewModel<MainSceneManager>.Impl.Context;
            // All three flags start out true in a fresh login.
            Assert.True(mainScene.SectorActive && mainScene.IsMusicEnabled && mainScene.IsSoundEnabled);

            // The options' switches: the scene follows, and the next request takes them along.
            var options = Options(session);
            // Only the switches' IsOn values are set. The scene's flags follow on their own, so
            // the test polls for them.
            options.MusicOn.IsOn.Set(false);
            options.SoundOn.IsOn.Set(false);
            session.Until(() => !mainScene.IsMusicEnabled && !mainScene.IsSoundEnabled);
            // GetValue<bool> throws if those entries are not booleans. The wait ends once the
            // server's game data holds false for both ["s"]["m"] and ["s"]["s"].
            session.Until(() => session.Server.State.GameData["s"]["m"].GetValue<bool>() == false && session.Server.State.GameData["s"]["s"].GetValue<bool>() == false);

            // The map switch opens the map at the user's own place; the sector switch goes back.
            AppViewModel<MainSceneManager>.Impl.OpenMap();
            // OpenMap disables the sector and enables the global map at position (100, 100).
            session.Until(() => !mainScene.SectorActive && mainScene.GlobalMap.Enabled && !mainScene.Sector.Enabled);
            Assert.Equal(new Assets.Core.Model.Gameplay.Map.MapPosStruct(100, 100), mainScene.GlobalMap.CurrentPosition.Value);
            // OpenSector reverses this: the sector is enabled again and the map disabled.
            AppViewModel<MainSceneManager>.Impl.OpenSector();
            session.Until(() => mainScene.SectorActive && mainScene.Sector.Enabled && !mainScene.GlobalMap.Enabled);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void MainScene_TheHudViewsMakeTheirContexts() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The header, the level control and the notifications, as the host places them in the scene.
            using (var user = AppModel.ReadUser())
                Assert.Equal(user.Resources.Raw.GoldMoney.ToString(), LoggedIn.Opened<HeaderResourcesView>(v => true).Context.Resources.GoldMoney.Value.Value);
            // The level control formats experience as current over needed. A fresh user reads
            // "0/100".
            Assert.Equal("0/100", LoggedIn.Opened<UserLevelControl>(v => true).Context.Experience.Value);
            // Assert.Same requires the notification view to use the very object held by the main
            // scene's context, not a copy.
            Assert.Same(AppViewModel<MainSceneManager>.Impl.Context.Notifications, LoggedIn.Opened<MilitaryNotificationView>(v => true).Context);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The settings as the quest's "go to profile" opens them, on the options tab the user picks.
        /// </summary>
        private static OptionsContext Options(LoggedIn session)
        {
            // Opens the settings on the profile tab, then sets Tabs.Index to the varia tab and
            // waits two frames. It then takes tab 2 as VariaSettingsContext and its first sub-tab
            // as OptionsContext. The casts throw InvalidCastException if the tab order changes.
            var settings = session.OpenForm<SettingsContext>(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.Profile });
            settings.Tabs.Index = (int)SettingsContext.Tab.VariaSettings;
            session.Frames(2);
            return (OptionsContext)((VariaSettingsContext)settings.Tabs[2]).Tabs[0];
        }

        /// <summary>
        /// The settings' profile tab, as the quest's "go to profile" opens it.
        /// </summary>
        private static ProfileContext Profile(LoggedIn session)
        {
            // The profile is the tab at index 0 of the settings' tabs.
            var settings = session.OpenForm<SettingsContext>(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.Profile });
            return (ProfileContext)settings.Tabs[0];
        }

        /// <summary>
        /// The settings' server list, as the server card's "settings" opens it.
        /// </summary>
        private static ServerSelectionSettingsContext ServerList(LoggedIn session)
        {
            // The state opens the varia tab and its server sub-tab directly, so no frames are
            // waited. Sub-tab 1 is cast to the server list's context.
            var settings = session.OpenForm<SettingsContext>(FormType.SettingsForm, new SettingsContext.State
            {
                TabToOpen = SettingsContext.Tab.VariaSettings,
                VariaSettingsState = new VariaSettingsContext.State { TabToOpen = VariaSettingsContext.Tab.ServerSettings }
            });
            return (ServerSelectionSettingsContext)((VariaSettingsContext)settings.Tabs[2]).Tabs[1];
        }

        /// <summary>
        /// The open popup's context, or null.
        /// </summary>
        private static TContext Popup<TContext>(PopupType type) where TContext : class
        {
            // Only popup states whose Type matches and whose IsOpened is true count. When none is
            // found, the null passes through Context and the helper returns null.
            return Context<TContext>(LoggedIn.Opened<IPopupState>(p => p.Type == type && p.IsOpened));
        }

        /// <summary>
        /// The open form's context, or null.
        /// </summary>
        private static TContext Form<TContext>(FormType type) where TContext : class
        {
            // Works the same as Popup, but over opened form states of the given form type.
            return Context<TContext>(LoggedIn.Opened<IFormState>(f => f.Type == type && f.IsOpened));
        }

        /// <summary>
        /// Reads each public property named "Context" of the view by reflection, and keeps the
        /// first value that is a TContext. A null view gives null, and so does a view whose Context
        /// is of another type. For example, an alert view asked for an OptionsContext returns null.
        /// </summary>
        private static TContext Context<TContext>(object view) where TContext : class
        {
            return view == null ? null : view.GetType().GetProperties().Where(p => p.Name == "Context")
                .Select(p => p.GetValue(view)).OfType<TContext>().FirstOrDefault();
        }

        /// <summary>
        /// The alert popup that is open (AppViewModel.Dialogs' message box), or null.
        /// </summary>
        private static AlertPopupContext Alert()
        {
            // Alerts are popups of type AlertPopup, so this is Popup with that type and
            // AlertPopupContext.
            return Popup<AlertPopupContext>(PopupType.AlertPopup);
        }

        /// <summary>
        /// The first lambda given to LoggedIn.Run installs the rewrite on the server, and the
        /// second runs the test.
        /// </summary>
        [Fact]
        public void LevelUp_GrantsTheLevelsExperienceOnce() => Isolated.Run(() => LoggedIn.Run(server => server.Rewrite = (method, reply) =>
        {
            // The level 2 prize (static ul) brings 40 experience beside its resources.
            if (method != "SignIn2")
                return reply;
            // Sets the level 2 entry's "e" in the SignIn2 reply to 40, then re-signs the body the
            // same way as in the invalid-name test.
            var result = System.Text.Json.Nodes.JsonNode.Parse(reply.Substring(reply.IndexOf('\n') + 1));
            result["s"]["ul"]["a"]["2"]["e"] = 40;
            return global::GameServer.Reply.Sign(result.ToJsonString(), method + server.State.SocialId + server.State.GameAuthKey);
        }, session =>
        {
            // Adding 150 points reaches level 2, and the level's prize adds 40 more: 150 + 40 =
            // 190. Any other total would mean the prize's experience was missed or added more than
            // once.
            using (var user = AppModel.EditUser())
                user.Experience.AddPoints(150, true);
            session.Until(() => Popup<MilitaryLevelUpContext>(PopupType.LevelUpPopup) != null);
            using (var user = AppModel.ReadUser())
                Assert.Equal(190, user.Experience.Experience);
            // The wait on the level-up popup comes first, so the experience is read after the
            // level's prize has been applied.
            Assert.Empty(session.Errors);
        }));
    }
}
