/*
 * Sends game milestones to Google Analytics, Adjust and Firebase according to a fixed table that
 * maps each event to a name, a set of service flags and a frequency. Report checks the table on
 * the caller's thread, then queues TrackEvent on the main thread. TrackEvent uses local settings
 * to skip Once events that are already recorded, records the event, and sends it to each flagged
 * service. Local settings are the shared state: keys built from EventKeyPrefix mark tracked
 * events, and "FirstLaunchDate" anchors the retention checks. The class also passes the user id
 * and breadcrumbs to the crash-reporting and support services.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Settings;
using Assets.Core.ViewModel;

namespace Assets.Core.Model.Common.Advertising {
	using Assets.Core.Model.Common.Advertising.Events;
	using Assets.Core.Dependencies.Kayako;
	using Assets.Core.Dependencies.Advertising.Crittercism;
	using Assets.Core.Dependencies.Advertising.Adjust;
	using Assets.Core.Dependencies.Advertising.GoogleAnalytics;
	using Assets.Core.Dependencies.Advertising.Firebase;
	using Assets.Core.ViewModel.Common.Support;

	public class AdvertisingManager {
		/// <summary>
		/// Prepended to an event name to form its local-settings key, so "complete_tutorial" is
		/// stored as "AdvertisingManager.complete_tutorial"; changing it orphans existing markers
		/// and lets Once events fire again.
		/// </summary>
		private const string EventKeyPrefix = "AdvertisingManager.";
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Controls only the Crittercism breadcrumbs in LeaveBreadcrumb; Kayako breadcrumbs do not
		/// depend on it. It is false until SetCrittercismBreadcrumbEnabled is called.
		/// </summary>
		private bool _isBreadcrumbsEnabled;
		/// <summary>
		/// Read when an event is sent, as the Adjust "uid" callback parameter for
		/// FirstLoginFromAccount; it is null until SetUserId runs.
		/// </summary>
		private string _userId;
		
		/// <summary>
		/// Keyed by the enum cast to int. Name is both the event name sent to the services and the
		/// suffix of the settings key. Report rejects any event missing from this table, and Logout
		/// reads the FirstLoginFromAccount entry with the indexer, so that entry must stay.
		/// </summary>
		private readonly Dictionary<int, AdvertisingEventDescription> _eventDescriptions =
			new Dictionary<int, AdvertisingEventDescription>() {
			{(int)EAdvertisingEvent.BecomeDepositor, new AdvertisingEventDescription("become_depositor", ETrackingServices.All, ETrackFrequency.Once)},
			{(int)EAdvertisingEvent.CompleteTutorial, new AdvertisingEventDescription("complete_tutorial", ETrackingServices.All, ETrackFrequency.Once)},
			{(int)EAdvertisingEvent.ConversationShow, new AdvertisingEventDescription("conversationShow", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.DayOneRetention, new AdvertisingEventDescription("day_1_retention", ETrackingServices.All, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.DaySevenRetention, new AdvertisingEventDescription("day_7_retention", ETrackingServices.All, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.Deposit, new AdvertisingEventDescription("deposit", ETrackingServices.All, ETrackFrequency.EveryTime)}, 
			{(int)EAdvertisingEvent.FacebookGroupShow, new AdvertisingEventDescription("fbGroupShow", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.FacebookLogin, new AdvertisingEventDescription("facebook_login", ETrackingServices.Adjust | ETrackingServices.Firebase, ETrackFrequency.Once)},
			{(int)EAdvertisingEvent.FaqShow, new AdvertisingEventDescription("faqShow", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)}, 
			{(int)EAdvertisingEvent.FirstLoginFromAccount, new AdvertisingEventDescription("firstLoginFromAccount", ETrackingServices.Adjust, ETrackFrequency.Once)},
			{(int)EAdvertisingEvent.FiveMinutsInGame, new AdvertisingEventDescription("fiveMinutsIngame", ETrackingServices.All, ETrackFrequency.Once)},
			{(int)EAdvertisingEvent.ForumShow, new AdvertisingEventDescription("forumShow", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.GameLaunch , new AdvertisingEventDescription("gamelaunches_count", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.InstagramShow, new AdvertisingEventDescription("instagramShow", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.JoinOrCreateAlliance, new AdvertisingEventDescription("joinorcreatealliance", ETrackingServices.Adjust | ETrackingServices.Firebase, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.LoginScreen, new AdvertisingEventDescription("login_screen", ETrackingServices.All, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.ProcessPaymentsShow, new AdvertisingEventDescription("processPaymentsShow", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)},
			{(int)EAdvertisingEvent.ReachesFifthLevel , new AdvertisingEventDescription("reachesfifthlevel_count", ETrackingServices.All, ETrackFrequency.Once)},
			{(int)EAdvertisingEvent.ReachesTenthLevel , new AdvertisingEventDescription("reaches10level_count", ETrackingServices.All, ETrackFrequency.Once)},
			{(int)EAdvertisingEvent.TwitterShow, new AdvertisingEventDescription("twitterShow", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)}, 
			{(int)EAdvertisingEvent.WelcomeScreen, new AdvertisingEventDescription("welcome_screen", ETrackingServices.GoogleAnalytics, ETrackFrequency.EveryTime)}, 
		};

		/// <summary>
		/// Captured when the manager is constructed, so the five-minute check measures local clock
		/// time from creation, not from any later session event.
		/// </summary>
		private readonly DateTime _appStartTime = DateTime.Now;
		/// <summary>
		/// A one-shot guard for this instance only; persistence across launches comes from
		/// FiveMinutsInGame being a Once event.
		/// </summary>
		private bool _needTrackFiveMinuts = true;

		/// <summary>
		/// The uid for FirstLoginFromAccount is read when that event is sent, so reporting it
		/// before this call sends a null uid.
		/// </summary>
		public void SetUserId(string userId) {
			_userId = userId;

			Crittercism.SetUsername(userId);
			AppViewModel.KayakoSupport.SetUserId(userId);
			Firebase.SetUserId(userId);
		}

		public void SetCrittercismBreadcrumbEnabled(bool isEnabled) {
			_isBreadcrumbsEnabled = isEnabled;
		}

		/// <summary>
		/// Deletes only the FirstLoginFromAccount marker, so the next login fires that Once event
		/// again; the markers of other Once events remain. The settings are saved even when the key
		/// was absent.
		/// </summary>
		public void Logout() {
			var localSettings = AppModel.Settings.Local;

			var key = string.Format("{0}{1}", EventKeyPrefix, _eventDescriptions[(int)EAdvertisingEvent.FirstLoginFromAccount].Name);
			if(localSettings.IsExist(key)) {
				localSettings.DeleteKey(key);
			}

			localSettings.Save();
		}

		/// <summary>
		/// An unknown event or one whose services are None is logged and dropped at once. Otherwise
		/// the Once check and the sending happen later, when the main thread runs TrackEvent.
		/// </summary>
		public void Report(EAdvertisingEvent advertisingEvent) {
			var eventDescription = GetEventDescription(advertisingEvent);

			if(eventDescription == null) {
				Log.ErrorFormat("Cannot track event '{0}' as there is no information about this event.", advertisingEvent);
				return;
			} else if(eventDescription.TrackingServices == ETrackingServices.None) {
				Log.WarnFormat("Cannot track event '{0}' as it doesn't have any tracking service related to it.", advertisingEvent);
				return;
			}
			
			var info = string.Format("Advertising. Reporting '{0}'.", advertisingEvent);
			AppModel.MainThread.DispatchOrEnqueue(info, () => TrackEvent(advertisingEvent, eventDescription));
		}

		private AdvertisingEventDescription GetEventDescription(EAdvertisingEvent advertisingEvent) {
			if(!_eventDescriptions.ContainsKey((int)advertisingEvent)) {
				return null;
			}

			return _eventDescriptions[(int)advertisingEvent];
		}

		#region API

		#region Session start

		/// <summary>
		/// On the very first launch, the DayOne check only stores FirstLaunchDate and returns. The
		/// DaySeven check that follows then finds today's date, which is not seven days back, so
		/// neither retention event fires.
		/// </summary>
		public void ReportGameSessionStart() {
			Report(EAdvertisingEvent.GameLaunch);
			TryReportDayOneRetention();
			TryReportDaySevenRetention();
			AppModel.Social.Facebook.TrackingManager.LogAppLaunch();
			AppModel.Social.Facebook.TrackingManager.LogAppInstall();
		}

		#endregion Session start

		/// <summary>
		/// The thresholds are cumulative: level 12 reports both events and level 4 reports neither.
		/// Both are Once events, so repeated calls drop out in TrackEvent.
		/// </summary>
		public void TryReportReachesLevel(int level) {
			if(level >= 5) {
				Report(EAdvertisingEvent.ReachesFifthLevel);
			}

			if(level >= 10) {
				Report(EAdvertisingEvent.ReachesTenthLevel);
			}
		}

		public void TryReportDayOneRetention() {
			TrackDateRetention(EAdvertisingEvent.DayOneRetention, 1);
		}
		
		public void TryReportDaySevenRetention() {
			TrackDateRetention(EAdvertisingEvent.DaySevenRetention, 7);
		}

		/// <summary>
		/// Must be called repeatedly to have an effect. It fires only after strictly more than five
		/// minutes, and the flag is cleared before Report so later calls return at once.
		/// </summary>
		public void TryTrackIngameTime() {
			var now = DateTime.Now;

			if(_needTrackFiveMinuts && now - _appStartTime > TimeSpan.FromMinutes(5)) {
				_needTrackFiveMinuts = false;
				Report(EAdvertisingEvent.FiveMinutsInGame);
			}
		}
		
		#endregion
		
		/// <summary>
		/// Kayako gets the breadcrumb whenever CanUse is true. Crittercism gets it only when
		/// enabled: directly if MainThread.IsCurrentUnsafe is true, otherwise through
		/// DispatchOrEnqueue.
		/// </summary>
		public void LeaveBreadcrumb(string b) {
			if(KayakoSupportManager.CanUse) {
				KayakoSupportManager.LeaveBreadcrumbs(b);
			}

			if(AppModel.MainThread.IsCurrentUnsafe) {
				if(_isBreadcrumbsEnabled) {
					Crittercism.LeaveBreadcrumb(b);
				}
			} else if(_isBreadcrumbsEnabled) {
				AppModel.MainThread.DispatchOrEnqueue("Crittercism breadcrumb", () => Crittercism.LeaveBreadcrumb(b));
			}
		}

		private void TrackEvent(EAdvertisingEvent advertisingEvent, AdvertisingEventDescription eventDescription) {
			// Only Once events are suppressed by an existing marker; EveryTime events pass this
			// check even when already recorded.
			var isToStackTracking = (eventDescription.TrackFrequency == ETrackFrequency.Once);

			var isEventAlreadyTracked = EventAlreadyTracked(eventDescription.Name);
			if(isEventAlreadyTracked && isToStackTracking) {
				return;
			}

			// The marker is written and saved before any service call, and for EveryTime events as
			// well. An event therefore counts as tracked even if sending fails or Adjust has no
			// token.
			SaveEventAsTracked(eventDescription.Name);

			if(ServiceExists(eventDescription.TrackingServices, ETrackingServices.GoogleAnalytics)) {
				SendToGoogleAnalytics(eventDescription.Name);
			}

			if(ServiceExists(eventDescription.TrackingServices, ETrackingServices.Adjust)) {
				SendToAdjust(advertisingEvent);
			}

			if(ServiceExists(eventDescription.TrackingServices, ETrackingServices.Firebase)) {
				SendToFirebase(eventDescription.Name);
			}

			Log.InfoFormat("Event [Name={0}] was tracked", eventDescription.Name);
		}

		/// <summary>
		/// A null token is logged and the Adjust send is skipped, while the other services in
		/// TrackEvent still receive the event.
		/// </summary>
		private void SendToAdjust(EAdvertisingEvent advertisingEvent) {
			var tokenForAdjustEvent = GetTokenForAdjustEvent(advertisingEvent);
			if(tokenForAdjustEvent == null) {
				Log.ErrorFormat("Event [Name={0}] hasn't token!", advertisingEvent);
				return;
			}

			var parameters = GetCallbackParametersForEvent(advertisingEvent);

			AdjustPlugin.TrackEvent(tokenForAdjustEvent, parameters);
		}

		private void SendToGoogleAnalytics(string eventName) {
			// Every event goes to the "main" category with an empty label and a value of 0.
			GoogleAnalytics.LogEvent("main", eventName, string.Empty, 0L);
		}

		private void SendToFirebase(string eventName) {
			Firebase.TrackEvent(eventName);
		}

		/// <summary>
		/// The stored value "true" is never read; EventAlreadyTracked checks only whether the key
		/// exists.
		/// </summary>
		private void SaveEventAsTracked(string eventName) {
			var fullEventKeyName = string.Format("{0}{1}", EventKeyPrefix, eventName);

			AppModel.Settings.Local.SetString(fullEventKeyName, "true");
			AppModel.Settings.Local.Save();
		}

		private static bool EventAlreadyTracked(string eventName) {
			var fullEventKeyName = string.Format("{0}{1}", EventKeyPrefix, eventName);
			return AppModel.Settings.Local.IsExist(fullEventKeyName);
		}

		/// <summary>
		/// Every bit of target must be set in services. For example, Adjust|Firebase matches
		/// Firebase but not GoogleAnalytics.
		/// </summary>
		private bool ServiceExists(ETrackingServices services, ETrackingServices target) {
			return (services & target) == target;
		}

		/// <summary>
		/// Only FirstLoginFromAccount carries parameters, {"uid": _userId}; every other event gets
		/// null.
		/// </summary>
		private Dictionary<string, string> GetCallbackParametersForEvent(EAdvertisingEvent advertisingEvent) {
			Dictionary<string, string> parameters = null;
			switch(advertisingEvent) {
				case EAdvertisingEvent.FirstLoginFromAccount:
					parameters = new Dictionary<string, string>() {{ "uid", _userId }};
					break;
			}

			return parameters;
		}

		/// <summary>
		/// The first call stores the current time and reports nothing. An unparsable stored value
		/// is logged and overwritten with now, which restarts the retention window.
		/// </summary>
		private void TrackDateRetention(EAdvertisingEvent advertisingEvent, int days) {
			var localSettings = AppModel.Settings.Local;

			if(!localSettings.IsExist("FirstLaunchDate")) {
				localSettings.SetString("FirstLaunchDate", DateTime.Now.ToBinary().ToString());
				localSettings.Save();
				return;
			}

			var timeStr = localSettings.GetString("FirstLaunchDate");
			long binaryDate;

			if(!long.TryParse(timeStr, out binaryDate)) {
				Log.ErrorFormat("Cannot parse DateTime long from settings\nValue: '{0}'", timeStr);
				localSettings.SetString("FirstLaunchDate", DateTime.Now.ToBinary().ToString());
				localSettings.Save();
				return;
			}

			// ToBinary keeps the DateTime kind, so the stored local time comes back as a local
			// time for the comparison below.
			var firstGameLaunchDate = DateTime.FromBinary(binaryDate);
			// Compares calendar dates only. If the first launch was on day D, day-one retention
			// matches on any launch during D+1, whatever the hour, and never on D+2. Each matching
			// session reports again because retention events are EveryTime.
			if(firstGameLaunchDate.Date == DateTime.Now.AddDays(-days).Date) {
				Report(advertisingEvent);
			}
		}

		#region Event tokens

		/// <summary>
		/// Returns the build-configured Adjust token for the event, or null when the event has no
		/// Adjust mapping.
		/// </summary>
		public static string GetTokenForAdjustEvent(EAdvertisingEvent advertisingEvent) {
			return GetTokenForEvent(advertisingEvent);
		}

		/// <summary>
		/// FirstLoginFromAccount maps to the registration token; events not listed fall through to
		/// null.
		/// </summary>
		static string GetTokenForEvent(EAdvertisingEvent advertisingEvent) {
			switch(advertisingEvent) {
				case EAdvertisingEvent.BecomeDepositor:
					return BuildSettings.AdjustEventBecomeDepositor;
					
				case EAdvertisingEvent.CompleteTutorial:
					return BuildSettings.AdjustEventCompleteTutorial;
					
				case EAdvertisingEvent.DayOneRetention:
					return BuildSettings.AdjustEventDay1Retention;
					
				case EAdvertisingEvent.DaySevenRetention:
					return BuildSettings.AdjustEventDay7Retention;
					
				case EAdvertisingEvent.FacebookLogin:
					return BuildSettings.AdjustEventFbLogin;
					
				case EAdvertisingEvent.JoinOrCreateAlliance:
					return BuildSettings.AdjustEventJoinOrCreateAlliance;
					
				case EAdvertisingEvent.ReachesFifthLevel:
					return BuildSettings.AdjustEventReaches5Level;
					
				case EAdvertisingEvent.ReachesTenthLevel:
					return BuildSettings.AdjustEventReaches10Level;
					
				case EAdvertisingEvent.FiveMinutsInGame:
					return BuildSettings.AdjustEventFiveMinutsInGame;
					
				case EAdvertisingEvent.FirstLoginFromAccount:
					return BuildSettings.AdjustEventRegistration;
					
				case EAdvertisingEvent.Deposit:
					return BuildSettings.AdjustEventDeposit;
			}

			return null;
		}

		#endregion Event tokens
	}
}
