using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.AbTests;
using Assets.Core.Model.Common.Advertising;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.CrossPromotion;
using Assets.Core.Model.Common.Debugging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Common.Notifications;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Common.SocialInteraction;
using Assets.Core.Model.Common.StringResources;
using Assets.Core.Model.Common.Threads;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.AutoRefresh.ServerNotifications;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.Model.Gameplay.DeepLinking;
using Assets.Core.Model.Gameplay.Journal;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Map.Tracked;
using Assets.Core.Model.Gameplay.Occupation;
using Assets.Core.Model.Gameplay.Payments;
using Assets.Core.Model.Gameplay.PromotionOffers;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Triggers;
using Assets.Core.Model.Gameplay.Units.Notes;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer.Managers;

namespace Assets.Core.Model
{
    /// <summary>
    /// The model's hub: the managers of the game state and the current user behind a read/edit
    /// lock. The user is there between Start and Stop; IsActive tells which.
    /// </summary>
    public static class AppModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Managers

        /// <summary>
        /// Settings, the main thread and advertising come first: the managers below may read them
        /// while they are being built, and each log line leaves a breadcrumb through advertising.
        /// </summary>
        public static readonly SettingsManager Settings = new SettingsManager();
        public static readonly MainThreadManager MainThread = new MainThreadManager();
        public static readonly AdvertisingManager Advertising = new AdvertisingManager();
        public static readonly ServerTimeManager ServerTime = new ServerTimeManager();

        public static readonly UserNoteManager UserNotes = new UserNoteManager();
        public static readonly LocationNoteManager LocationNotes = new LocationNoteManager();
        public static readonly AllianceNoteManager AllianceNotes = new AllianceNoteManager();
        public static readonly OccupiedUserNoteManager OccupiedUserNotes = new OccupiedUserNoteManager();
        public static readonly UnitNoteManager UnitNotes = new UnitNoteManager();

        public static readonly MapManager Map = new MapManager();
        public static readonly TrackedMapManager TrackedMap = new TrackedMapManager();
        public static readonly AuthManager Auth = new AuthManager();
        public static readonly SocialManager Social = new SocialManager();
        public static readonly PaymentsManager Payments = new PaymentsManager();
        public static readonly RatingManager Ratings = new RatingManager();
        public static readonly PromotionOfferManager Promotions = new PromotionOfferManager();
        public static readonly ChatManager Chat = new ChatManager();
        public static readonly JournalManager Journal = new JournalManager();
        public static readonly ErrorManager Errors = new ErrorManager();
        public static readonly StringResourcesManager StringResources = new StringResourcesManager();
        public static readonly LocalNotificationsManager LocalNotifications = new LocalNotificationsManager();
        public static readonly ServerNotificationManager ServerNotifications = new ServerNotificationManager();
        public static readonly AllianceRequestResponseManager ServerAllianceRequestResponse = new AllianceRequestResponseManager();
        public static readonly LaunchManager Launch = new LaunchManager();
        public static readonly AbTestManager AbTest = new AbTestManager();
        public static readonly AnalyticsManager Analytics = new AnalyticsManager();
        public static readonly CrossPromotionManager CrossPromotion = new CrossPromotionManager();
        public static readonly LogServiceManager LogService = new LogServiceManager();
        public static readonly DemoUserManager DemoUser = new DemoUserManager();
        public static readonly DebugManager Debug = new DebugManager();

        /// <summary>
        /// The triggers belong to the promotion offers; this is the same instance.
        /// </summary>
        public static TriggerManager Triggers
        {
            get { return Promotions.Triggers; }
        }

        #endregion

        #region User

        private static volatile UserWrapper _user;
        private static UserThread _userThread;

        /// <summary>
        /// True between Start and Stop, while a user is loaded.
        /// </summary>
        public static bool IsActive
        {
            get { return _user != null; }
        }

        /// <summary>
        /// The signed-in user's id as the game server knows it.
        /// </summary>
        public static long UserId
        {
            get { return Settings.GameServer.Credentials.UserId; }
        }

        /// <summary>
        /// False while no user thread runs or after it has stopped background commands.
        /// </summary>
        public static bool BackgroundGameCmdAllowed
        {
            get
            {
                var thread = _userThread;
                return thread != null && thread.BackgroundGameCmdAllowed;
            }
        }

        /// <summary>
        /// Opens a read guard; opening one inside another on the same thread is logged.
        /// </summary>
        public static UserReadGuard ReadUser()
        {
            return new UserReadGuard(_user);
        }

        /// <summary>
        /// Opens a read guard, or joins the one this thread already holds.
        /// </summary>
        public static UserReadGuard ReadUserOrUseCurrent()
        {
            return new UserReadGuard(_user, true);
        }

        /// <summary>
        /// Null when no user is loaded or another thread holds the user; never waits.
        /// </summary>
        public static UserReadGuard TryReadUser()
        {
            var user = _user;
            if (user == null)
                return null;

            var guard = new UserReadGuard(user, false, true);
            return guard.ContextOpened ? guard : null;
        }

        public static UserEditGuard EditUser()
        {
            return new UserEditGuard(_user);
        }

        public static UserEditGuard EditUserOrUseCurrent()
        {
            return new UserEditGuard(_user, true);
        }

        #endregion

        #region Culture

        /// <summary>
        /// The culture the game is shown in: the account's locale while active, else the saved or
        /// device locale.
        /// </summary>
        public static CultureInfo GetCurrentCulture()
        {
            return Settings.GetDeviceCulture();
        }

        public static Language GetCurrentLanguage()
        {
            return LanguageHelper.GetLanguage(GetCurrentCulture().Name);
        }

        #endregion

        #region Start & stop

        /// <summary>
        /// Prepares the services that live across sessions: the log store, the planned local
        /// notifications and the social networks. Runs once, on the main thread.
        /// </summary>
        public static void Initialize()
        {
            Log.Info("Initialize");
            LogService.Initialize();
            LocalNotifications.Initialize();
            Social.Init();
        }

        /// <summary>
        /// Takes the signed-in user, lets prepare set up what the user thread's first refresh reads
        /// (the chat's rooms), and starts the thread that keeps the user up to date.
        /// </summary>
        public static void Start(User user, List<long> friendIds, System.Action<UserEditGuard> prepare = null)
        {
            Log.Info("Start");
            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.ModelStarting);

            _user = new UserWrapper(user, friendIds);
            if (prepare != null)
                using (var guard = EditUser())
                    prepare(guard);
            _userThread = new UserThread();

            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.ModelStarted);
        }

        /// <summary>
        /// Stops the user thread, lets the user go and forgets what the session knew. Does nothing
        /// when not started.
        /// </summary>
        public static void Stop()
        {
            var thread = _userThread;
            _userThread = null;
            if (thread != null)
                thread.Dispose();

            if (_user == null)
                return;

            Log.Info("Stop");
            _user = null;

            MainThread.UserEventQueue.Reset();
            UserNotes.Clear();
            LocationNotes.Clear();
            AllianceNotes.Clear();
            OccupiedUserNotes.Clear();
            UnitNotes.Clear();
            TrackedMap.Clear();
            Ratings.Clear();
            Promotions.Clear();
            Chat.Clear();
            Social.Clear();

            StaticEvent.DispatchEnqueue(new GlobalEventAppModelStop());
        }

        /// <summary>
        /// While suspended the user thread neither refreshes nor normalizes the user.
        /// </summary>
        public static void Suspend()
        {
            var thread = _userThread;
            if (thread != null)
                thread.Suspended = true;
        }

        public static void Resume()
        {
            var thread = _userThread;
            if (thread != null)
                thread.Suspended = false;
        }

        #endregion
    }
}
