/*
 * Viber user id and access token; only a full constructor is defined, unlike FacebookCredentials.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Login
{
	public class ViberCredentials {
		[JsonAttribute("i")]
		public string UserId;
		[JsonAttribute("a")]
		public string AccessToken;

		public ViberCredentials(string userId, string accessToken) {
			UserId = userId;
			AccessToken = accessToken;
		}
	}
}
