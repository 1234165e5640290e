/*
 * Viber login bridge. Login stores a callback and calls the native "Connect" with the app id and
 * the permission scope as an int. The result comes back through OnLoginFinished as a URL whose
 * query holds "authorized" and "token". Init attaches a ViberPlugin component to a GameObject so
 * that OnApplicationPause can react when the app resumes after Connect. If the resume did not come
 * from the activity, the callback is completed with null. _connectCalled ties these two paths
 * together.
 */
using System;
using Assets.Core.Dependencies;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Social.Viber.Data;
using Assets.Core.Dependencies.Utility;
using UnityEngine;

namespace Assets.Core.Dependencies.Social.Viber
{
    public class ViberPlugin : MonoBehaviour
    {
        private const string ViberReceiverName = "Viber";

        private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("com.braredex.social.ViberPlugin");
        private static bool _isInited;
        private static Action<string> _loginCallback;
        /// <summary>
        /// Set by Connect and cleared on the first resume that follows, so the pause check acts
        /// only once per login attempt.
        /// </summary>
        private static bool _connectCalled;

        public static void Init()
        {
            if (_isInited)
                return;

            InitReceiver();

            _isInited = true;
        }

        public static bool IsInstalled()
        {
            return AndroidHelper.CallStaticMethod<bool>("IsAvailable");
        }

        public static void Login(ViberPermissions scope, Action<string> callback)
        {
            _loginCallback = callback;
            Connect(scope);
        }

        private static void Connect(ViberPermissions scope)
        {
            _connectCalled = true;
            AndroidHelper.CallStaticMethod("Connect", BuildSettings.ViberAppId, (int) scope);
        }

        /// <summary>
        /// An empty URL gives the callback null. A non-empty URL is unescaped and parsed. The token
        /// is passed on only when "authorized" is non-empty; otherwise the callback is not invoked
        /// at all. Example: "...?authorized=1&amp;token=abc" yields "abc".
        /// </summary>
        public static void OnLoginFinished(string url)
        {
            if (_loginCallback == null)
                return;

            if (string.IsNullOrEmpty(url))
            {
                _loginCallback(null);
            }
            else
            {
                var query = LaunchParamsProcessing.ParseQueryString(Uri.UnescapeDataString(url));
                var authorized = query.Get("authorized");
                if (!string.IsNullOrEmpty(authorized))
                {
                    var token = query.Get("token");
                    _loginCallback(token);
                }
            }
        }

        private static void InitReceiver()
        {
            var viberPluginObject = PluginsHelper.CreateOrGetGameObject(ViberReceiverName);

            PluginsHelper.AddComponentOrUseExists<ViberPlugin>(viberPluginObject);
        }

        public static bool EnableInEditor = false;

        /// <summary>
        /// Pausing (pauseStatus true) and resumes with no pending Connect are ignored.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus || !_connectCalled)
                return;

            //IF signin it is browser Viber callback for Activity get null. Workaround
            if (!IsResumedFromActivity())
                OnLoginFinished(null);

            _connectCalled = false;
        }

        private static bool IsResumedFromActivity()
        {
            return AndroidCallsHelper.CallMethodFromActivity<bool>("IsResumedFromActivity");
        }
    }
}
