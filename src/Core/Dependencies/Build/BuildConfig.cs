/*
 * Serializable set of per-build identifiers and keys. It covers bundle and version data,
 * platform-specific ids for crash reporting, support, analytics, social, leaderboard and
 * attribution services, and endpoint URLs. It holds no logic. Every field is public and read or
 * written directly, so each stays null or zero until something assigns it.
 */
using System;
using UnityEngine;

namespace Assets.Core.Dependencies.Build
{
	[Serializable]
	public class BuildConfig
	{
		public string Name;
		public string BundleIdentifier;
		public string ProductName;
		public string BundleVersion;
		public string ClientVersion;
		public int ApplicationId;
		public string UpdateUrlAndroid;
		public string UpdateUrlIos;
		public string AppleApplicationId;
		public string AndroidBuckupKey;
		public string AndroidPushNotificationsSenderId;
		public string AndroidPlayGamesId;
		public string AppleItunesId;
		/// <summary>
		/// Crittercism ids are split per platform here, unlike the single client id that
		/// Crittercism.Init reads from BuildSettings.
		/// </summary>
		public string CrittercismAppClientIdIos;
		public string CrittercismAppClientIdAndroid;
		public string CrittercismApiKeyAndroid;
		public string KayakoApiKey;
		public string KayakoSecretKey;
		public string KayakoUrl;
		public int KayakoDepartmentId;
		public string GoogleAnalyticsCode;
		public string FacebookAppId;
		public string FacebookSendResourcesGiftId;
		public string IosDownloadConversionId;
		public string AdjustIdAndroid;
		public string AdjustIdIos;
		/// <summary>
		/// Leaderboard ids come in matching sets of five per platform: attack, defence, robbery,
		/// raid location and experience.
		/// </summary>
		public string GooglePlayBoardAttack;
		public string GooglePlayBoardDefence;
		public string GooglePlayBoardRobbery;
		public string GooglePlayBoardRaidLocation;
		public string GooglePlayBoardExperience;
		public string GameCenterBoardAttack;
		public string GameCenterBoardDefence;
		public string GameCenterBoardRobbery;
		public string GameCenterBoardRaidLocation;
		public string GameCenterBoardExperience;
		public int AdjustEnvironment;

		/// <summary>
		/// One Adjust event token per tracked milestone. The iOS and Android groups mirror each
		/// other, except that only Android has a TwoSessionInDay token.
		/// </summary>
		public string AdjustIosBecomeDepositor;
		public string AdjustIosCompleteTutorial;
		public string AdjustIosDay1Retention;
		public string AdjustIosDay7Retention;
		public string AdjustIosFbLogin;
		public string AdjustIosJoinOrCreateAlliance;
		public string AdjustIosReaches5Level;
		public string AdjustIosReaches10Level;
		public string AdjustIosFiveMinutsInGame;
		public string AdjustIosRegistration;
		public string AdjustIosDeposit;

		public string AdjustAndroidBecomeDepositor;
		public string AdjustAndroidCompleteTutorial;
		public string AdjustAndroidDay1Retention;
		public string AdjustAndroidDay7Retention;
		public string AdjustAndroidFbLogin;
		public string AdjustAndroidJoinOrCreateAlliance;
		public string AdjustAndroidReaches5Level;
		public string AdjustAndroidReaches10Level;
		public string AdjustAndroidFiveMinutsInGame;
		public string AdjustAndroidRegistration;
		public string AdjustAndroidDeposit;
		public string AdjustAndroidTwoSessionInDay;

		public string WeiboAppKey;
		public string WeiboAppSecretKey;

		public string ViberApiUrl;
		public string ViberAppId;

		public string TrackerUrl;

		/// <summary>
		/// Firebase app id and API key are kept per platform as strings; the Firebase wrapper gets
		/// its instance from Java and reads neither.
		/// </summary>
		public string AndroidFirebaseAppId;
		public string AndroidFirebaseApiKey;
		public string IosFirebaseAppId;
		public string IosFirebaseApiKey;
 }
}
