/*
 * Builds a server command that logs one share of an app link: the form it came from, the device
 * platform, whether a button was clicked, and an optional app name and quest id. The constructor
 * fills the request and calls Init with the command name, and success has no effect on the client.
 */
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Tracking
{
    public class LogViralitySharingCmd : GameCmdNoResult<LogViralitySharingCmd.Input>
    {
        public class Input
        {
            [JsonAttribute("p")]
            public PlatformId PlatformId;

            [JsonAttribute("f")]
            public int FormType;

            [JsonAttribute("qi")]
            public long? QuestId;

            [JsonAttribute("a")]
            public int ShareAction;

            [JsonAttribute("an")] 
            public string ApplicationName;
        }

        public LogViralitySharingCmd(int formType, bool buttonClicked, string appName = null, long? questId = null)
        {
            // Any device type other than iOS or Android is sent as Unknown.
            var platformId = PlatformId.Unknown;

            if (AppModel.Settings.Device.DeviceType == Assets.Core.Model.Common.Settings.DeviceOSId.iOs)
            {
                platformId = PlatformId.iOS;
            }
            else if (AppModel.Settings.Device.DeviceType == Assets.Core.Model.Common.Settings.DeviceOSId.Android)
            {
                platformId = PlatformId.Android;
            }

            string uri = "LogAppLinkSent";
            // ShareAction is the inverse of the flag: a clicked button sends 0, and anything else
            // sends 1.
            var parameter = new Input
            {
                FormType = formType,
                QuestId = questId,
                PlatformId = platformId,
                ShareAction = buttonClicked ? 0 : 1,
                ApplicationName = appName
            };

            Init(uri, parameter);
        }

        protected override void OnOk()
        {
        }
    }
}
