/*
 * A login choice the user made explicitly: a new guest, a cluster, or a set of credentials.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Login
{
	public class ExplicitLoginData
	{
		[JsonAttribute("n")]
		public bool NewGuest;
		[JsonAttribute("c")]
		public int? ClusterId;
		[JsonAttribute("f")]
		public FacebookCredentials FacebookCredentials;
		[JsonAttribute("g")]
		public GlobalAuthCredentials GlobalCredentials;
		[JsonAttribute("v")]
		public ViberCredentials ViberCredentials;

		/// <summary>
		/// Unlike the check in DeviceUser, this one also requires a non-null Email.
		/// </summary>
		public bool IsGlobalWithoutPassword { get { return GlobalCredentials != null && GlobalCredentials.Email != null && GlobalCredentials.Password == null; } }
	}
}
