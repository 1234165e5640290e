using Assets.Core.Dependencies.Config;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Core.Dependencies.Build
{
    public partial class BuildSettings : ProjectConfigurationObject<BuildSettings>, IProjectRuntimeConfig
    {
        /// <summary>
        /// Every static accessor below reads from the entry of _configs picked by
        /// _currentConfigIndex, so changing the index switches all ids, keys and tokens together.
        /// The lookup itself is done by GetCurrentConfig.
        /// </summary>
        [SerializeField]
        private List<BuildConfig> _configs;

        [SerializeField]
        private int _currentConfigIndex;

        [SerializeField]
        private AuthServers _authSettings;

        /// <summary>
        /// Read again on every access, so the next call sees a change to CurrentConfigIndex. A
        /// caller that stored a value keeps the old profile's value.
        /// </summary>
        public static BuildConfig CurrentConfig
        {
            get { return GetCurrentConfig(Instance); }
        }

        internal static BuildConfig GetCurrentConfig(BuildSettings settings)
        {
            return settings._configs[settings._currentConfigIndex];
        }

        public static int CurrentConfigIndex
        {
            get { return Instance._currentConfigIndex; }
            set 
            {
                // Writes and marks dirty only on a real change, so setting the same index again
                // does nothing.
                if (Instance._currentConfigIndex != value)
                {
                    Instance._currentConfigIndex = value;
                    MarkAsDirty();
                } 
            }
        }

        /// <summary>
        /// Not chosen per profile: one AuthServers value is shared by every entry in _configs.
        /// </summary>
        public static AuthServers AuthSettings
        {
            get { return Instance._authSettings; }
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

        /// <summary>
        /// Always reads the Android field, whatever platform runs. The same holds for
        /// CrittercismAppClientId, AdjustId, the Adjust event tokens and the Firebase values below.
        /// </summary>
        public static string UpdateUrl
        {
            get { return CurrentConfig.UpdateUrlAndroid; }
        }

        /// <summary>
        /// The Apple and Game Center values have no Android counterpart and are returned as the
        /// profile holds them.
        /// </summary>
        public static string AppleApplicationId
        {
            get { return CurrentConfig.AppleApplicationId; }
        }

        public static string AppleItunesId
        {
            get { return CurrentConfig.AppleItunesId; }
        }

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

        public static string CrittercismAppClientId
        {
            get { return CurrentConfig.CrittercismAppClientIdAndroid; }
        }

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

        public static int AdjustEnvironment
        {
            get { return CurrentConfig.AdjustEnvironment; }
        }

        public static string AdjustId
        {
            get { return CurrentConfig.AdjustIdAndroid; }
        }

        /// <summary>
        /// Property and config field names differ (AdjustEvent... here, AdjustAndroid... in the
        /// config), so search for both forms when renaming an event.
        /// </summary>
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

        /// <summary>
        /// Leaderboard ids come from the active profile, so each profile can point at its own
        /// boards.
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

        public static string WeiboAppKey
        {
            get { return CurrentConfig.WeiboAppKey; }
        }

        public static string WeiboAppSecretKey
        {
            get { return CurrentConfig.WeiboAppSecretKey; }
        }

        public static string ViberApiUrl
        {
            get { return CurrentConfig.ViberApiUrl; }
        }

        public static string ViberAppId
        {
            get { return CurrentConfig.ViberAppId; }
        }

        public static string FirebaseAppId
        {
            get { return CurrentConfig.AndroidFirebaseAppId; }
        }

        public static string FirebaseApiKey
        {
            get { return CurrentConfig.AndroidFirebaseApiKey; }
        }
    }
}
