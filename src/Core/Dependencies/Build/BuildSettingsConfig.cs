/*
 * A static, read-only facade over the project's build settings. Most properties resolve
 * CurrentConfig, which passes the BuildSettings instance from
 * ProjectConfigurationObject<BuildSettings>.Instance to BuildSettings.GetCurrentConfig, and then
 * return one field of the resulting BuildConfig. These getters cache nothing, so every read
 * repeats that lookup. The auth settings and the config index are the exceptions: they go straight
 * to static members of BuildSettings. The class is partial, so other parts may add members under
 * the same name.
 */
using Assets.Core.Dependencies.Config;

namespace Assets.Core.Dependencies.Build
{
    public static partial class BuildSettingsConfig
    {
        #region auth settings

        /// <summary>
        /// Reads a static member of BuildSettings, not the selected BuildConfig, so it never goes
        /// through CurrentConfig.
        /// </summary>
        public static AuthServers AuthSettings
        {
            get { return BuildSettings.AuthSettings; }
        }

        /// <summary>
        /// Both accessors pass straight through to BuildSettings; this class keeps no copy of the
        /// index.
        /// </summary>
        public static int CurrentConfigIndex
        {
            get { return BuildSettings.CurrentConfigIndex; }
            set { BuildSettings.CurrentConfigIndex = value; }
        }

        #endregion

        /// <summary>
        /// Resolved again on every access. It is internal, so only this assembly sees the raw
        /// BuildConfig, and outside callers use the typed properties below.
        /// </summary>
        internal static BuildConfig CurrentConfig
        {
            get { return BuildSettings.GetCurrentConfig(ProjectConfigurationObject<BuildSettings>.Instance); }
        }

        public static int ApplicationId
        {
            get { return CurrentConfig.ApplicationId; }
        }

        public static string BundleIdentifier
        {
            get { return CurrentConfig.BundleIdentifier; }
        }

        public static string ProductName
        {
            get { return CurrentConfig.ProductName; }
        }

        public static string BundleVersion
        {
            get { return CurrentConfig.BundleVersion; }
        }

        public static string ClientVersion
        {
            get { return CurrentConfig.ClientVersion; }
        }

        #region Url

        /// <summary>
        /// Returns the Android-suffixed field on every platform, because no conditional compilation
        /// or platform check is applied here.
        /// </summary>
        public static string UpdateUrl
        {
            get { return CurrentConfig.UpdateUrlAndroid; }
        }

        #endregion

        #region Id

        #region Apple

        /// <summary>
        /// Apple identifiers are plain passthroughs; a null or empty value in the config comes back
        /// unchanged.
        /// </summary>
        public static string AppleApplicationId
        {
            get { return CurrentConfig.AppleApplicationId; }
        }
        public static string AppleItunesId
        {
            get { return CurrentConfig.AppleItunesId; }
        }

        #endregion

        #region Android

        public static string AndroidBuckupKey
        {
            get { return CurrentConfig.AndroidBuckupKey; }
        }

        public static string AndroidPlayGamesId
        {
            get { return CurrentConfig.AndroidPlayGamesId; }
        }

        public static string AndroidPushNotificationsSenderId
        {
            get { return CurrentConfig.AndroidPushNotificationsSenderId; }
        }

        /// <summary>
        /// Like UpdateUrl, these two getters map to Android-suffixed config fields whatever the
        /// build target is.
        /// </summary>
        public static string CrittercismAppClientId
        {
            get { return CurrentConfig.CrittercismAppClientIdAndroid; }
        }

        public static string CrittercismApiKey
        {
            get { return CurrentConfig.CrittercismApiKeyAndroid; }
        }

        /// <summary>
        /// The support-desk values are returned exactly as stored; nothing here checks the URL, the
        /// keys or the department id.
        /// </summary>
        public static string KayakoApiKey
        {
            get { return CurrentConfig.KayakoApiKey; }
        }

        public static string KayakoSecretKey
        {
            get { return CurrentConfig.KayakoSecretKey; }
        }

        public static string KayakoUrl
        {
            get { return CurrentConfig.KayakoUrl; }
        }

        public static int KayakoDepartmentId
        {
            get { return CurrentConfig.KayakoDepartmentId; }
        }

        public static string GoogleAnalyticsCode
        {
            get { return CurrentConfig.GoogleAnalyticsCode; }
        }

        public static string FacebookAppId
        {
            get { return CurrentConfig.FacebookAppId; }
        }
        public static string FacebookSendResourcesGiftId
        {
            get { return CurrentConfig.FacebookSendResourcesGiftId; }
        }

        #endregion

        #region Adjust

        /// <summary>
        /// Returned as the raw int from the config; the code that consumes it decides what each
        /// value means.
        /// </summary>
        public static int AdjustEnvironment
        {
            get { return CurrentConfig.AdjustEnvironment; }
        }
        /// <summary>
        /// This id and every event token below read Android-suffixed fields of BuildConfig. The
        /// public names drop the platform, but the values are the Android ones on all targets.
        /// </summary>
        public static string AdjustId
        {
            get { return CurrentConfig.AdjustIdAndroid; }
        }
        public static string AdjustEventDeposit
        {
            get { return CurrentConfig.AdjustAndroidDeposit; }
        }
        public static string AdjustEventBecomeDepositor
        {
            get { return CurrentConfig.AdjustAndroidBecomeDepositor; }
        }
        public static string AdjustEventCompleteTutorial
        {
            get { return CurrentConfig.AdjustAndroidCompleteTutorial; }
        }
        public static string AdjustEventDay1Retention
        {
            get { return CurrentConfig.AdjustAndroidDay1Retention; }
        }
        public static string AdjustEventDay7Retention
        {
            get { return CurrentConfig.AdjustAndroidDay7Retention; }
        }
        public static string AdjustEventFbLogin
        {
            get { return CurrentConfig.AdjustAndroidFbLogin; }
        }
        public static string AdjustEventJoinOrCreateAlliance
        {
            get { return CurrentConfig.AdjustAndroidJoinOrCreateAlliance; }
        }
        public static string AdjustEventReaches5Level
        {
            get { return CurrentConfig.AdjustAndroidReaches5Level; }
        }
        public static string AdjustEventReaches10Level
        {
            get { return CurrentConfig.AdjustAndroidReaches10Level; }
        }
        public static string AdjustEventFiveMinutsInGame
        {
            get { return CurrentConfig.AdjustAndroidFiveMinutsInGame; }
        }
        public static string AdjustEventRegistration
        {
            get { return CurrentConfig.AdjustAndroidRegistration; }
        }
        public static string AdjustEventTwoSessionInDay
        {
            get { return CurrentConfig.AdjustAndroidTwoSessionInDay; }
        }

        #endregion

        #region google play boards

        /// <summary>
        /// The property names use "Boards", but each one maps to the singular "Board" field of
        /// BuildConfig; keep that in mind when searching for the config field.
        /// </summary>
        public static string GooglePlayBoardsAttack
        {
            get { return CurrentConfig.GooglePlayBoardAttack; }
        }

        public static string GooglePlayBoardsDefence
        {
            get { return CurrentConfig.GooglePlayBoardDefence; }
        }

        public static string GooglePlayBoardsRobbery
        {
            get { return CurrentConfig.GooglePlayBoardRobbery; }
        }

        public static string GooglePlayBoardsRaidLocation
        {
            get { return CurrentConfig.GooglePlayBoardRaidLocation; }
        }

        public static string GooglePlayBoardsExperience
        {
            get { return CurrentConfig.GooglePlayBoardExperience; }
        }

        #endregion

        #region game center boards

        public static string GameCenterBoardsAttack
        {
            get { return CurrentConfig.GameCenterBoardAttack; }
        }

        public static string GameCenterBoardsDefence
        {
            get { return CurrentConfig.GameCenterBoardDefence; }
        }

        public static string GameCenterBoardsRobbery
        {
            get { return CurrentConfig.GameCenterBoardRobbery; }
        }

        public static string GameCenterBoardsRaidLocation
        {
            get { return CurrentConfig.GameCenterBoardRaidLocation; }
        }

        public static string GameCenterBoardsExperience
        {
            get { return CurrentConfig.GameCenterBoardExperience; }
        }
        #endregion

        #region Weibo

        /// <summary>
        /// Key and secret are returned exactly as configured, with no encoding or decoding added
        /// here.
        /// </summary>
        public static string WeiboAppKey
        {
            get { return CurrentConfig.WeiboAppKey; }
        }

        public static string WeiboAppSecretKey
        {
            get { return CurrentConfig.WeiboAppSecretKey; }
        }

        #endregion

        #region Viber

        public static string ViberApiUrl
        {
            get { return CurrentConfig.ViberApiUrl; }
        }

        public static string ViberAppId
        {
            get { return CurrentConfig.ViberAppId; }
        }

        #endregion

        #region Tracker

        public static string TrackerUrl
        {
            get { return CurrentConfig.TrackerUrl; }
        }

        #endregion

        #region Firebase

        /// <summary>
        /// Both values come from the Android fields of the config on every platform, matching the
        /// other Android-mapped getters.
        /// </summary>
        public static string FirebaseAppId
        {
            get { return CurrentConfig.AndroidFirebaseAppId; }
        }

        public static string FirebaseApiKey
        {
            get { return CurrentConfig.AndroidFirebaseApiKey; }
        }

        #endregion

        #endregion
    }
}
