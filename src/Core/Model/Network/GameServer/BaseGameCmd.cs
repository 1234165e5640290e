using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Logging.Records;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;
using Assets.Core.Model.Network.HttpServer.Failover;
using Assets.Core.ViewModel;
using Json.Core;
using UnityEngine;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Base for game-server commands. It adds session tracking through GameCmdCoordinator,
    /// game-server failover, counting of consecutive connection errors and error dialogs on top of
    /// HttpCmd. Subclasses implement OnOk and may override the other handlers; the HTTP hooks are
    /// sealed.
    /// </summary>
    public abstract class BaseGameCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, IGameCmd
        where TRequest : GameRequest
        where TResponse : GameResponse, new()
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _ignoreSession;

        protected readonly CmdNotifier<IGameCmd> Notifier;
        protected EventCategory EventCategory;

        private bool _errorPopupEnabled = true;


        protected BaseGameCmd()
        {
            Notifier = new CmdNotifier<IGameCmd>(this);
            SetFailover(HttpFailover.ByGameServer);
        }


        #region IGameCmd

        GameRequest IGameCmd.Request
        {
            get { return Request; }
        }

        GameResponse IGameCmd.Response
        {
            get { return Response; }
        }


        string ICmd.Tag
        {
            get { return Request.Tag; }
        }

        int IGameCmd.Session { get; set; }

        bool IGameCmd.IgnoreSession
        {
            get { return _ignoreSession; }
        }

        public EventCategory Category
        {
            get { return EventCategory; }
        }

        #endregion


        public BaseGameCmd<TRequest, TResponse> SwitchNotifierToSyncMode()
        {
            Notifier.SwitchToSyncMode();
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IgnoreSession()
        {
            _ignoreSession = true;
            return this;
        }


        public BaseGameCmd<TRequest, TResponse> SetCluster(GameCluster cluster)
        {
            // Only the first segment address of the cluster is used.
            return SetAddress(cluster.SegmentAddresses[0]);
        }

        public BaseGameCmd<TRequest, TResponse> SetCluster(int clusterId)
        {
            List<GameCluster> clusters = AppModel.Auth.GetClusters();
            // Fails when the cluster list has not been loaded yet.
            if (clusters == null)
                throw new InvalidOperationException("Clusters not found");
            GameCluster cluster = clusters.Find(c => (c.Id == clusterId));
            return SetAddress(cluster.SegmentAddresses[0]);
        }

        public BaseGameCmd<TRequest, TResponse> SetAddress(string address)
        {
            TRequest request = Request;
            request.SetAddress(address);
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> DisableErrorPopup()
        {
            _errorPopupEnabled = false;
            return this;
        }


        // COMMAND NOTIFIER API (see CmdNotifier class for API descriptions)

        public BaseGameCmd<TRequest, TResponse> IfStarting(Action handler)
        {
            // The parameterless overloads wrap the handler, so every registration goes through the
            // IGameCmd form.
            return IfStarting((IGameCmd cmd) => handler());
        }

        public BaseGameCmd<TRequest, TResponse> IfStarting(Action<IGameCmd> handler)
        {
            Notifier.SetOnStarting(handler);
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IfOk(Action handler)
        {
            return IfOk((IGameCmd cmd) => handler());
        }

        public BaseGameCmd<TRequest, TResponse> IfOk(Action<IGameCmd> handler)
        {
            Notifier.SetOnOk(handler);
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IfError(Action handler)
        {
            return IfError((IGameCmd cmd) => handler());
        }

        public BaseGameCmd<TRequest, TResponse> IfError(Action<IGameCmd> handler)
        {
            Notifier.SetOnError(handler);
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IfFinished(Action handler)
        {
            return IfFinished((IGameCmd cmd) => handler());
        }

        public BaseGameCmd<TRequest, TResponse> IfFinished(Action<IGameCmd> handler)
        {
            Notifier.SetOnFinished(handler);
            return this;
        }


        // HANDLERS, "protected virtual" versions of COMMAND NOTIFIER API

        protected virtual bool OnStarting()
        {
            // The result is handed back from OnHttpStarting to HttpCmd.
            return false;
        }

        protected abstract void OnOk();

        protected virtual void OnError(FaultDto faultDto)
        {
            // Logs the fault together with the current consecutive-error count out of
            // MaxErrorsInRow. The dialog is skipped after DisableErrorPopup.
            Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
            if (_errorPopupEnabled)
                HandleError(faultDto, ErrorSource.GameCommand);
        }

        protected virtual void OnFinished()
        {
        }


        #region Error processing

        /// <summary>
        /// With handleIfReloginOnly set, the error is still processed, but the dialog is raised
        /// only when relogin is required.
        /// </summary>
        protected void HandleError(FaultDto faultDto, ErrorSource source, bool handleIfReloginOnly = false)
        {
            AppModel.Errors.Process(faultDto, source);
            // Relogin becomes required after MaxErrorsInRow consecutive connection errors.
            bool reloginRequired = GameServerConnectionStatus.IsReloginRequired();
            bool isSilent = true;
            // Auto-refresh errors stay silent and never force relogin on their own. For other
            // sources, AnotherUserSessionIsActive forces relogin and makes it interactive.
            if (source != ErrorSource.AutoRefresh)
            {
                reloginRequired |= (faultDto.ErrorCode == ErrorCode.AnotherUserSessionIsActive);
                isSilent = !(faultDto.ErrorCode == ErrorCode.AnotherUserSessionIsActive);
            }
            if (handleIfReloginOnly && !reloginRequired)
                return;
            StaticEvent.DispatchEnqueue(new GlobalEventGameCmdError {
                Command = this,
                Message = AppModel.Errors.GetMessage(faultDto, source),
                Buttons = AppModel.Errors.GetButtons(
                    faultDto, source, reloginRequired, ErrorDialogResult.Continue | ErrorDialogResult.Relogin | ErrorDialogResult.LogOut | ErrorDialogResult.Support),
                NativePopup = AppModel.Errors.NeedNativePopup(faultDto, source),
                ResultProcessingAction = result => {
                            // Continue needs no action beyond closing the dialog.
                            switch (result)
                            {
                                case ErrorDialogResult.Relogin:
                                    // Relogin is silent unless another user session is active; in
                                    // that case the user must sign in again.
                                    AuthOption authOption = isSilent ? AuthOption.Default : AuthOption.InteractionRequired;
                                    AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.With(authOption));
                                    break;
                                case ErrorDialogResult.LogOut:
                                    AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.With(AuthOption.InteractionRequired));
                                    break;
                                case ErrorDialogResult.Support:
                                    AppViewModel.KayakoSupport.OpenSupportForm(null);
                                    break;
                            }}
            });
        }

        #endregion


        #region HTTP impl

        public override void Execute()
        {
            // New commands are refused while an abort is in progress. A refused command never
            // starts, so none of its handlers fire.
            if (!GameCmdCoordinator.TryAddCommand(this))
            {
                Log.WarnFormat("Command not executed. [Command: {0}]", ((ICmd)this).Tag);
                return;
            }
            base.Execute();
        }


        protected sealed override bool OnHttpStarting()
        {
            EventAnalytics.LogEvent(AppModel.Analytics, this);
            // The finally block makes the notifier's start events fire even if OnStarting throws.
            try
            {
                return OnStarting();
            }
            finally
            {
                Notifier.OnStarting();
                Notifier.OnRequestStart();
            }
        }

        protected sealed override void OnHttpOk(bool fromCommandCache = false)
        {
            // Any reply ends network-unreachable logging, even a reply to a stale session.
            AppModel.LogService.LogEndNetworkUnreachable();

            // Replies for commands from a session that was aborted in the meantime are dropped.
            // They touch neither the error counter nor the handlers.
            if (!GameCmdCoordinator.IsCurrentSession(this))
                return;
            // A reply counts as a successful connection even if its body turns out to be a fault.
            GameServerConnectionStatus.OnHttpOk();

            // A result taken from the command cache skips parsing and the signature check.
            if (!fromCommandCache)
            {
                // False means the server sent a fault. A bad signature and NoResponseInCache throw
                // instead.
                if (!Response.InitJsonOnOk(Request))
                {
                    OnError_noexcept();
                    return;
                }
            }
            OnOk();
            Notifier.OnOk();
        }


        protected sealed override void OnHttpError(Exception e)
        {
            if (!GameCmdCoordinator.IsCurrentSession(this))
                return;
            // Explicit aborts and client-side logic failures, such as a bad signature, do not
            // count toward the relogin threshold.
            if (!ExplicitlyAborted && !(e is ClientLogicException))
                GameServerConnectionStatus.OnHttpError();
            Response.InitJsonOnError(Request, Actions, e);
            OnError_noexcept();
        }

        protected sealed override void OnHttpFinished()
        {
            // RemoveCommand runs for every command, current session or not, so the running list
            // and the abort wait stay consistent.
            if (GameCmdCoordinator.IsCurrentSession(this))
                OnFinished_noexcept();
            GameCmdCoordinator.RemoveCommand(this);
        }


        #region Exception-safe wrappers for API calls

        // "noexcept" wrappers intended to be used from HTTP functions, to provide guarantees that
        // internal processor exceptions will not prevent correct processing of the next HTTP cmds

        private void OnError_noexcept()
        {
            try
            {
                OnError(Response.FaultDto);
            }
            catch (Exception e)
            {
                Log.Error(Request?.Tag + ": OnError() exception", e);
            }
            // The notifier is told even when OnError threw.
            Notifier.OnError();
        }

        private void OnFinished_noexcept()
        {
            try
            {
                OnFinished();
            }
            catch (Exception e)
            {
                Log.Error(Request?.Tag + ": OnFinished() exception", e);
            }
            // The notifier is told even when OnFinished threw.
            Notifier.OnFinished();
        }

        #endregion

        #endregion
    }
}
