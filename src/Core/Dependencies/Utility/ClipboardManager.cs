/*
 * Copies text through a method on the current Android activity, passing it an alert message, and
 * then logs the copied text.
 */
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Dependencies.Utility
{
    public static class ClipboardManager
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public static void CopyToClipboard(string text, string alertMessage)
        {
            using (var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                jo.Call("CopyReferalLink", text, alertMessage);
            }

            Log.InfoFormat("Copied to clipboard: [{0}]", text);
        }
    }
}
