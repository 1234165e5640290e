/*
 * Game-server command tagged TrackUserSignIn. It sends the sign-in URL parameters and client info
 * built from device settings and the advertising id. The server returns no result to act on.
 */
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay
{

    public class TrackUserSignInCmd : GameCmd<TrackUserSignInCmd.Input, Void>
	{
		public TrackUserSignInCmd(string urlParams, string advertisingId)
		{
			const string tag = "TrackUserSignIn";
			var input = new Input()
			{
				UrlParams = urlParams,
				ClientInfo = new ClientInfo(AppModel.Settings.Device, advertisingId),
			};
			Init(tag, input);
		}

		protected override void OnOk(Void result)
		{
		}

		/// <summary>
		/// The constructor never sets DeviceType or LoginType, so those two fields keep their
		/// default values.
		/// </summary>
		public class Input
		{
			[JsonAttribute("l")]
			public string UrlParams;
            [JsonAttribute("d")]
		    public string DeviceType;
            [JsonAttribute("o")]
            public MobileLoginType LoginType;
            [JsonAttribute("c")]
            public ClientInfo ClientInfo;
        }
	}
}
