/*
 * A GET request whose URL is built once in the constructor with string.Format, e.g.
 * "promo/{0}?p={1}" with 5 and "x" gives "promo/5?p=x". The pre-build hook only records on the
 * first call that the request was built.
 */
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Network.PromoServer
{
    public class PromoRequest : HttpRequest
    {
        private bool _built;
        private readonly string _url;

        public PromoRequest(string urlWithParams, params object[] args)
        {
            HttpMethod = "GET";
            _url = string.Format(urlWithParams, args);
        }

        public override string Url
        {
            get
            {
                return _url;
            }
        }

        protected sealed override void OnPreBuildWebRequest()
        {
            if (_built)
                return;
            _built = true;
        }
    }
}
