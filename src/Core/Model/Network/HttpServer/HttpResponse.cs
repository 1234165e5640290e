using System.IO;
using System.Net;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.HttpServer.Caching;

namespace Assets.Core.Model.Network.HttpServer
{
    /// <summary>
    /// What came back for one HTTP call: the body with its content type and charset, or, after a
    /// failure, the headers and byte count received so far. Subclasses parse HttpData.
    /// </summary>
    public class HttpResponse
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string HttpContentType { get; private set; }

        public string HttpCharset { get; private set; }

        /// <summary>
        /// Null when no body arrived.
        /// </summary>
        public MemoryStream HttpData { get; private set; }

        /// <summary>
        /// Set only by InitHttpOnError; null when the failure came before any response.
        /// </summary>
        public WebHeaderCollection HttpHeaders { get; private set; }

        public long BytesRead { get; private set; }

        /// <summary>
        /// The HTTP cache entry that holds (or now received) this body, when the command uses the
        /// cache.
        /// </summary>
        public HttpCacheItem HttpCacheItem { get; set; }

        /// <summary>
        /// Only a 200 reply carries a body; any other status leaves HttpData null.
        /// </summary>
        public void InitHttpOnOk(HttpStatusCode statusCode, string contentType, string charset, MemoryStream data)
        {
            HttpContentType = contentType;
            HttpCharset = charset;
            if (statusCode != HttpStatusCode.OK)
            {
                Log.WarnFormat("HTTP status {0}: the reply has no body", (int)statusCode);
                return;
            }
            HttpData = data;
            if (HttpData != null)
            {
                HttpData.Position = 0;
                BytesRead = HttpData.Length;
            }
        }

        public void InitHttpOnOk(MemoryStream data)
        {
            InitHttpOnOk(HttpStatusCode.OK, null, null, data);
        }

        public void InitHttpOnOkFromCache(HttpCacheItem item, MemoryStream data)
        {
            HttpCacheItem = item;
            InitHttpOnOk(HttpStatusCode.OK, item.ContentType, item.Charset, data);
        }

        public void InitHttpOnError(System.Exception e, WebHeaderCollection headers, long bytesRead)
        {
            HttpHeaders = headers;
            BytesRead = bytesRead;
        }
    }
}
