/*
 * Sends the user's full social data to the game server as "SetUserFullSocialData"; no result is
 * expected and success triggers nothing further.
 */
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
	public class UpdateSocialDataCmd : GameCmdNoResult<UpdateSocialDataCmd.Input>
	{
		public UpdateSocialDataCmd(UserSocialData socialData)
		{
			const string tag = "SetUserFullSocialData";
			var input = new Input {SocialData = socialData};
			Init(tag, input);
		}

		protected override void OnOk()
		{
		}

		public class Input
		{
			[JsonAttribute("s")]
			public UserSocialData SocialData;
		}
	}
}
