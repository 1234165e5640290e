/*
 * Builds Facebook Open Graph share actions, either from a story type or from a newly reached
 * level. Enum values map to lowercase action, object and project strings through three tables that
 * the static constructor fills. Each Build picks an action, an object and a number, and uses
 * OGCallback when no callback is passed. It then chains an analytics callback before creating an
 * OGShareAction. When a result arrives, OGCallback shows a localized success or failure box, and
 * AnalyticsCallback logs an event only for results that were neither cancelled nor failed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Social.Facebook;
using Assets.Core.Dependencies.Threads;
using Assets.Core.Model;
using Facebook.Unity;

namespace Assets.Core.ViewModel.Common.Misc.Sharing
{
	public static class ShareActionBuilder
	{
		public enum OGStoryType { WinBattle = 0, WinBattleOnLocation = 1, PlaceInRanking = 2, PlaceInTournament = 3 }
		public enum ActionType { Reach = 0, Win = 1, Place = 2 }
		public enum ObjectType { Level = 0, Battle = 1, Ranking = 2 }
		public enum ProjectType { Stormfall = 0 }

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly Dictionary<int, string> _actionTypes;
		private static readonly Dictionary<int, string> _objectTypes;
		private static readonly Dictionary<int, string> _progects;

		private const string AnalyticsEvent = "facebookSharing";

		static ShareActionBuilder()
		{
			_actionTypes = new Dictionary<int, string>
				{
					{(int) ActionType.Reach, "reach"},
					{(int) ActionType.Win, "win"},
					{(int) ActionType.Place, "place"},
				};

			_objectTypes = new Dictionary<int, string>
				{
					{(int) ObjectType.Level, "level"},
					{(int) ObjectType.Battle, "battle"},
					{(int) ObjectType.Ranking, "ranking"},
				};

			_progects = new Dictionary<int, string>
				{
					{(int) ProjectType.Stormfall, "stormfallrob"},
				};
		}

		/// <summary>
		/// Only the Stormfall entry is ever looked up, and the exception fires only if that table
		/// value is null or empty.
		/// </summary>
		private static string Project
		{
			get
			{
				var project = _progects[(int)ProjectType.Stormfall];
				if (string.IsNullOrEmpty(project))
				{
					throw new NotSupportedException("Platform is not supported!");
				}
				return project;
			}
		}

		public static IShareAction Build(OGStoryType story, FacebookDelegate<IGraphResult> callback = null)
		{
			string actionType;
			string objectType;
			int number;

			// Two stories share each action and object pair and differ only by number. WinBattle
			// gives win, battle, 1, while WinBattleOnLocation gives win, battle, 2, and the
			// ranking pair works the same way. Any other value returns null, so callers must check
			// the result.
			switch (story)
			{
				case OGStoryType.WinBattle:
					actionType = _actionTypes[(int) ActionType.Win];
					objectType = _objectTypes[(int) ObjectType.Battle];
					number = 1;
					break;
				case OGStoryType.WinBattleOnLocation:
					actionType = _actionTypes[(int) ActionType.Win];
					objectType = _objectTypes[(int) ObjectType.Battle];
					number = 2;
					break;
				case OGStoryType.PlaceInRanking:
					actionType = _actionTypes[(int) ActionType.Place];
					objectType = _objectTypes[(int) ObjectType.Ranking];
					number = 1;
					break;
				case OGStoryType.PlaceInTournament:
					actionType = _actionTypes[(int) ActionType.Place];
					objectType = _objectTypes[(int) ObjectType.Ranking];
					number = 2;
					break;
				default:
					return null;
			}

			if (callback == null)
			{
				callback = OGCallback;
			}

			// The analytics delegate is appended, so it runs after the given or default callback,
			// and the story name, such as "PlaceInRanking", becomes the logged action.
			callback += result => { AnalyticsCallback(result, story.ToString()); };

			return new OGShareAction(Project, actionType, objectType, number, callback);
		}

		public static IShareAction Build(int newLevel, FacebookDelegate<IGraphResult> callback = null)
		{
			var actionType = _actionTypes[(int) ActionType.Reach];
			var objectType = _objectTypes[(int) ObjectType.Level];

			if (callback == null)
			{
				callback = OGCallback;
			}

			// For a new level of 5 this yields reach, level, 5 and logs the action "reach_level".
			callback += result => { AnalyticsCallback(result, string.Format("{0}_{1}", actionType, objectType)); };

			return new OGShareAction(Project, actionType, objectType, newLevel, callback);
		}

		private static void OGCallback(IGraphResult result)
		{
			if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
				AppViewModel.Dialogs.OpenMessageBox(Model.Common.Localization.Localizer.Instance.Localize("fbShare-successShare-text"), DialogResult.Ok, false, null, null, null, false, Navigation.ButtonColor.Red, null);
			// This is not an else branch: a cancelled result with no error shows nothing, while a
			// result with an error shows the failure box and logs the error.
			if (!string.IsNullOrEmpty(result.Error))
			{
				AppViewModel.Dialogs.OpenMessageBox(Model.Common.Localization.Localizer.Instance.Localize("fbShare-unSuccessShare-text"), DialogResult.Ok, false, null, null, null, false, Navigation.ButtonColor.Red, null);
				Log.ErrorFormat("Sharing error: {0}", result.Error);
			}
		}

		private static void AnalyticsCallback(IGraphResult result, string action)
		{
			if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
			{
				return;
			}

			// The analytics call is handed to MainThread.DispatchOrEnqueue as a named task rather
			// than run directly in the result callback.
			MainThread.DispatchOrEnqueue("FacebookSharing", () => AppModel.Analytics.LogEvent(AnalyticsEvent, action, null, 0L));
		}
	}
}
