/*
 * Adds an analytics extension that logs a screen view named after a form type.
 */
using System.Reflection;
using Analytics = Assets.Core.Model.Common.Analytics;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Misc
{
	public static class FormsAnalytics
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static string GetScreenName(FormType type, object state = null)
		{
			return type.ToString();
		}

		public static void LogScreen(this Analytics.AnalyticsManager manager, FormType type, object state = null)
		{
			var name = GetScreenName(type, state);

			// A null or empty name from GetScreenName is logged as a warning and replaced by the
			// enum name.
			if (string.IsNullOrEmpty(name))
			{
				Log.Warn("Empty screen name");
				name = type.ToString();
			}

			manager.LogScreen(name);
		}
	}
}
