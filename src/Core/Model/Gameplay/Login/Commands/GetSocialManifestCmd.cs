/*
 * Requests the social bundles manifest from the game server. The constructor gathers the build's
 * application id, the configured client version and a hash supplied by the caller into Input. It
 * then registers that input under a fixed command name through Init.
 */
using System;
using Assets.Core.Dependencies.Build;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Login.Bundles;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class GetSocialManifestCmd : GameCmd<GetSocialManifestCmd.Input, ManifestDto>
    {
        public GetSocialManifestCmd(string knownHash)
        {
            // KnownHash is passed through unchanged; the other two values are read from global
            // settings when the command is created, not when it runs.
            var input = new Input
            {
                AppId = BuildSettingsConfig.ApplicationId,
                ClientVersion = AppModel.Settings.GameServer.Credentials.ClientVersion,
                KnownHash = knownHash
            };
            Init("GetSocialBundlesManifest", input);
        }

        protected override void OnOk(ManifestDto result)
        {
        }

        protected override void OnError(Network.GameServer.Dto.FaultDto faultDto)
        {

        }

        /// <summary>
        /// Serialized with single-letter keys a, k and c, which must match what the server expects.
        /// </summary>
        public class Input
        {
            [JsonAttribute("a")]
            public int AppId;

            [JsonAttribute("k")]
            public string KnownHash;

            [JsonAttribute("c")]
            public string ClientVersion;
        }
    }
}
