/*
 * Numeric account id and auth key; the empty constructor leaves them at 0 and null.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Login
{
	public class PrimaryCredentials
	{
		[JsonAttribute("i")]
		public long Id;
		[JsonAttribute("a")]
		public string AuthKey;

		public PrimaryCredentials()
		{
		}

		public PrimaryCredentials(long id, string authKey)
		{
			Id = id;
			AuthKey = authKey;
		}
	}
}
