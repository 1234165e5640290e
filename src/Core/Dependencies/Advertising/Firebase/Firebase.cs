/*
 * Wraps the Java analytics singleton through Unity's JNI bridge. Init fetches the instance for the
 * activity's application context and sets a flag. TrackEvent logs a warning and drops events until
 * Init has run, while SetUserId initializes on demand.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Dependencies.Advertising.Firebase
{
	public static class Firebase
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private static bool _isInited;
		private static AndroidJavaObject _firebaseAnalytics;

		/// <summary>
		/// Init has no guard of its own, so each call fetches the instance again and overwrites
		/// _firebaseAnalytics.
		/// </summary>
		public static void Init()
		{
			Log.Info("Firebase Init()");
			var firebaseAnalytics = new AndroidJavaClass("com.google.firebase.analytics.FirebaseAnalytics");
			using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (var context = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (var applicationContext = context.Call<AndroidJavaObject>("getApplicationContext"))
					{
						_firebaseAnalytics = firebaseAnalytics.CallStatic<AndroidJavaObject>("getInstance", applicationContext);
					}
				}
			}
			_isInited = true;
		}

		public static void TrackEvent(string name)
		{
			if (!_isInited)
			{
				Log.Warn("Firebase isn't inited. Event was not tracked");
				return;
			}
			Log.Info("Firebase Track event: " + name);
			// Events are sent with a null parameter bundle, so only the name is recorded.
			_firebaseAnalytics.Call("logEvent", name, null);
		}

		public static void SetUserId(string id)
		{
			if (!_isInited)
				Init();
			_firebaseAnalytics.Call("setUserId", id);
			Log.InfoFormat("SetUserId: {0}", id);
		}
	}
}
