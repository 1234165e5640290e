using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Assets.Core.Model.Network.HttpServer
{
    /// <summary>
    /// Address, method, headers and body of one HTTP call. Subclasses add their headers and body
    /// in OnPreBuildWebRequest, which runs on every build (a retry builds again), so it must guard
    /// against adding them twice.
    /// </summary>
    public class HttpRequest
    {
        public HttpRequest()
        {
            HttpMethod = "GET";
            HttpHeaders = new Dictionary<string, string>();
        }

        public HttpRequest(string url, string httpMethod, string tag)
            : this()
        {
            Url = url;
            HttpMethod = httpMethod;
            Tag = tag;
        }

        public virtual string Url { get; set; }

        public string HttpMethod { get; protected set; }

        public string Tag { get; protected set; }

        public Dictionary<string, string> HttpHeaders { get; private set; }

        /// <summary>
        /// Null when the request has no body; a GET never has one.
        /// </summary>
        public byte[] HttpBody { get; private set; }

        protected void SetHttpBody(string body)
        {
            HttpBody = body == null ? null : Encoding.UTF8.GetBytes(body);
        }

        protected virtual void OnPreBuildWebRequest()
        {
        }

        /// <summary>
        /// Prepares headers and body for transports that take them as they are.
        /// </summary>
        public void BuildRequest()
        {
            OnPreBuildWebRequest();
        }

        public HttpWebRequest BuildWebRequest()
        {
            OnPreBuildWebRequest();
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = HttpMethod;
            foreach (var header in HttpHeaders)
                request.Headers[header.Key] = header.Value;
            return request;
        }
    }
}
