/*
 * Requests the bundles manifest, sending the application id, the device data and the hash already
 * known locally. OnOk and OnError add nothing, so any use of the returned ManifestDto is left to
 * whoever runs the command.
 */
using Assets.Core.Dependencies.Build;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login.Bundles;
using Assets.Core.Model.Network.AuthServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class GetManifestCmd : AuthCmd<GetManifestCmd.Input, ManifestDto>
    {
        public class Input
        {
            [JsonAttribute("a")]
            public int AppId;

            [JsonAttribute("k")]
            public string KnownHash;

            [JsonAttribute("d")]
            public DeviceData DeviceData;
        }

        public GetManifestCmd(string knownHash)
        {
            var input = new Input
                {
                    AppId = BuildSettings.ApplicationId,
                    DeviceData = AppModel.Settings.Device,
                    KnownHash = knownHash
                };
            
            Init("GetBundlesManifest", input);
        }

        protected override void OnOk()
        {
        }

        protected override void OnError(FaultDto faultDto)
        {
        }
    }
}
