/*
 * MonoBehaviour whose Init ensures that a receiver GameObject with this component exists, guarded
 * so it runs once. Static helpers ask the current Android activity to open SMS or mail clients,
 * share a link, or open an app by URL, and log each request. Rich-notification caching is set on a
 * separate Java helper class.
 */
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Dependencies.Utility
{
    public class MobileUtility : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private const string ObjectName = "MobileUtilityReceiver";

        private static bool _isInited;

        public MobileUtility()
        {

        }

        public static void Init()
        {
            if (_isInited)
                return;

            var receiver = PluginsHelper.CreateOrGetGameObject(ObjectName);

            PluginsHelper.AddComponentOrUseExists<MobileUtility>(receiver);
            _isInited = true;
        }

        public static void OpenNativeSMSClient(string message)
        {
            AndroidCallsHelper.CallMethodFromActivity("OpenSMSClient", message);
            Log.WarnFormat("OpenNativeSMSClient for Android, message: {0}", message);
        }

        /// <summary>
        /// Only subject and message are passed to the activity; info is not used.
        /// </summary>
        public static void OpenNativeMailClient(string subject, string message, string info)
        {
            AndroidCallsHelper.CallMethodFromActivity("OpenMailClient", subject, message);
            Log.WarnFormat("OpenNativeMailClient for Android, subject: {0} and message: {1}", subject, message);
        }

        public static void ShareLink(string text, string link)
        {
            AndroidCallsHelper.CallMethodFromActivity("ShareLink", text, link);
            Log.InfoFormat("Call ShareLink for Android, text: {0}, link: {1}", text, link);
        }

        /// <summary>
        /// An empty url falls back to browserUrl, or logs an error when that is empty as well. A
        /// non-empty url is tried natively first. The browser opens only if the activity returns
        /// false and browserUrl is set; otherwise nothing more happens.
        /// </summary>
        public static void TryOpenNativeApp(string url, string browserUrl = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                Log.Warn("Empty url for native app. Try open browser version");
                if (string.IsNullOrEmpty(browserUrl))
                {
                    Log.Error("Browser url is empty too");
                    return;
                }

                Application.OpenURL(browserUrl);
                return;
            }

            var openNativeAppSuccess = AndroidCallsHelper.CallMethodFromActivity<bool>("TryOpenApp", url);
            if (!openNativeAppSuccess && !string.IsNullOrEmpty(browserUrl))
            {
                Application.OpenURL(browserUrl);
            }
        }

        /// <summary>
        /// Builds a new helper for each call and passes the flag together with a fixed second
        /// argument of 5.
        /// </summary>
        public static void SetRichNotificationCacheParams(bool needCaching)
        {
            var notificationHelper = new AndroidCallsHelper("com.braredex.richNotifications.RichNotificationHelper");
            notificationHelper.CallStaticMethod("RichNotificationCaching", needCaching, 5);
        }
    }
}
