/*
 * Sends the incognito flag to the auth server as "SetAllowShowProfileExt" and copies it into the
 * locally stored social user data only after the call succeeds.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
	public class SetAllowShowProfileCmd : BaseAuthExtCmd<SetAllowShowProfileCmd.Input, Network.GameServer.Void>
	{
		public SetAllowShowProfileCmd(bool incognitoMode)
			: base("SetAllowShowProfileExt", true)
		{
			Init(new Input { IncognitoMode = incognitoMode });
		}

		protected override void OnOk(Input input, Network.GameServer.Void output)
		{
			AppModel.Settings.SocialUser.Data.IncognitoMode = input.IncognitoMode;
		}

		public class Input
		{
			[JsonAttribute("a")]
			public bool IncognitoMode;
		}
	}
}
