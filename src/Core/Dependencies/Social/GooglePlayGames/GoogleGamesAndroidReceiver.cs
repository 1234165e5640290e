/*
 * MonoBehaviour that receives Google Play Games results on the receiver GameObject and forwards
 * each one to a delegate field. GoogleGamesPlugin.InitReceiver subscribes to these fields. Login
 * success and failure both go to OnLoginCompleteEvent as true or false. A logout goes to
 * OnInternalLogoutEvent. A permission confirmation arrives as JSON and is reduced to its "granted"
 * flag.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Json;
using UnityEngine;

namespace Assets.Core.Dependencies.Social.GooglePlayGames
{
    public class GoogleGamesAndroidReceiver : MonoBehaviour
    {
        /// <summary>
        /// JSON shape of a permission confirmation; only the "granted" field is read.
        /// </summary>
        public class ConfirmPermissionsData
        {
            [JsonAttribute("granted")]
            public bool Granted;
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A null check precedes every invocation, so a result that arrives with no subscriber is
        /// logged and dropped.
        /// </summary>
        public Action<bool> OnLoginCompleteEvent;
        public Action OnInternalLogoutEvent;
        public Action<bool> OnConfirmCompleteEvent;

        public void OnLoginSuccess()
        {
            Log.Info("OnLoginSuccess received");

            if (OnLoginCompleteEvent != null)
                OnLoginCompleteEvent(true);
        }

        public void OnLoginFailed()
        {
            Log.Info("OnLoginFailed received");

            if (OnLoginCompleteEvent != null)
                OnLoginCompleteEvent(false);
        }

        public void OnLogout()
        {
            Log.Info("OnLogout received");

            if (OnInternalLogoutEvent != null)
                OnInternalLogoutEvent();
        }

        /// <summary>
        /// A null or empty payload logs an error and returns. With no subscriber the JSON is not
        /// parsed at all, so parsing happens only when someone will use the result.
        /// </summary>
        public void OnConfirmPermissions(string json)
        {
            Log.InfoFormat("OnConfirmPermissions received[data={0}]", json ?? "<NULL>");

            if (string.IsNullOrEmpty(json))
            {
                Log.Error("OnConfirmPermissions error. Json data is null");

                return;
            }

            if (OnConfirmCompleteEvent == null)
                return;

            var deserializeObject = Json.JsonMain.FromJsonStr<ConfirmPermissionsData>(json, false);

            OnConfirmCompleteEvent(deserializeObject.Granted);
        }
    }
}
