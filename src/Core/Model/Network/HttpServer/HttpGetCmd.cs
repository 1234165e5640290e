/*
 * Runs a plain GET for a URL and passes each lifecycle stage to handlers registered through a
 * CmdNotifier. The If* methods set one handler each and return the command, so registrations can
 * be chained before it runs. The command is never served from the command cache, and the handlers
 * get the command itself, not the response data.
 */
using System;
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.Model.Network.HttpServer
{
    public class HttpGetCmd : HttpCmd<HttpRequest, HttpResponse>, ICmd
    {
        private readonly CmdNotifier<HttpGetCmd> _notifier;

        public HttpGetCmd(string url)
        {
            _notifier = new CmdNotifier<HttpGetCmd>(this);
            Timeout = 5000;
            Request = new HttpRequest(url, "GET", "HttpGetCmd - " + url);
        }

        public string Tag { get { return Request.Tag; } }

        public HttpGetCmd IfStarting(Action<HttpGetCmd> handler)
        {
            _notifier.SetOnStarting(handler);
            return this;
        }

        public HttpGetCmd IfOk(Action<HttpGetCmd> handler)
        {
            _notifier.SetOnOk(handler);
            return this;
        }

        public HttpGetCmd IfError(Action<HttpGetCmd> handler)
        {
            _notifier.SetOnError(handler);
            return this;
        }

        public HttpGetCmd IfFinished(Action<HttpGetCmd> handler)
        {
            _notifier.SetOnFinished(handler);
            return this;
        }

        /// <summary>
        /// Returning false means the strategy always goes to the HTTP cache or the network.
        /// </summary>
        protected override bool OnHttpStarting()
        {
            _notifier.OnStarting();
            _notifier.OnRequestStart();
            return false;
        }

        protected override void OnHttpOk(bool fromCommandCache = false)
        {
            _notifier.OnOk();
        }

        protected override void OnHttpError(Exception e)
        {
            _notifier.OnError();
        }

        protected override void OnHttpFinished()
        {
            _notifier.OnFinished();
        }
    }
}
