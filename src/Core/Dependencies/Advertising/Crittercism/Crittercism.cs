/*
 * Gates crash reporting by device model. Init decides once whether reporting is on and, if so,
 * starts the Android bridge with the client id from BuildSettings. Every other call returns
 * silently while that flag is false, including before Init runs.
 */
using System;
namespace Assets.Core.Dependencies.Advertising.Crittercism
{
	public static class Crittercism
	{
		private static bool _enabled;

		/// <summary>
		/// The exclusion list is empty, so every model passes the check.
		/// </summary>
		private static readonly string[] DevicesWithoutCrittercism = new string[0];

		public static void Init(string model)
		{
			_enabled = IsEnabledCrittercism(model);
			if (!_enabled)
			{
				return;
			}
			CrittercismAndroid.Init(Build.BuildSettings.CrittercismAppClientId);
		}

		public static void LogHandledException(Exception e)
		{
			if (!_enabled)
			{
				return;
			}
			CrittercismAndroid.LogException(e, false);
		}

		public static void SetUsername(string username)
		{
			if (!_enabled)
			{
				return;
			}
			CrittercismAndroid.SetUsername(username);
		}

		public static void LeaveBreadcrumb(string l)
		{
			if (!_enabled)
			{
				return;
			}
			CrittercismAndroid.LeaveBreadcrumb(l);
		}

		/// <summary>
		/// A null or empty model counts as enabled. Otherwise both sides are lower-cased before
		/// comparing, so "ABC" matches an entry "abc".
		/// </summary>
		private static bool IsEnabledCrittercism(string model)
		{
			if (string.IsNullOrEmpty(model))
			{
				return true;
			}
			bool isExcluded = Array.Exists<string>(DevicesWithoutCrittercism, delegate(string badModel)
			{
				return badModel.ToLower() == model.ToLower();
			});
			return !isExcluded;
		}
	}
}
