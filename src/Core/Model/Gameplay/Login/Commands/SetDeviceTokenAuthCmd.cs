/*
 * Registers a device token with the auth server through "SetDeviceTokenExt", pairing it with the
 * device type read from settings when the command is built.
 */
using Assets.Core.Model.Common.Settings;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
	public class SetDeviceTokenAuthCmd : BaseAuthExtCmd<SetDeviceTokenAuthCmd.Input, Network.GameServer.Void>
	{
		public SetDeviceTokenAuthCmd(string token)
			: base("SetDeviceTokenExt", false)
		{
			Init(new Input {DeviceType = AppModel.Settings.Device.DeviceType, DeviceToken = token});
		}

		public class Input
		{
			[JsonAttribute("d")]
			public DeviceOSId DeviceType;
			[JsonAttribute("t")]
			public string DeviceToken;
		}
	}
}
