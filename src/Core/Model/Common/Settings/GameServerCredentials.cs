using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;

namespace Assets.Core.Model.Common.Settings
{
    /// <summary>
    /// Filled in two steps: authentication supplies the social id and keys, then sign-in supplies
    /// the user, session, locale and latest version.
    /// </summary>
    public class GameServerCredentials
    {
        #region Constants

        public const string UnityMobileIndex = "um";
        public const string FacebookUserIndex = "fb";
        public const string SocialIdFormat = UnityMobileIndex + "{0}";

        #endregion

        #region Properties

        public string UserSocialId;
        public string AuthKey;
        public string AuthSeed;
        public string ClientVersion;
        public string Locale;
        public long UserId;
        public string SessionId;
        public int LastClientVersion;

        #endregion

        #region Initialize

        public void Update(AuthenticateCmd.Output dto)
        {
            DeviceUser user = AppModel.Auth.GetCurrent();
            // The social id is "um" plus the device user's credential id, for example "um12345".
            UserSocialId = string.Format(SocialIdFormat, user.Credentials.Id);
            AuthKey = dto.Success.GameAuthKey;
            AuthSeed = dto.Success.GameAuthSeed;
        }

        public void UpdateLocale(string locale)
        {
            Locale = locale;
        }

        public void Update(SignInResultDto dto)
        {
            // Overwrites the locale given at construction with the server's choice.
            Locale = dto.LocaleName;
            UserId = dto.User.Id;
            SessionId = dto.SessionId;
            LastClientVersion = dto.LastClientVersion;
        }

        #endregion

        /// <summary>
        /// False only when ClientVersion parses and is below LastClientVersion. Example: "120"
        /// against 121 gives false. Unparsable text gives true.
        /// </summary>
        public bool CurrentClientVersionIsLatest()
        {
            int clientVersion;
            bool isLatest = int.TryParse(ClientVersion, out clientVersion) && clientVersion < LastClientVersion;

            return !isLatest;
        }

        public static long? TryGetSocialIdFromString(string socialId)
        {
            if (string.IsNullOrEmpty(socialId))
            {
                return null;
            }

            long numberSocialId;
            // Drops the first UnityMobileIndex.Length characters without checking them, so
            // "um12345" gives 12345.
            if (!long.TryParse(socialId.Remove(0, UnityMobileIndex.Length), out numberSocialId))
            {
                return null;
            }

            return numberSocialId;
        }
    }
}
