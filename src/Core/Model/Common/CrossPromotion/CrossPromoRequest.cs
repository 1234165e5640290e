/*
 * Builds GET requests against the configured cross-promo base URL. The constructor starts the URL
 * as base/method and uses the method as the request tag, AddParam appends path segments, and Url
 * renders the accumulated text each time it is read.
 */
using System;
using System.Text;
using Assets.Core.Model.Network.HttpServer;
using JetBrains.Annotations;

namespace Assets.Core.Model.Common.CrossPromotion
{
    public class CrossPromoRequest : HttpRequest
    {
        private readonly StringBuilder _urlWithParams;

        public CrossPromoRequest([NotNull] string method)
        {
            // Fails at construction if no base URL is configured.
            if (string.IsNullOrEmpty(AppModel.Settings.Features.CrossPromoUrl))
                throw new InvalidOperationException("CrossPromo Api Url must be set");
            _urlWithParams = new StringBuilder(string.Format("{0}/{1}", AppModel.Settings.Features.CrossPromoUrl, method));
            HttpMethod = "GET";
            Tag = method;
        }

        public override string Url
        {
            get { return _urlWithParams.ToString(); }
        }

        public CrossPromoRequest AddParam([NotNull] string param)
        {
            // Each call adds one '/'-separated segment and returns the same instance so calls
            // chain, e.g. base "b", method "m", then AddParam("x") gives "b/m/x".
            _urlWithParams.AppendFormat("/{0}", param);
            return this;
        }


        private bool _built;

        protected sealed override void OnPreBuildWebRequest()
        {
            if (_built) return;
            _built = true;
        }
    }
}
