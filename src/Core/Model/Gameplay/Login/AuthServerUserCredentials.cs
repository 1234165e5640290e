/*
 * Credentials for one login as stored under the OldCredentialsSettingsKeyFormat keys, with short
 * JSON names; AuthManager reads them in Migrate.
 */
using Assets.Core.Model.Common.Settings;
using Json;

namespace Assets.Core.Model.Gameplay.Login
{
    public class AuthServerUserCredentials
    {
        [JsonAttribute("i")]
        public long? SocialId;

        [JsonAttribute("e")]
        public string Email;

        [JsonAttribute("p")]
        public string Password;

        [JsonAttribute("a")]
        public string AuthSecurityKey;

        [JsonAttribute("s")]
        public int? ClusterId;

        public override string ToString()
        {
            // The password and security key are printed as "***", so logging this object shows
            // neither.
            return string.Format("(Sid='{0}', Email='{1}', Pass='{2}', SecKey='{3}' Cluster='{4}')",
                                 SocialId, Email, "***", "***", ClusterId);
        }
    }
}
