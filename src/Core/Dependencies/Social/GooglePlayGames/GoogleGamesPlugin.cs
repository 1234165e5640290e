/*
 * Static bridge to a Java Play Games class that goes through AndroidCallsHelper. Init must run
 * before Login: it creates the receiver GameObject and wires its events. It then passes that
 * object's name to the native "init" and keeps the callback for native-initiated logouts. Login
 * stores its callback and force flag in static fields, because the result may come back later
 * through the receiver. If permissions are missing, the login is deferred until the permission
 * confirmation arrives.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using UnityEngine;

namespace Assets.Core.Dependencies.Social.GooglePlayGames
{
    public static class GoogleGamesPlugin
    {
        private const string GooglePlayGamesPluginReceiverName = "GooglePlayGamesServicePluginReceiver";
        /// <summary>
        /// Second argument is true when the result comes from a login attempt and false when
        /// permissions were denied and no login was made.
        /// </summary>
        private static Action<bool, bool> _onLoginComlete;
        private static Action _onInternalLogout;
        /// <summary>
        /// Kept so a login deferred by the permission request can reuse the caller's force flag.
        /// </summary>
        private static bool _force;
        private static bool _isInited;

        private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("com.braredex.social.GooglePlayGamesService");

        public static bool IsActive
        {
            get { return AndroidHelper.CallStaticMethod<bool>("isAvailable"); }
        }

        public static string AccountName
        {
            get { return AndroidHelper.CallStaticMethod<string>("getAccountName"); }
        }

        /// <summary>
        /// Runs only once per process because of _isInited, so the receiver handlers are attached
        /// once. A second Init call does not replace the logout callback.
        /// </summary>
        public static void Init(Action callback)
        {
            if (_isInited)
                return;

            InitReceiver();

            // Attaches the calling thread to the Java VM before the native init call.
            AndroidJNI.AttachCurrentThread();
            AndroidHelper.CallStaticMethod("init", GooglePlayGamesPluginReceiverName);
            _onInternalLogout = callback;
            _isInited = true;
        }

        /// <summary>
        /// Each call overwrites the stored callback and force flag, so only the latest caller gets
        /// the result. Example: without permission, "requestPlayGamesPermissions" is called. Once
        /// the receiver reports granted=true, "login" runs with the stored force flag. With
        /// granted=false, the callback gets (false, false).
        /// </summary>
        public static void Login(bool force, Action<bool, bool> callback)
        {
            _onLoginComlete = callback;
            _force = force;

            if (HasPermissions())
            {
                AndroidHelper.CallStaticMethod("login", force);
            }
            else
            {
                AndroidHelper.CallStaticMethod("requestPlayGamesPermissions");
            }
        }

        public static void Logout()
        {
            AndroidHelper.CallStaticMethod("logout");
        }

        public static bool IsAuthenticated()
        {
            return AndroidHelper.CallStaticMethod<bool>("isSignedIn");
        }

        public static void ReportRaiting(string boardId, long value)
        {
            AndroidHelper.CallStaticMethod("reportRaiting", boardId, value);
        }

        public static void ReportAchievements(string achievementId, int value)
        {
            AndroidHelper.CallStaticMethod("reportAchievements", achievementId, value);
        }

        public static void ShowLeaderboard(string leaderboardId)
        {
            AndroidHelper.CallStaticMethod("showLeaderboard", leaderboardId);
        }

        public static void ShowAchievements()
        {
            AndroidHelper.CallStaticMethod("showAchievements");
        }

        private static bool HasPermissions()
        {
            return AndroidHelper.CallStaticMethod<bool>("hasPermission");
        }

        private static void InitReceiver()
        {
            // Reuses an existing GameObject or component with the receiver name, so the native
            // side and this code address the same object.
            var googleGamesPlugin = PluginsHelper.CreateOrGetGameObject(GooglePlayGamesPluginReceiverName);

            var googleGamesAndroidReceiver = PluginsHelper.AddComponentOrUseExists<GoogleGamesAndroidReceiver>(googleGamesPlugin);
            googleGamesAndroidReceiver.OnLoginCompleteEvent += (result) =>
            {
                if (_onLoginComlete != null)
                    _onLoginComlete(result, true);
            };

			googleGamesAndroidReceiver.OnInternalLogoutEvent += () =>
			{
				if (_onInternalLogout != null)
					_onInternalLogout();
			};

            googleGamesAndroidReceiver.OnConfirmCompleteEvent += (result) =>
            {
                if (result)
                {
                    AndroidHelper.CallStaticMethod("login", _force);
                }
                else
                {
                    if (_onLoginComlete != null)
                        _onLoginComlete(false, false);
                }
            };
        }
    }
}
