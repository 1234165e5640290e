/*
 * Lists the screens that a screen test opens, each as a ScreenOpening. An opening gives the popup
 * or form type and, in most cases, a State factory that builds what the screen's opener would pass
 * it. Some also give a Manager factory naming the manager that opens the screen: Alerts, or
 * ErrorAlerts for the error popup. States come in several kinds: context State objects,
 * ErrorPopupContextState or AlertPopupContextState, and a bare string for the simple wizard helper
 * popup. Some states read the current user through AppModel.ReadUser; others hold fixed values and
 * callbacks that do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Authorization;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Popups;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The account, settings, tutorial and HUD screens that their openers give a state or open
    /// through the alerts' manager.
    /// </summary>
    public sealed class AccountScreens : IScreenStates
    {
        /// <summary>
        /// Openings is an iterator, so each enumeration creates new ScreenOpening values. Because
        /// State and Manager are lambdas, nothing reads the user, the auth model or the static data
        /// until a caller invokes them. Openings that set no Manager, or no State (the force-login
        /// popup), leave those members at ScreenOpening's defaults.
        /// </summary>
        public IEnumerable<ScreenOpening> Openings
        {
            // In the server-switching state, First throws InvalidOperationException when no
            // cluster from GetClusters has the id that GetCurrentClusterId returns, so that
            // opening needs the current cluster among the listed ones. The auth question offers
            // two options, with ids 1 and 2, both with SendResult set. Its OnOptionSelected
            // callback and the server selection's OnClusterSelect are empty, so picking an option
            // or a cluster triggers nothing from these states.
            get
            {
                // LevelUpManagerContext, on a level risen from the one before.
                yield return new ScreenOpening
                {
                    Screen = PopupType.LevelUpPopup,
                    State = () =>
                    {
                        // Each call reads the user afresh and disposes the read once the state is
                        // returned. With the user at level 5, the state is OldLevel 5, NewLevel 6
                        // and Experience PointsForLevel[5], the table entry indexed by the old
                        // level.
                        using (var user = AppModel.ReadUser())
                            return new LevelUpContext.State
                            {
                                OldLevel = user.Experience.Level,
                                NewLevel = user.Experience.Level + 1,
                                Experience = StaticData.Current.UserLevelData.PointsForLevel[user.Experience.Level]
                            };
                    },
                    Manager = () => AppViewModel.Alerts
                };
                // MilitaryLevelUpContext, for the level that unlocks a feature.
                yield return new ScreenOpening
                {
                    Screen = PopupType.OpenedFeaturePopup,
                    State = () =>
                    {
                        // The state names the level one above the user's current level: a user at
                        // level 5 gives PlayerLevel 6.
                        using (var user = AppModel.ReadUser())
                            return new OpenedFeaturePopupContext.State { PlayerLevel = user.Experience.Level + 1 };
                    }
                };
                // OptionsContext.OnChangeLanguage.
                yield return new ScreenOpening
                {
                    Screen = PopupType.ChooseLanguagePopup,
                    State = () =>
                    {
                        // AllianceLanguage comes from the user's saved GameSettings.LocaleName,
                        // mapped through LanguageHelper.GetLanguage, rather than from a fixed
                        // value.
                        using (var user = AppModel.ReadUser())
                            return new ChooseLanguageContext.State { AllianceLanguage = LanguageHelper.GetLanguage(user.GameSettings.LocaleName) };
                    }
                };
                // A quest's "go to profile".
                yield return new ScreenOpening
                {
                    Screen = FormType.SettingsForm,
                    State = () => new SettingsContext.State { TabToOpen = SettingsContext.Tab.Profile }
                };
                // The profile's "sign in".
                yield return new ScreenOpening
                {
                    Screen = FormType.LoginForm,
                    State = () => new LoginContext.State { ShowState = LoginContext.State.Operation.LoginWithAccount }
                };
                // A server row's "switch to server" (ServerSelectionItemContext), on the user's cluster.
                yield return new ScreenOpening
                {
                    Screen = PopupType.ServerSwitchingPopup,
                    State = () => new ServerSwitchingPopupContext.State
                    {
                        ServerInfo = AppModel.Auth.GetClusters().First(c => c.Id == AppModel.Auth.GetCurrentClusterId()),
                        Note = AppModel.UserNotes[AppModel.UserId]
                    }
                };
                // The developer panel's "ForceLogin".
                yield return new ScreenOpening { Screen = PopupType.ForceLoginPopup, Manager = () => AppViewModel.Alerts };
                // ErrorPopupManager, on a command that the server refused.
                yield return new ScreenOpening
                {
                    Screen = PopupType.ErrorPopup,
                    State = () => new ErrorPopupContextState { Message = "Name refused", Buttons = ErrorDialogResult.Ok },
                    Manager = () => AppViewModel.ErrorAlerts
                };
                // The session chest icon's timer.
                yield return new ScreenOpening
                {
                    Screen = PopupType.TimerPopup,
                    State = () =>
                    {
                        // The deadline is the session chest's NextChestFinishTime as read when the
                        // state is built; the message is fixed text.
                        using (var user = AppModel.ReadUser())
                            return new TimerPopupContext.State { Deadline = user.SessionChest.NextChestFinishTime, Message = "Next chest" };
                    }
                };
                // A form's helper binding (WizardFormHelper, simple type): the localized help text.
                yield return new ScreenOpening { Screen = PopupType.FormWizardHelperSimplePopup, State = () => "How this form works" };
                // The intro's "log in".
                yield return new ScreenOpening
                {
                    Screen = PopupType.AuthorizationPopup,
                    State = () => new AuthorizationContext.State { BraredexIdMode = true }
                };
                // The login popup's "new game", with several servers known.
                yield return new ScreenOpening
                {
                    Screen = PopupType.ServerSelectionPopup,
                    State = () => new ServerSelectionPopupContext.State { ViewState = ServerSelectionPopupContext.ViewState.NewGame, OnClusterSelect = cluster => { } }
                };
                // AskQuestionPopupManager, on the auth server's question (linking an existing account).
                yield return new ScreenOpening
                {
                    Screen = PopupType.AuthQuestionPopup,
                    State = () => new AuthQuestionContext.State
                    {
                        QuestionParams = new AskQuestionParams
                        {
                            Id = 1,
                            TextData = new AskQuestionText { Text = (LocalizedText)"Link this game?" },
                            Options = new List<QuestionOption>
                            {
                                new QuestionOption { OptionId = 1, SendResult = true, TextData = new QuesionOptionText { Text = (LocalizedText)"Link" } },
                                new QuestionOption { OptionId = 2, SendResult = true, TextData = new QuesionOptionText { Text = (LocalizedText)"Cancel" } }
                            }
                        },
                        OnOptionSelected = option => { }
                    }
                };
                // AppViewModel.Dialogs.OpenMessageBox.
                yield return new ScreenOpening
                {
                    Screen = PopupType.AlertPopup,
                    State = () => new AlertPopupContextState { Message = "ok", Buttons = DialogResult.Ok, IsCancellable = true },
                    Manager = () => AppViewModel.Alerts
                };
            }
        }
    }
}
