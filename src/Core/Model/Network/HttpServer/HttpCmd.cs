using System.Net;

namespace Assets.Core.Model.Network.HttpServer {
    //The base command class for all HTTPS commands.
    public abstract class HttpCmd {
        /// <summary>
        /// Runs once before any HttpCmd is first used. It allows 10 connections per host and sets
        /// up HTTPS handling.
        /// </summary>
        static HttpCmd() {
            ServicePointManager.DefaultConnectionLimit = 10;
            HttpsHandler.Init();
        }

        protected HttpCmd() {}
    }
}
