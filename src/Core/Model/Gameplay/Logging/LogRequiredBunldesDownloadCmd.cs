/*
 * Builds an auth command that reports the user id and the device's advertising id. The command
 * name is set in the constructor, and replies are ignored because both result handlers are empty.
 */
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Model.Network.AuthServer;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Logging
{
	public class LogRequiredBunldesDownloadCmd : AuthCmd<LogRequiredBunldesDownloadCmd.Input, Void>
	{
		public LogRequiredBunldesDownloadCmd(long? userId)
		{
			const string command = "LogRequiredBunldesDownload";
			var input = new Input();
			input.UserId = userId;
			input.AdvertiserId = GetAdvertiserId();
			// Init runs last so the input it receives is already filled in.
			Init(command, input);
		}

		protected override void OnOk()
		{
		}

		protected override void OnError(Network.GameServer.Dto.FaultDto faultDto)
		{ 
		}

		private string GetAdvertiserId()
			{
				string advertisingId = null;
				// The id is upper-cased only when the device returned one; a null id passes
				// through unchanged.
				advertisingId = DeviceManager.RequestGoogleAdvertisingId();
				if (advertisingId != null)
				{
					advertisingId = advertisingId.ToUpper();
				}
				return advertisingId;
			}

		public class Input
		{
			[JsonAttribute("u")]
			public long? UserId;

			[JsonAttribute("i")]
			public string AdvertiserId;
		}
	}
}
