/*
 * Forwards local notification setup, scheduling and cancelling to a native Android helper class
 * through static JNI calls.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using UnityEngine;

namespace Assets.Core.Dependencies.Notifications
{
	public static class LocalNotifications
	{
		private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("com.braredex.notifications.NotificationsHelper");

		public static void Clear()
		{
		}
		
		public static void Init()
		{
			// Passes the application context rather than the activity. The using blocks release
			// each JNI reference once the call returns.
			using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (var currentActivity = player.GetStatic<AndroidJavaObject>("currentActivity"))
			using (var context = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
			{
				AndroidHelper.CallStaticMethod("Initialization", context);
			}
		}

		public static void Schedule(int id, bool enableSound, string title, string message, int deltaSec, int typeid, int serverId)
		{
			// The arguments go in this exact order, so the native Schedule signature has to match
			// it.
			AndroidHelper.CallStaticMethod("Schedule", id, enableSound, title, message, deltaSec, typeid, serverId);
		}

		public static void Cancel(int id)
		{
			AndroidHelper.CallStaticMethod("Cancel", id);
		}
	}
}
