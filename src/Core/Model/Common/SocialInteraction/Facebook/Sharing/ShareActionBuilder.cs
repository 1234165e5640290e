/*
 * Builds Open Graph share actions for game events. Each Build overload turns a story or a reached
 * level into action and object strings from the lookup tables and picks a level value. It then
 * wraps the callback so that a result handler comes before an analytics logger in the invocation
 * list. The result is an OGShareAction for the project tag from Project.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing
{
    public static class ShareActionBuilder
    {
        private const string AnalyticsEvent = "facebookSharing";

        public enum ActionType
        {
            Reach,
            Win,
            Place
        }

        public enum ObjectType
        {
            Level,
            Battle,
            Ranking
        }

        public enum OGStoryType
        {
            WinBattle,
            WinBattleOnLocation,
            PlaceInRanking,
            PlaceInTournament
        }

        public enum ProjectType
        {
            Stormfall,
            Nords
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Enum-to-string tables keyed by the enum's int value; Build reads them with the indexer,
        /// so each value it uses must be present.
        /// </summary>
        private static readonly Dictionary<int, string> _actionTypes = new Dictionary<int, string>()
        {
            { (int) ActionType.Reach, "reach" },
            { (int) ActionType.Win, "win" },
            { (int) ActionType.Place, "place" },
        };

        private static readonly Dictionary<int, string> _objectTypes = new Dictionary<int, string>()
        {
            { (int) ObjectType.Level, "level" },
            { (int) ObjectType.Battle, "battle" },
            { (int) ObjectType.Ranking, "ranking" }
        };

        private static readonly Dictionary<int, string> _progects = new Dictionary<int, string>()
        {
            { (int) ProjectType.Stormfall, "stormfallrob" },
            { (int) ProjectType.Nords, "nordsheroes" }
        };

        #region Properties

        private static string Project
        {
            get
            {
                // Only the Stormfall entry is read; an empty tag would make every Build throw
                // NotSupportedException.
                var progect = _progects[(int) ProjectType.Stormfall];
                if (string.IsNullOrEmpty(progect))
                {
                    throw new NotSupportedException("Platform is not supported!");
                }

                return progect;
            }
        }

        #endregion

        #region Methods

        public static IShareAction Build(OGStoryType story, FacebookDelegate<IGraphResult> callback = null)
        {
            string actionType;
            string objectType;
            int newLevel;
            // Each story picks an action, an object and a level: PlaceInTournament gives "place",
            // "ranking" and 2, while WinBattle gives "win", "battle" and 1.
            switch (story)
            {
                case OGStoryType.WinBattle:
                    actionType = _actionTypes[(int) ActionType.Win];
                    objectType = _objectTypes[(int) ObjectType.Battle];
                    newLevel = 1;
                    break;
                case OGStoryType.WinBattleOnLocation:
                    actionType = _actionTypes[(int) ActionType.Win];
                    objectType = _objectTypes[(int) ObjectType.Battle];
                    newLevel = 2;
                    break;
                case OGStoryType.PlaceInRanking:
                    actionType = _actionTypes[(int) ActionType.Place];
                    objectType = _objectTypes[(int) ObjectType.Ranking];
                    newLevel = 1;
                    break;
                case OGStoryType.PlaceInTournament:
                    actionType = _actionTypes[(int) ActionType.Place];
                    objectType = _objectTypes[(int) ObjectType.Ranking];
                    newLevel = 2;
                    break;
                default:
                    // Story values outside the four cases return null, so callers must handle a
                    // missing action.
                    return null;
            }

            if (callback == null)
            {
                // Without a caller callback, OGCallback shows the result dialogs; a caller
                // callback replaces it, so no dialogs appear.
                callback = OGCallback;
            }
            // The analytics handler is added last, so it follows the user callback in the
            // invocation list, and it logs the story name, such as "WinBattle".
            callback += result => AnalyticsCallback(result, story.ToString());

            return new OGShareAction(Project, actionType, objectType, newLevel, callback);
        }

        public static IShareAction Build(int newLevel, FacebookDelegate<IGraphResult> callback = null)
        {
            var actionType = _actionTypes[(int) ActionType.Reach];
            var objectType = _objectTypes[(int) ObjectType.Level];

            if (callback == null)
            {
                callback = OGCallback;
            }
            // Here the analytics action is built from the two strings, giving "reach_level"
            // whatever the level.
            callback += result => AnalyticsCallback(result, string.Format("{0}_{1}", actionType, objectType));

            return new OGShareAction(Project, actionType, objectType, newLevel, callback);
        }

        private static void OGCallback(IGraphResult result)
        {
            // A success shows the success dialog, an error shows the failure dialog and is logged,
            // and a cancel with no error shows nothing.
            if (!result.Cancelled &&
                string.IsNullOrEmpty(result.Error))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("fbShare-successShare-text"), DialogResult.Ok, buttonColor: ButtonColor.Red);
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("fbShare-unSuccessShare-text"), DialogResult.Ok, buttonColor: ButtonColor.Red);
                Log.ErrorFormat("Sharing error: {0}", result.Error);
            }
        }

        private static void AnalyticsCallback(IGraphResult result, string action)
        {
            // Only successful shares are counted: cancels and errors return before anything is
            // logged.
            if (result.Cancelled ||
                !string.IsNullOrEmpty(result.Error))
            {
                return;
            }

            // Analytics logging is handed to the main thread under the FacebookSharing tag.
            AppModel.MainThread.DispatchOrEnqueue(
                "FacebookSharing",
                () => AppModel.Analytics.LogEvent(AnalyticsEvent, action));
        }

        #endregion
    }
}
