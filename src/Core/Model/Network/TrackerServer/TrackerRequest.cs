using System;
using Assets.Core.Dependencies.Build;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Network.TrackerServer
{
    /// <summary>
    /// A GET to the install tracker with the device's advertising id.
    /// </summary>
    public class TrackerRequest : HttpRequest
    {
        private bool _built;

        public TrackerRequest(string tag)
        {
            Url = BuildSettingsConfig.TrackerUrl;
            HttpMethod = "GET";
            Tag = tag;
        }

        public string Aid { get; set; }

        protected override void OnPreBuildWebRequest()
        {
            if (_built)
                return;
            Url += "?aid=" + Uri.EscapeDataString(Aid ?? string.Empty);
            _built = true;
        }
    }
}
