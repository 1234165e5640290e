using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.HttpServer.Failover;

namespace Assets.Core.Model.Network.LogServer
{
    /// <summary>
    /// A command to the log service: a game command sent to the log service's address when the
    /// settings give one. It is not retried, belongs to no session and shows no error dialog.
    /// </summary>
    public abstract class LogCmd<TIn, TOut> : GameCmd<TIn, TOut>
    {
        protected LogCmd()
        {
            SetFailover(HttpFailover.Disabled);
            IgnoreSession();
            DisableErrorPopup();
        }

        protected new GameRequest<TIn> Init(string method, TIn data)
        {
            var request = base.Init(method, data);
            var settings = AppModel.Settings.LogService;
            if (settings != null && !string.IsNullOrEmpty(settings.Url))
                request.Url = settings.Url;
            return request;
        }
    }
}
