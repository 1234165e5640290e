/*
 * Sends app events to Facebook through the Unity SDK. Each public method builds its parameter
 * dictionary on the calling thread and hands a LogEvent call to
 * AppModel.MainThread.DispatchOrEnqueue under its own tag. LogEvent writes a marker per event name
 * into local settings. Install and first-purchase events are therefore sent at most once per
 * settings store, while the other events are sent every time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
    public class FacebookTrackingManager
    {
        #region Constants

        /// <summary>
        /// Prefix for the local settings keys that mark an event as already sent.
        /// </summary>
        private const string EventKeyPrefix = "FacebookManager.";

        #endregion

        #region Classes

        private static class FbCustomEvents
        {
            public const string AppInstall = "appInstall";
            public const string AppLaunch = "appLaunch";
            public const string PurchaseCancelled = "purchaseCancelled";
            public const string BecomeDepositor = "become_depositor";
        }

        private static class FbCustomParameters
        {
            public const string UserId = "userId";
            public const string GoldMoneyCount = "goldMoneyCount";
        }

        #endregion

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void LogAppInstall()
        {
            // Marked first-only, so the install event goes out once; later calls stop at the
            // stored marker.
            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogAppInstall",
                () => LogEvent(FbCustomEvents.AppInstall, true));
        }

        public void LogAppLaunch()
        {
            // Not first-only: every launch is logged, and the marker is merely rewritten.
            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogAppLaunch",
                () => LogEvent(FbCustomEvents.AppLaunch, false));
        }

        public void LogCompleteRegistration(string method)
        {
            var parameters = new Dictionary<string, object>
            {
                {"fb_registration_method", method}
            };

            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogCompleteRegistration",
                () => LogEvent(AppEventName.CompletedRegistration, false, parameters));
        }

        public void LogLevelAchieved(int level, string user)
        {
            var parameters = new Dictionary<string, object>
            {
                {FbCustomParameters.UserId, user},
                {AppEventParameterName.Level, level}
            };

            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogLevelAchieved",
                () => LogEvent(AppEventName.AchievedLevel, false, parameters));
        }

        public void LogCompleteTutorial(string user)
        {
            var parameters = new Dictionary<string, object>
            {
                {FbCustomParameters.UserId, user}
            };

            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogCompleteTutorial",
                () => LogEvent(AppEventName.CompletedTutorial, false, parameters));
        }

        public void LogInitiateCheckout(string user, string productId, long goldMoneyCount)
        {
            // The product id goes under the SDK's content id parameter and the gold amount under a
            // custom key.
            var parameters = new Dictionary<string, object>
            {
                {FbCustomParameters.UserId, user},
                {AppEventParameterName.ContentID, productId},
                {FbCustomParameters.GoldMoneyCount, goldMoneyCount}
            };

            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogInitiateCheckout",
                () => LogEvent(AppEventName.InitiatedCheckout, false, parameters));
        }

        public void LogPurchase(string user, string productId, long goldMoneyCount)
        {
            var parameters = new Dictionary<string, object>
            {
                {FbCustomParameters.UserId, user},
                {AppEventParameterName.ContentID, productId},
                {FbCustomParameters.GoldMoneyCount, goldMoneyCount}
            };

            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogPurchase",
                () => LogEvent(AppEventName.Purchased, false, parameters));
        }

        public void LogPurchaseCancelled(string user)
        {
            var parameters = new Dictionary<string, object>
            {
                {FbCustomParameters.UserId, user}
            };

            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogPurchaseCancelled",
                () => LogEvent(FbCustomEvents.PurchaseCancelled, false, parameters));
        }

        public void LogFirstPurchase(string user)
        {
            var parameters = new Dictionary<string, object>
            {
                {FbCustomParameters.UserId, user}
            };

            // The dispatch tag and event name differ from the method name; the event is
            // first-only, like the install event.
            AppModel.MainThread.DispatchOrEnqueue(
                "FTM.LogBecomeDepositor",
                () => LogEvent(FbCustomEvents.BecomeDepositor, true, parameters));
        }

        private void LogEvent(string eventName, bool onlyFirst, Dictionary<string, object> parameters = null)
        {
            // Nothing is stored when the SDK is not initialised, so a first-only event can still
            // be sent by a later call.
            if (!FB.IsInitialized)
            {
                return;
            }

            if (string.IsNullOrEmpty(eventName))
            {
                Log.Error("FB event name is null or empty!");
                return;
            }

            var settings = AppModel.Settings.Local;
            // For example, the install event uses the key "FacebookManager.appInstall"; the key
            // holds no user id, so first-only events are counted per local settings store, not per
            // user.
            var key = string.Format("{0}{1}", EventKeyPrefix, eventName);
            var isExist = settings.IsExist(key);
            if (isExist)
            {
                if (onlyFirst)
                {
                    return;
                }
            }

            // The marker is saved before the SDK call, so a first-only event whose LogAppEvent
            // throws is still treated as sent.
            settings.SetString(key, "true");
            settings.Save();

            try
            {
                // The value-to-sum argument is null here; amounts travel only in the parameters.
                FB.LogAppEvent(eventName, null, parameters);
                Log.InfoFormat("Event [Name={0}] was tracked", eventName);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the dispatched action does not throw.
                Log.Error(ex);
            }
        }
    }
}
