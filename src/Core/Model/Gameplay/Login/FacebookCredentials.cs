/*
 * Facebook user id and access token, serialized under "i" and "a".
 */
using Json;

namespace Assets.Core.Model.Gameplay.Login
{
	public class FacebookCredentials
	{
		[JsonAttribute("i")]
		public string UserId;
		[JsonAttribute("a")]
		public string AccessToken;
	}
}
