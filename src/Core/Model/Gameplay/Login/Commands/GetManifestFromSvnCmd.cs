/*
 * Downloads a bundle manifest over HTTP or HTTPS and exposes it as this command's result. Execute
 * signals the start, builds the URL from the constructor's protocol flag and a fixed path, and
 * hands two callbacks to WebHelper.SendRequest. OnOk stores the received Output in ResultDto, and
 * OnError wraps the exception in a FaultDto. Both callbacks then signal finish through Notifier.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Web;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Login.Bundles;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class GetManifestFromSvnCmd : WrapperCmd<GetManifestFromSvnCmd.Output>
    {
        private const string ManifestUrl = @"testsrv3.example/content/Social_webGl/sparta/BundlesManifest_0.1.0.js";
        private readonly bool _isSecureProtocol;

        public GetManifestFromSvnCmd(bool isSecure) : base("GetManifestFromSvnCmd")
        {
            _isSecureProtocol = isSecure;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            // The scheme comes only from the flag given to the constructor; the path part is the
            // same in both cases.
            var secureProtocol = _isSecureProtocol ? "https://" : "http://";
            var url = secureProtocol + ManifestUrl;
            WebHelper.SendRequest<Output>(url, OnOk, OnError);
        }

        private void OnOk(Output output)
        {
            // The result is stored before OnOk is signalled, so a listener reacting to success can
            // already read ResultDto.
            ResultDto = output;
            Notifier.OnOk();           
            Notifier.OnFinished();
        }

        private void OnError(Exception ex)
        {
            // FaultDto is set before OnError fires for the same reason: handlers of the error can
            // inspect it.
            FaultDto = new FaultDto(ex);
            Notifier.OnError();
            Notifier.OnFinished();
        }

        /// <summary>
        /// Each field is bound to a short JSON key, so renaming a C# field is harmless but changing
        /// a key breaks parsing.
        /// </summary>
        public class Output
        {
            [JsonAttribute("bd")]
            public BuildInfo BuildInfo;

            [JsonAttribute("m")]
            public string ManifestSerialized;

            [JsonAttribute("mf")]
            public VersionedManifest Manifest;

            [JsonAttribute("hl")]
            public Dictionary<string, BundleEditorInfo> BundleInfos;

            public class BundleEditorInfo
            {
                [JsonAttribute("h")]
                public string Hash;

                [JsonAttribute("l")]
                public Dictionary<string, string> LocalesHash;
            }
        }
    }
}
