/*
 * Base commands for promo server calls that turn the HTTP response into JSON and then a typed
 * result. BasePromoCmd seals the HTTP hooks and maps them to optional OnStarting, OnError and
 * OnFinished hooks and a required OnOk. Exceptions from OnError and OnFinished are logged and kept
 * here. PromoCmd adds typed access, handing the parsed Dto to OnOk(TOut).
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;
using Json;

namespace Assets.Core.Model.Network.PromoServer
{
    public abstract class PromoCmd<TOut> : BasePromoCmd<PromoRequest, PromoResponse<TOut>>
    {
        protected abstract void OnOk(TOut result);

        /// <summary>
        /// Subclasses call this to create and store the request; the URL is formatted once with the
        /// given arguments.
        /// </summary>
        protected PromoRequest Init(string urlWithParams, params object[] args)
        {
            Request = new PromoRequest(urlWithParams, args);
            return Request;
        }

        protected sealed override void OnOk()
        {
            OnOk(Response.Dto);
        }
    }

    public abstract class BasePromoCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, ICmd
        where TRequest : PromoRequest
        where TResponse : PromoResponse, new()
    {
        protected abstract void OnOk();

        string ICmd.Tag { get { return Request.Tag; } }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected virtual bool OnStarting()
        {
            return false;
        }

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

        /// <summary>
        /// A result from the command cache skips JSON parsing; a network result with no body goes
        /// to OnError and OnOk is not called. A parse failure throws out of this method to the
        /// strategy.
        /// </summary>
        protected sealed override void OnHttpOk(bool fromCommandCache = false)
        {
            if (!fromCommandCache)
            {
                if (!Response.InitJsonOnOk())
                {
                    OnError_noexcept();
                    return;
                }
            }

            OnOk();
        }

        protected sealed override void OnHttpError(Exception e)
        {
            OnError_noexcept();
        }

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
                var r = Request;
                Log.Error(string.Format("{0}: OnError() exception", r?.Tag), e);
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
                var r = Request;
                Log.Error(string.Format("{0}: OnFinished() exception", r?.Tag), e);
            }
        }
    }
}
