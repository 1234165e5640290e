/*
 * Calls the Viber "get_profile" method with a token. On success it passes the returned id, name
 * and photo to AppModel.Social.Viber.UpdateUser.
 */
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	using Network.ViberServer;

	public class GetViberProfileCmd : ViberCmd<GetViberProfileCmd.Input, GetViberProfileCmd.Output>
	{
		public GetViberProfileCmd(string token)
		{
			Init("get_profile", new Input
			{
				Token = token
			});
		}

		protected override void OnOk(Output result)
		{
			// All three fields are forwarded as received, including any that came back null.
			AppModel.Social.Viber.UpdateUser(result.Id, result.Name, result.Photo);
		}

		public class Input
		{
			[JsonAttribute("token")]
			public string Token;
		}

		public class Output : ViberDto
		{
			[JsonAttribute("Id")]
			public string Id;
			[JsonAttribute("Name")]
			public string Name;
			[JsonAttribute("Photo")]
			public string Photo;
		}
	}
}
