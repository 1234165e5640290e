/*
 * Holds the authentication server URL given at construction.
 */
namespace Assets.Core.Model.Common.Settings
{
	public class AuthServerSettings
	{
		public readonly string AuthUrl;

		public AuthServerSettings(string authUrl)
		{
			AuthUrl = authUrl;
		}
	}
}
