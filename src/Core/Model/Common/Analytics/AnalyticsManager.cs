/*
 * Guards Google Analytics screen and event logging by dropping empty input and logging exceptions.
 * Sends game-server commands for guide clicks, battle report actions, ratings, sharing and push
 * notification opens. Notification tracking reads the open reason and stored notification JSON
 * from the native helper, turns them into client actions, and sends them in one command.
 * _isStarting blocks overlapping sends until that command finishes, and a successful send clears
 * the stored notifications.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Notifications;
using Assets.Core.Model.Common.Analytics.Commands;
using Assets.Core.Model.Common.Analytics.Data;
using Assets.Core.Model.Gameplay.Battle;
using Assets.Core.Model.Gameplay.Tracking;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Common.Analytics {
	using Assets.Core.Dependencies.Advertising.GoogleAnalytics;

	public class AnalyticsManager {
		/// <summary>
		/// Codes returned by NotificationsNativeHelper.GetOpenReason; TrackNotificationAtMomemt
		/// logs any other value as unknown.
		/// </summary>
		private const int OpenFromTray = 0;
		private const int OpenFromIcon = 1;
		private const int OpenFromNotification = 2;

		private static readonly ILog Log =
			LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// For icon or tray opens more than this long after the last notification date,
		/// TrackNotifications does not overwrite the last action id.
		/// </summary>
		private static readonly TimeSpan NotificationTimeout = TimeSpan.FromMinutes(30);
		/// <summary>
		/// Set just before the notification command runs and cleared in its IfFinished callback;
		/// while it is set, further notification tracking returns early.
		/// </summary>
		private bool _isStarting;

		public void LogScreen(string screen) {
			if(string.IsNullOrEmpty(screen)) {
				return;
			}

			try {
				GoogleAnalytics.LogScreen(screen);
			} catch(Exception ex) {
				Log.Error("Failed to send screen to Google Analytics", ex);
			}
		}

		/// <summary>
		/// An empty category or action is logged as a warning and dropped; label and count are
		/// passed through unchanged.
		/// </summary>
		public void LogEvent(string category, string action, string label = null, long count = 0) {
			if(string.IsNullOrEmpty(category)) {
				Log.Warn("Empty category name");
				return;
			}

			if(string.IsNullOrEmpty(action)) {
				Log.Warn("Empty action name");
				return;
			}

			try {
				GoogleAnalytics.LogEvent(category, action, label, count);
			} catch(Exception ex) {
				Log.Error("Failed to send event to Google Analytics", ex);
			}
		}

		public void TrackGuideButton(GuideButtonType type) {
			try {
				if(!AppModel.IsActive) {
					return;
				}

				new TrackGuideButtonClickCmd(type).Execute();
			} catch(Exception ex) {
				Log.Error(ex);
			}
		}

		/// <summary>
		/// Does nothing unless background game commands are allowed; an action outside the three
		/// known ones is logged, not sent.
		/// </summary>
		public void TryLogBattleReportAction(long messageId, LogBattleAction action) {
			if(!AppModel.BackgroundGameCmdAllowed) {
				return;
			}

			try {
				switch(action) {
					case LogBattleAction.Opening:
						new LogBattleReportOpeningCmd(messageId).Execute();
						break;
					case LogBattleAction.Finish:
						new LogBattleReportFinishCmd(messageId).Execute();
						break;
					case LogBattleAction.Cancel:
						new LogBattleReportCancelingCmd(messageId).Execute();
						break;
					default:
						Log.Error("Unknown LogBattleAction type");
						break;
				}
			} catch(Exception ex) {
				Log.Error(ex);
			}
		}

		/// <summary>
		/// Sends the server command outside any try, then a Google Analytics event in the Rate
		/// category named after the rate type.
		/// </summary>
		public void LogRateResult(RateType type, int mark, bool isGood) {
			new TrackRateResultCmd(type, mark, isGood).Execute();

			LogEvent(EventCategory.Rate.ToString(), RateTypeHelper.GetTypeName(type));
		}

		/// <summary>
		/// For a reopen while the app is running; isNewGame is false, so the
		/// NotificationTrackingDisabled feature flag can suppress it.
		/// </summary>
		public void TrackNotificationAtMomemt() {
			try {
				switch(NotificationsNativeHelper.GetOpenReason()) {
					case OpenFromTray:
						TrackNotifications(PushNotificationClientActionId.OpenAfterTrayClick, isNewGame: false);
						break;
					case OpenFromIcon:
						TrackNotifications(PushNotificationClientActionId.OpenAfterIconClick, isNewGame: false);
						break;
					case OpenFromNotification:
						TrackNotifications(PushNotificationClientActionId.OpenAfterNotificationClick, isNewGame: false);
						break;
					default:
						Log.Error("Unknown open reason");
						break;
				}
			} catch(Exception ex) {
				Log.Error(ex);
			}
		}

		public void TrackNotificationAtLaunch() {
			try {
				// Every reason other than a notification click, tray included, counts as an icon
				// launch. isNewGame true bypasses the feature flag.
				var isFromNotification = NotificationsNativeHelper.GetOpenReason() == OpenFromNotification;
				var actionId = isFromNotification
					? PushNotificationClientActionId.LaunchAfterNotificationClick
					: PushNotificationClientActionId.LaunchAfterIconClick;

				TrackNotifications(actionId, isNewGame: true);
			} catch(Exception ex) {
				Log.Error(ex);
			}
		}

		public void LogViralitySharing(int form, bool buttonClicked, string appName = null, long? questId = null) {
			new LogViralitySharingCmd(form, buttonClicked, appName, questId).Execute();
		}

		private void TrackNotifications(PushNotificationClientActionId actionId
			, bool isNewGame) {

			if(_isStarting) {
				return;
			}

			if(!AppModel.IsActive || (!isNewGame && AppModel.Settings.Features.NotificationTrackingDisabled)) {
				return;
			}

			// CheckTimeout is true only for icon or tray actions more than 30 minutes after the
			// last notification. For example, an icon open 10 minutes after a notification records
			// the action id, while one 45 minutes after does not.
			if(!CheckTimeout(actionId)) {
				NotificationsNativeHelper.ChangeLastActionId(actionId);
			}

			var list = GetAllNotification();
			if(list == null || list.Count == 0) {
				return;
			}

			// Set before Execute so another call cannot send the same stored list concurrently. A
			// successful send removes the stored notifications so they are not sent twice; on
			// error, the action id is written again.
			_isStarting = true;
			new LogNotificationClientActionsCmd(list)
				.IfOk(cmd => NotificationsNativeHelper.RemoveNotifications())
				.IfError(cmd => NotificationsNativeHelper.ChangeLastActionId(actionId))
				.IfFinished(cmd => _isStarting = false)
				.Execute();
		}

		/// <summary>
		/// The native JSON is a list of strings, each itself a JSON NotificationData. Null entries
		/// are skipped with a warning. The method returns null for empty or unparsable input, and
		/// can return an empty list.
		/// </summary>
		private static List<PushNotificationClientAction> GetAllNotification() {
			var json = NotificationsNativeHelper.GetAllNotificationsJson();
			if(string.IsNullOrEmpty(json)) {
				return null;
			}

			var notificationDatas = GetNotifications(json);
			if(notificationDatas == null) {
				return null;
			}

			var result = new List<PushNotificationClientAction>();

			foreach(var data in notificationDatas) {
				if(data == null) {
					Log.Warn("Error at parsing notification data");
					continue;
				}

				result.Add(new PushNotificationClientAction {
					ActionId = (PushNotificationClientActionId) data.Action,
					LocalNotification = data.isLocal,
					PushNotificationTypeId = data.TypeId,
					ReceivingDate = data.ReceivingDate,
					GroupId = data.GroupId,
					DeeplinkTarget = data.DeeplinkTargetForm,
					DeeplinkSource = data.DeeplinkSource
				});
			}

			return result;
		}

		private static bool CheckTimeout(PushNotificationClientActionId actionId) {
			try {
				switch(actionId) {
					case PushNotificationClientActionId.LaunchAfterIconClick:
					case PushNotificationClientActionId.OpenAfterIconClick:
					case PushNotificationClientActionId.OpenAfterTrayClick:
						break;
					default:
						return false;
				}

				var json = NotificationsNativeHelper.GetLastNotificationDate();
				if(string.IsNullOrEmpty(json)) {
					return false;
				}

				var date = json.FromJsonStr<DateTime>();
				// A default DateTime means the stored date was empty or unreadable, so it is
				// treated as having no timeout.
				if(date == default(DateTime)) {
					return false;
				}

				// Compares server UTC time with the stored date.
				return AppModel.ServerTime.UtcNow - date > NotificationTimeout;
			} catch(Exception ex) {
				Log.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// The Select is lazy: each inner string is parsed during the foreach in
		/// GetAllNotification. The ?. yields null when the outer list fails to parse.
		/// </summary>
		private static IEnumerable<NotificationData> GetNotifications(string json) {
			return json.FromJsonStr<List<string>>()
				?.Select(str => str.FromJsonStr<NotificationData>());
		}
	}
}
