/*
 * Receives deep links for forms and profile changes, and turns form links into form openings. An
 * opening is deferred when the game is not yet on its main scene or must switch servers first.
 * Subscribing waits for the app view model init event, then registers both receivers and a
 * server-change handler. A form link becomes a DeeplinkQuery, and a deferred one waits in
 * _formQuery until TryParseQueryFromData takes and clears it. When a preferred server differs from
 * the current cluster, a server selection popup appears. Choosing that preferred cluster stores
 * the query and restarts login there with auto-open forced.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Locator;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.DeepLinking;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.News;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Forms.VipStatus;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Mobile.ViewModel.Base.Helpers.Deeplink
{
    public class DeeplinkHelper : ISubscribable
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds a single pending query; a newer link replaces it, and reading it through
        /// TryParseQueryFromData hands it over once.
        /// </summary>
        private DeeplinkQuery _formQuery;

        void ISubscribable.Subscribe()
        {
            // Registration is deferred until the app view model init event fires, so no link is
            // received before then.
            StaticEvent.SubscribeSync<GlobalEventAppViewModelInit>("DeeplinkHelper", e =>
            {
                AppModel.Launch.AddGameReceiver(DeepLinkTarget.Form, ProcessForm);
                AppModel.Launch.AddGameReceiver(DeepLinkTarget.Profile, ProcessProfile);
                AppModel.Launch.OnServerChanged += ServerChanged;
            });
        }

        /// <summary>
        /// Nothing is parsed here: it returns the pending query or null, and clears it so the same
        /// link is opened at most once.
        /// </summary>
        public DeeplinkQuery TryParseQueryFromData()
        {
            DeeplinkQuery result = _formQuery;
            _formQuery = null;
            return result;
        }

        public void CleanFormQuery()
        {
            _formQuery = null;
        }

        private void ProcessProfile(DeepLinkData data)
        {
            // The email change applies only for a non-empty new address matching the login email
            // pattern. An invalid address is skipped silently, while the restart below still runs.
            if (!string.IsNullOrEmpty(data.NewEmail) && AuthenticateCmd.EmailRegex.IsMatch(data.NewEmail))
            {
                AppModel.Auth.ChangeEmails(data.CurrentEmail, data.NewEmail);
            }

            if (data.Restart)
            {
                AuthOption authOption = AuthOption.Default;
                
                // Clearing the password also switches the restart from the default login to one
                // requiring user interaction.
                if (data.ClearPassword)
                {
                    AppModel.Auth.ResetPasswords(data.CurrentEmail);
                    authOption = AuthOption.InteractionRequired;
                }

                AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.With(authOption));
            }
        }

        private void ProcessForm(DeepLinkData data)
        {
            DeeplinkQuery query = CreateQueryFromData(data);
            if (query == null)
                return;

            // Before the main scene the query is only stored. On the main scene, a link without a
            // preferred server opens now; one with a server is stored and checked against the
            // current cluster.
            if (IsGameLaunched())
            {
                int? preferredServerId = AppModel.Launch.PreferredServerId;

                if (preferredServerId == null)
                {
                    TryOpen(query);
                    return;
                }
                else
                {
                    _formQuery = query;
                    ProcessPreferredServer(preferredServerId.Value, _formQuery);
                }
            }
            else
            {
                _formQuery = query;
            }
        }

        /// <summary>
        /// A server change carries no query. If the server matches the current cluster nothing else
        /// happens, and on a mismatch server selection is offered with no form to reopen.
        /// </summary>
        private void ServerChanged(int serverId)
        {
            ProcessPreferredServer(serverId);
        }

        private void ProcessPreferredServer(int preferredServerId, DeeplinkQuery query = null)
        {
            if (!IsGameLaunched())
                return;

            // The preferred server id is cleared whether or not the cluster matches, so it is not
            // acted on again.
            AppModel.Launch.ClearServerId();

            GameServerSettings settings = AppModel.Settings.GameServer;
            if (settings.Cluster.Id == preferredServerId)
            {
                if(query != null) TryOpen(query);
                return;
            }

            AppViewModel.CloseAllPopups();
            // Cancel does nothing and the game stays on the current server; the preferred id is
            // already cleared.
            AppViewModel.Popups.Open(PopupType.ServerSelectionPopup, new ServerSelectionPopupContext.State() {
                ViewState = ServerSelectionPopupContext.ViewState.ContinueFromDeeplink,
                PreferredServerId = preferredServerId,
                OnClusterSelect = cluster =>
                {
                    OnContinueClusterSelected(cluster, query, preferredServerId);
                },
                OnCancel = () => { }
            });
        }

        private void OnContinueClusterSelected(GameCluster cluster, DeeplinkQuery query, int preferredServerId)
        {
            GameServerSettings settings = AppModel.Settings.GameServer;
            // Picking the cluster already in use only closes popups, without a restart.
            if (settings.Cluster.Id == cluster.Id)
            {
                AppViewModel.CloseAllPopups();
                return;
            }

            // Only choosing the preferred cluster keeps the query and forces auto-open after the
            // restart; any other cluster restarts without it.
            if (preferredServerId == cluster.Id)
            {
                _formQuery = query;
                AppModel.Launch.ForceAutoOpen = true;
            }
            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Cluster(cluster.Id));
        }

        private void TryOpen(DeeplinkQuery query)
        {
            // GetQuery runs the query's action, which may fill State or cancel it; a cancelled
            // query opens nothing.
            AutoOpenFormQuery formQuery = query.GetQuery();
            if (formQuery != null)
            {
                // An already current target form is reopened with the new state instead of closing
                // every form and popup.
                if (CurrentFormIsEqualTo(query.Type))
                {
                    UpdateStateOfCurrentForm(query.State);
                }
                else
                {
                    CloseAllFormsAndPopups();

                    AppViewModel.Forms.Open(formQuery.Type, formQuery.State);
                }
            }
        }

        private void UpdateStateOfCurrentForm(object state)
        {
            IForm currentForm = (IForm)AppViewModel.Forms.CurrentForm;

            // Disable followed by Open re-initialises the form that is already showing with the
            // new state.
            currentForm.Disable();
            currentForm.Open(state);
        }

        private bool CurrentFormIsEqualTo(FormType formType)
        {
            return AppViewModel.Forms.CurrentForm != null && AppViewModel.Forms.CurrentForm.Type == formType;
        }

        private void CloseAllFormsAndPopups()
        {
            AppViewModel.CloseAllPopups();
            AppViewModel.Forms.CloseSync();
        }

        private static bool IsGameLaunched()
        {
            SceneId sceneId = AppViewModel.AppView.CurrentScene;
            // The game counts as launched only while the model is active and the view is on the
            // Main or MainSync scene.
            return AppModel.IsActive && (sceneId == SceneId.Main || AppViewModel.AppView.CurrentScene == SceneId.MainSync);
        }

        /// <summary>
        /// Maps the numeric form target to a form, plus an optional state or state-building action.
        /// Events and unknown targets return null, and unknown ones also log an error, so
        /// ProcessForm drops them.
        /// </summary>
        protected virtual DeeplinkQuery CreateQueryFromData(DeepLinkData data)
        {
            switch (data.FormTarget)
            {
                case (int)DeepLinkFormTarget.Bank:
                    return new DeeplinkQuery(FormType.BankForm);
                case (int)DeepLinkFormTarget.BlackMarket:
                    return new DeeplinkQuery(FormType.BlackMarketForm);
                case (int)DeepLinkFormTarget.News:
                    return new DeeplinkQuery(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.News });
                case (int)DeepLinkFormTarget.LastNews:
                    return new DeeplinkQuery(FormType.NewsForm, action: CreateNewsState);
                case (int)DeepLinkFormTarget.MyLeague:
                    return new DeeplinkQuery(FormType.EmbassyForm, action: MyLeagueAction);
                case (int)DeepLinkFormTarget.Hospital:
                    return new DeeplinkQuery(FormType.HospitalForm);
                case (int)DeepLinkFormTarget.Events:
                    return null;
                case (int)DeepLinkFormTarget.VipStatus:
                    return new DeeplinkQuery(FormType.VipStatusForm, action: VipStatusAction);
                case (int)DeepLinkFormTarget.Mail:
                    return new DeeplinkQuery(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
                default:
                    Log.Error("Unknown deeplink form target");
                    break;
            }
            return null;
        }

        /// <summary>
        /// Selects the global message with the largest Id, not the last one in the list; for
        /// example, Ids [4, 9, 7] give index 1. A missing or empty list gives an empty state.
        /// </summary>
        protected static void CreateNewsState(DeeplinkQuery query)
        {
            using (var userGuard = AppModel.ReadUserOrUseCurrent())
            {
                var globalMessages = userGuard.Messages.GlobalMessages;
                if (globalMessages == null || globalMessages.Count == 0)
                {
                    query.State = new NewsContext.State();
                    return;
                }    

                int indexOfNewestMessage = 0;
                for (int i = 1; i < globalMessages.Count; i++)
                {
                    if(globalMessages[i].Id > globalMessages[indexOfNewestMessage].Id)
                        indexOfNewestMessage = i;
                }

                query.State = new NewsContext.State() { Index = indexOfNewestMessage, Message = globalMessages[indexOfNewestMessage] };                
            }
        }
        
        /// <summary>
        /// Opens alliance info only when the user has an alliance with a positive id; otherwise it
        /// opens the alliance list.
        /// </summary>
        protected static void MyLeagueAction(DeeplinkQuery query)
        {
            using (var userGuard = AppModel.ReadUserOrUseCurrent())
            {
                query.State = userGuard.Alliance.HasAlliance && userGuard.Alliance.Id > 0
                    ? new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.AllianceInfo }
                    : new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.Alliances };
            }
        }

        /// <summary>
        /// The feature flag is read inside the user read guard. With VIP off the query is
        /// cancelled, so GetQuery returns null and no form opens.
        /// </summary>
        protected static void VipStatusAction(DeeplinkQuery query)
        {
            bool isVipFeatureEnabled;
            using (var userGuard = AppModel.ReadUserOrUseCurrent())
            {
                isVipFeatureEnabled = AppModel.Settings.Features.Vip.IsEnabled(userGuard);
            }

            if (isVipFeatureEnabled)
                query.State = new VipStatusContext.State();
            else
                query.Cancelled = true;
        }
    }

    /// <summary>
    /// A form target with its state. The optional action runs on every GetQuery call and may set
    /// State or Cancelled before the open request is built.
    /// </summary>
    public class DeeplinkQuery
    {
        public FormType Type;
        public object State;
        public bool Cancelled;
        private readonly Action<DeeplinkQuery> _action;

        public DeeplinkQuery(FormType type, object state = null, Action<DeeplinkQuery> action = null)
        {
            Type = type;
            State = state;
            _action = action;
        }

        public AutoOpenFormQuery GetQuery()
        {
            if(_action != null)
                _action.Invoke(this);

            // State is read after the action has run, so a state built by the action is the one
            // passed on.
            return !Cancelled ? new AutoOpenFormQuery(Type, 0, State) : null;
        }
    }
}
