using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Network.TrackerServer
{
    /// <summary>
    /// A question to the install tracker; the answer is in Response.Dto when OnOk runs.
    /// </summary>
    public abstract class TrackerCmd<TOut> : HttpCmd<TrackerRequest, TrackerResponse<TOut>>, ICmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Tag
        {
            get { return Request.Tag; }
        }

        protected TrackerRequest Init()
        {
            var request = new TrackerRequest(GetType().Name);
            Request = request;
            return request;
        }

        protected abstract void OnOk();

        protected override bool OnHttpStarting()
        {
            return false;
        }

        protected override void OnHttpOk(bool fromCommandCache = false)
        {
            if (Response.InitJsonOnOk())
                OnOk();
        }

        protected override void OnHttpError(Exception e)
        {
            Log.WarnFormat("{0}: ERROR - {1}", Tag, e.Message);
        }

        protected override void OnHttpFinished()
        {
        }
    }
}
