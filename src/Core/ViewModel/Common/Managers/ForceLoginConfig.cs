/*
 * Turns serializable login settings into credentials: TryGetDeviceUser builds a DeviceUser holding
 * whichever credential sets the fields fully supply, or null if none, and TryGetLoginParams
 * derives global login params from that result.
 */
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.ViewModel.Common.Managers
{
	[System.Serializable]
	public class ForceLoginConfig
	{
		public int    ClusterId;

		public string SocialId;

		public string Email;

		public string Password;

		public bool PassIsMd5;

		public string AuthSecurityKey;

		public DeviceUser TryGetDeviceUser()
		{
			var user = new DeviceUser();
			long socialId;
			// A SocialId that does not parse as a long leaves primary credentials unset without
			// any error.
			if (!string.IsNullOrEmpty(this.SocialId) && !string.IsNullOrEmpty(this.AuthSecurityKey) && long.TryParse(this.SocialId, out socialId))
			{
				user.Credentials = new PrimaryCredentials(socialId, this.AuthSecurityKey);
			}
			if (!string.IsNullOrEmpty(this.Email) && !string.IsNullOrEmpty(this.Password))
			{
				// Password is MD5-hashed here unless PassIsMd5 says it already holds the hash.
				user.GlobalCredentials = new GlobalAuthCredentials(this.Email, this.PassIsMd5 ? this.Password : SignatureUtils.GetMd5Hash(this.Password));
			}
			return user.Credentials != null || user.GlobalCredentials != null ? user : null;
		}

		public LoginParams TryGetLoginParams()
		{
			var user = this.TryGetDeviceUser();
			if (user == null)
			{
				return null;
			}
			// Params are returned only when global credentials exist without primary ones; every
			// other user, including one with both, gets null.
			return user.Credentials == null && user.GlobalCredentials != null ?
				LoginParams.Global(user.GlobalCredentials.Email, user.GlobalCredentials.Password, null) :
				null;
		}
	}
}
