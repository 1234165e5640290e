/*
 * An account stored on the device: primary credentials plus optional global, Facebook or Viber
 * credentials.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Login
{
	public class DeviceUser
	{
		[JsonAttribute("c")]
		public PrimaryCredentials Credentials;
		[JsonAttribute("g")]
		public GlobalAuthCredentials GlobalCredentials;
		[JsonAttribute("f")]
		public FacebookCredentials FacebookCredentials;
		[JsonAttribute("v")]
		public ViberCredentials ViberCredentials;

		/// <summary>
		/// A guest has primary credentials and none of the three external ones.
		/// </summary>
		public bool IsGuest { get { return Credentials != null && GlobalCredentials == null && FacebookCredentials == null && ViberCredentials == null; } }
		public bool IsGlobalWithoutPassword { get { return GlobalCredentials != null && GlobalCredentials.Password == null; } }
	}
}
