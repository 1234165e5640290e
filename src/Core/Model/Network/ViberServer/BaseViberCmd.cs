using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Network.ViberServer
{
    /// <summary>
    /// A call of the Viber apps API. Listeners hear of it through the If methods; a reply with a
    /// failing status counts as an error.
    /// </summary>
    public abstract class BaseViberCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, ICmd
        where TRequest : HttpRequest
        where TResponse : ViberResponse, new()
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly CmdNotifier<BaseViberCmd<TRequest, TResponse>> Notifier;

        protected BaseViberCmd()
        {
            Notifier = new CmdNotifier<BaseViberCmd<TRequest, TResponse>>(this);
        }

        public string Tag
        {
            get { return Request.Tag; }
        }

        public BaseViberCmd<TRequest, TResponse> IfOk(Action<BaseViberCmd<TRequest, TResponse>> handler)
        {
            Notifier.SetOnOk(handler);
            return this;
        }

        public BaseViberCmd<TRequest, TResponse> IfError(Action<BaseViberCmd<TRequest, TResponse>> handler)
        {
            Notifier.SetOnError(handler);
            return this;
        }

        protected abstract void OnOk();

        protected override bool OnHttpStarting()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            return false;
        }

        protected override void OnHttpOk(bool fromCommandCache = false)
        {
            if (!Response.InitJsonOnOk())
            {
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}", Tag, Response.FaultDto);
                Notifier.OnError();
                return;
            }
            OnOk();
            Notifier.OnOk();
        }

        protected override void OnHttpError(Exception e)
        {
            Response.InitJsonOnError(e);
            Notifier.OnError();
        }

        protected override void OnHttpFinished()
        {
            Notifier.OnFinished();
        }
    }
}
