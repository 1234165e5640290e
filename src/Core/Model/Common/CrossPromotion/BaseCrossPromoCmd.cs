/*
 * Turns the HttpCmd lifecycle hooks into simpler cross-promotion callbacks for subclasses. The
 * HTTP hooks are sealed except the finish hook. Starting delegates to OnStarting. A success either
 * validates the response JSON and calls OnOk, or calls OnError, and a failure also calls OnError.
 * Exceptions thrown from OnError or OnFinished are logged with the request tag and are not
 * rethrown.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Common.CrossPromotion
{
    public abstract class BaseCrossPromoCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, ICmd
        where TRequest : CrossPromoRequest
        where TResponse : CrossPromoResponse, new()
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        string ICmd.Tag { get { return Request.Tag; } }

        protected virtual bool OnStarting()
        {
            return false;
        }

        protected abstract void OnOk();

        protected virtual void OnError()
        {
        }

        protected virtual void OnFinished()
        {
        }

        protected sealed override bool OnHttpStarting()
        {
            return OnStarting();
        }

        protected sealed override void OnHttpOk(bool fromCommandCache = false)
        {
            // Responses served from the command cache skip InitJsonOnOk. A fresh response that
            // fails it is handled as an error, so OnOk here runs only after the JSON has been set
            // up.
            if (!fromCommandCache && !Response.InitJsonOnOk())
            {
                OnError_noexcept();
            }
            else
            {
                OnOk();
            }
        }

        protected sealed override void OnHttpError(Exception e)
        {
            OnError_noexcept();
        }

        /// <summary>
        /// This hook is not sealed, so an override that skips calling base also skips OnFinished.
        /// </summary>
        protected override void OnHttpFinished()
        {
            OnFinished_noexcept();
        }

        private void OnError_noexcept()
        {
            try
            {
                OnError();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}: OnError() exception", Request?.Tag), e);
            }
        }

        private void OnFinished_noexcept()
        {
            try
            {
                OnFinished();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}: OnFinished() exception", Request?.Tag), e);
            }
        }
    }
}
