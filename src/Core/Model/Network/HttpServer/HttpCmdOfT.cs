using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Logging.Records;
using Assets.Core.Model.Network.HttpServer.Failover;
using Assets.Core.Model.Network.HttpServer.HttpCmdStrategy;
using Assets.Core.Model.Network.HttpServer.HttpCmdStrategy.Strategy;

namespace Assets.Core.Model.Network.HttpServer
{
    /// <summary>
    /// A command that runs once over HTTP. The transport is an HttpWebRequest strategy that calls
    /// back the four hooks; subclasses set Request before Execute and read Response in the hooks.
    /// Failover is off until SetFailover picks another.
    /// </summary>
    public abstract class HttpCmd<TRequest, TResponse> : HttpCmd, IHttpCmd
        where TRequest : HttpRequest
        where TResponse : HttpResponse, new()
    {
        private readonly HttpCmdStrategy<TRequest, TResponse> _strategy;

        protected HttpCmd()
        {
            _strategy = new HttpWebRequestCmdStrategy<TRequest, TResponse>(OnHttpStarting, OnHttpFinished, OnHttpOk, OnHttpError);
            _strategy.Actions = new List<CommandAction>();
            _strategy.SetFailover(HttpFailover.Disabled);
        }

        /// <summary>
        /// Can be set once only.
        /// </summary>
        public TRequest Request
        {
            get { return _strategy.Request; }
            protected set { _strategy.Request = value; }
        }

        /// <summary>
        /// A fresh response is made when the request starts, and again for each retry.
        /// </summary>
        public TResponse Response
        {
            get { return _strategy.Response; }
        }

        public int Timeout
        {
            get { return _strategy.Timeout; }
            set { _strategy.Timeout = value; }
        }

        public bool ExplicitlyAborted
        {
            get { return _strategy.ExplicitlyAborted; }
        }

        /// <summary>
        /// The steps the transport went through, kept for error logs.
        /// </summary>
        protected List<CommandAction> Actions
        {
            get { return _strategy.Actions; }
        }

        protected void SetFailover(IHttpFailover failover)
        {
            _strategy.SetFailover(failover);
        }

        public virtual void Execute()
        {
            _strategy.Execute();
        }

        public void Abort()
        {
            _strategy.Abort();
        }

        /// <summary>
        /// Returns true when the command filled Response itself, so no request is sent.
        /// </summary>
        protected abstract bool OnHttpStarting();

        protected abstract void OnHttpOk(bool fromCommandCache = false);

        protected abstract void OnHttpError(Exception e);

        protected abstract void OnHttpFinished();
    }
}
