/*
 * JSON shape of a network connection record: app id, origin, network, and optional social and
 * Facebook user ids.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Logging
{
	public class NetworkConnectionDto
	{
		[JsonAttribute("a")]
		public long AppId;

		[JsonAttribute("f")]
		public FromId From;

		[JsonAttribute("o")]
		public long? RunOverSocialUserId;

		[JsonAttribute("n")]
		public NetworkId NetworkId;

		[JsonAttribute("k")]
		public string FacebookId;
	}
}
