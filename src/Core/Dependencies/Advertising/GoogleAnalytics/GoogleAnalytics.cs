/*
 * Sends analytics events and screen views to the Android analytics library through Unity's JNI
 * wrappers. Init runs once: it gets the library singleton from the application context, creates a
 * tracker from the build settings' code, and configures dispatch, sampling and app metadata.
 * LogEvent does nothing before Init. Each event or screen view is built with a Java HitBuilders
 * builder and sent through the shared tracker.
 */
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Dependencies.Advertising.GoogleAnalytics
{
	public static class GoogleAnalytics
	{
		/// <summary>
		/// These constants feed the Java setters in InitializeAndroidTracker. SampleFrequency 100
		/// on the 0–100 scale keeps every hit.
		/// </summary>
		public const int DispatchPeriod = 5;
		public const bool DryRun = false;
		public const bool AnonymizeIp = false;
		public const float SampleFrequency = 100f;

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private static bool _isInited;

		private static AndroidJavaObject _googleAnalytics;
		private static AndroidJavaObject _googleTracker;

		public static void Init()
		{
			if (_isInited)
				return;

			Log.Info("Initialize Google Analytics");
			InitializeAndroidTracker();
			_isInited = true;
		}

		public static void LogEvent(string category, string eventName, string label = "", long count = 0)
		{
			if (!_isInited)
				return;
			Log.Info("GoogleAnalytics Track event: " + eventName);
			LogEventAndroid(category, eventName, label, count);
		}

		/// <summary>
		/// Unlike LogEvent, this has no init check, so it relies on Init having already created
		/// _googleTracker.
		/// </summary>
		public static void LogScreen(string screenName)
		{
			Log.Info("GoogleAnalytics LogScreen: " + screenName);
			LogScreenAndroid(screenName);
		}

		private static void InitializeAndroidTracker()
		{
			var gaClass = new AndroidJavaClass("com.google.android.gms.analytics.GoogleAnalytics");

			using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject context = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaObject applicationContext = context.Call<AndroidJavaObject>("getApplicationContext"))
					{
						_googleAnalytics = gaClass.CallStatic<AndroidJavaObject>("getInstance", applicationContext);
					}
				}
			}

			// The tracker must exist before its setters run; app name, id and version are read
			// from BuildSettings.
			_googleTracker = _googleAnalytics.Call<AndroidJavaObject>("newTracker", BuildSettings.GoogleAnalyticsCode);
			_googleAnalytics.Call("setLocalDispatchPeriod", DispatchPeriod);
			_googleAnalytics.Call("setDryRun", DryRun);
			_googleTracker.Call("setSampleRate", (double)SampleFrequency); // 0.0-100.0
			_googleTracker.Call("setAnonymizeIp", AnonymizeIp);

			_googleTracker.Call("setAppName", BuildSettings.ProductName);
			_googleTracker.Call("setAppId", BuildSettings.BundleIdentifier);
			_googleTracker.Call("setAppVersion", BuildSettings.BundleVersion);
		}

		private static void LogEventAndroid(string category, string eventName, string label, long count)
		{
			// Build and send event.
  AndroidJavaObject builder = new AndroidJavaObject(
    "com.google.android.gms.analytics.HitBuilders$EventBuilder");
			// The builder setters return the builder and their results are discarded, since the
			// calls act on the same Java object. An empty label is left unset rather than sent as
			// an empty string.
			builder.Call<AndroidJavaObject>("setCategory", category);
			builder.Call<AndroidJavaObject>("setAction", eventName);
			builder.Call<AndroidJavaObject>("setValue", count);
			if (!string.IsNullOrEmpty(label))
				builder.Call<AndroidJavaObject>("setLabel", label);
			AndroidJavaObject eventValue = builder.Call<AndroidJavaObject>("build");
			_googleTracker.Call("send", eventValue);
		}

		private static void LogScreenAndroid(string screenName)
		{
			// Set screen name.
			// Where path is a String representing the screen name
			// HitBuilders.ScreenViewBuilder().build()
			_googleTracker.Call("setScreenName", screenName);

			AndroidJavaObject builder = new AndroidJavaObject(
				"com.google.android.gms.analytics.HitBuilders$ScreenViewBuilder");
			AndroidJavaObject eventValue = builder.Call<AndroidJavaObject>("build");
			_googleTracker.Call("send", eventValue);
		}
	}
}
