/*
 * Reads and changes notification tracking data kept on the native Android side: the reason the app
 * was opened, the last action id, the stored notification log as a JSON string and the last
 * notification date.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Gameplay.Tracking;
using Json;
using UnityEngine;

namespace Assets.Core.Dependencies.Notifications
{
	public static class NotificationsNativeHelper
	{
		private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("com.braredex.notifications.logs.NotificationTrackingHelper");


		public static int GetOpenReason()
		{
			return AndroidHelper.CallStaticMethod<int>("GetOpenReason");
		}

		public static void ChangeLastActionId(PushNotificationClientActionId actionId)
		{
			// The enum is sent as its int value, so the native side sees only the number.
			AndroidHelper.CallStaticMethod("ChangeLastActionId", (int) actionId);
		}

		public static string GetAllNotificationsJson()
        {
            return AndroidHelper.CallStaticMethod<string>("GetAllNotification");
        }

        public static void RemoveNotifications()
        {
            AndroidHelper.CallStaticMethod("RemoveLogs");
        }

        public static string GetLastNotificationDate()
        {
            return AndroidHelper.CallStaticMethod<string>("GetLastNotificationDate");
        }
	}
}
