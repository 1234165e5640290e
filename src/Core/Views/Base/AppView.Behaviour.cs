/*
 * Boots and drives the application from one MonoBehaviour singleton. On awaking it enables
 * logging, initializes the locator, binds model dispatching to the main thread, applies settings
 * and sets up localization. Each frame it drains the model event queues and refreshes the view
 * model, and it tracks how long the UI has been stalled. It forwards pause, resume and quit to
 * AppViewModel, asking for a restart after a long pause. It also switches scenes through
 * SceneLoadManager, either at once or after a coroutine delay. Static accessors expose the
 * serialized managers of the current instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using Assets.Core.Dependencies.Advertising.Crittercism;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Dependencies.Locator;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.HttpServer.Caching;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bundles;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Managing.ResourceManaging;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Sound;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Core.Views.Base
{
    public partial class AppView : SingletonBehavior<AppView>, IAppView
    {
        public const string ObjectName = "_AppView";
        protected static readonly ILog Log = LogManager.GetLogger("AppView");
        private const float WarningPeriod = 0.1f;

        #region MonoBehaviour callbacks
        /// <summary>
        /// Logging is enabled before the first Log call below, and the locator is initialized
        /// before any other setup runs.
        /// </summary>
        protected override sealed void OnAwaking()
        {
            LogManager.Enable();
            Locator.Initialize();
            Log.Info("Awake");
            // Called here because Unity runs Awake on the main thread.
            AppModel.MainThread.InitOnMainThread();

            Application.backgroundLoadingPriority = ThreadPriority.Low;

            // Settings is a public field and may already be assigned before Awake; a default
            // instance is created only when it is null.
            if (Settings == null)
                Settings = new AppSettings();

            Settings.Apply();

            Profiler.maxNumberOfSamplesPerFrame = -1;

            var frameRate = Application.targetFrameRate;
            // A target of 0 is logged as "unlimited"; any other value, negative ones included, is
            // printed with the invariant culture.
            Log.Info("Frame Rate: " + (frameRate == 0
                ? "unlimited"
                : frameRate.ToString(CultureInfo.InvariantCulture)));

            HttpCache.TempFolderPath = Application.temporaryCachePath;

            // The localizer is created only when localization is enabled and none exists yet, so
            // an existing Localizer.Instance is kept.
            if (Settings.Localization.EnableLocalization && Localizer.Instance == null)
                InitLocalizer();

            gameObject.name = ObjectName;

            Crittercism.Init(DeviceManager.GetModelFullName());
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so the refresh queue is tried only after dispatching
        /// succeeded; a failure in either step counts the frame as waiting.
        /// </summary>
        protected override void OnUpdating()
        {
            bool success = AppModel.MainThread.TryDispatchEventQueuesOnMainThread()
                && AppViewModel.RefreshQueue.TryRefresh();

            UpdateSyncView(success);
        }

        protected void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the handler attached only
            // while this component is enabled.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += LevelLoaded;
        }

        protected void OnDisable()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= LevelLoaded;
        }

        protected void OnApplicationPause(bool pauseStatus)
        {
            Log.Info("OnApplicationPause: " + pauseStatus);

            // Before start, pause events are only logged, so Suspend and Resume are never called
            // on a view model that was not started.
            if (!_started)
            {
                Log.Warn("OnApplicationPause: AppView has not started yet... ignoring AppViewModel updating");
                return;
            }

            if (pauseStatus)
            {
                AppViewModel.Suspend();
                _suspendedAt = DateTime.UtcNow;
            }
            else
            {
                // A resume without a recorded suspend skips the timing check and just calls
                // Resume.
                if (_suspendedAt != null)
                {
                    TimeSpan? timeSpend = _suspendedAt != null ? DateTime.UtcNow - _suspendedAt : (TimeSpan?)null;
                    // Example: with MaxNoRestartPauseSecs = 300 and a 360 s pause, 360 > 300, so a
                    // restart is requested and Resume is skipped; after a 120 s pause Resume runs.
                    var maxNoRestart = TimeSpan.FromSeconds(Settings.MaxNoRestartPauseSecs);

                    // Cleared before the decision, so a later resume without a new pause does not
                    // reuse this timestamp.
                    _suspendedAt = null;

                    Log.InfoFormat("Suspended for {0} (max without restart {1})", timeSpend, maxNoRestart);

                    if (timeSpend != null && timeSpend > maxNoRestart)
                    {
                        AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Default());
                        return;
                    }
                }

                AppViewModel.Resume();
            }
        }

        protected void OnApplicationQuit()
        {
            Log.Info("OnApplicationQuit");
            // Bundles and scene activity are torn down even when the view has not started; only
            // AppViewModel.Stop depends on _started.
            _bundles.Uninitialize();
            SceneActivityManager.Uninitialize();

            if (!_started)
            {
                Log.Warn("OnApplicationQuit: AppView has not started yet... ignoring AppViewModel updating");
                return;
            }

            AppViewModel.Stop();
        }

        /// <summary>
        /// Throttles memory warnings to one per MemoryWarningTimeout. Example: warnings at t=0 s,
        /// 20 s and 31 s give handled, ignored (0 + 30 &gt;= 20) and handled. An ignored warning
        /// does not move the timestamp forward. The default DateTime value means that no warning
        /// has been handled yet.
        /// </summary>
        public void MemoryWarningRecieved(string message)
        {
            if (_lastMemoryWarining != default(DateTime)
                && _lastMemoryWarining.Add(MemoryWarningTimeout) >= DateTime.UtcNow)
            {
                Log.Info("MemoryWarningRecieved (not processed): " + message);
                return;
            }

            _lastMemoryWarining = DateTime.UtcNow;

            Log.Info("MemoryWarningRecieved: " + message);
            AppViewModel.HandleMemoryWarning();
        }
        #endregion

        #region start & stop
        private void OnLaunchParamsRecived(string json)
        {
            Log.Info("OnLaunchParamsRecived: " + json);
            AppModel.Launch.ProcessLaunchParamsJson(json);
        }

        /// <summary>
        /// ContextMenu lets this be run from the component menu in the Unity editor.
        /// </summary>
        [ContextMenu("Restart Game")]
        public void RestartViewModel()
        {
            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Default());
        }

        /// <summary>
        /// The yield defers AppViewModel.Start by one frame.
        /// </summary>
        private IEnumerator StartAppViewModel()
        {
            yield return null;
            AppViewModel.Start();
        }
        /// <summary>
        /// A null callback ends the coroutine at once; otherwise the callback runs one frame later.
        /// </summary>
        private IEnumerator ExecuteWithDelay(Action callback)
        {
            if (callback == null)
                yield break;
            yield return null;
            callback();
        }
        #endregion

        #region UI
        /// <summary>
        /// On a failed frame the stall time grows by deltaTime. Past 0.3 s, one warning is logged
        /// for each further full WarningPeriod (0.1 s). Example: at about 0.45 s waited, (0.15 /
        /// 0.1) gives 1 &gt; 0, so it warns and records 1; the next warning comes after about 0.5
        /// s. A successful frame resets both counters.
        /// </summary>
        private void UpdateSyncView(bool success)
        {
            if (success)
            {
                _waitingUserContextTime = 0;
                _waitingWarnedTimes = 0;
            }
            else
            {
                _waitingUserContextTime += Time.deltaTime;

                const float warnTime = 0.3f;
                if (_waitingUserContextTime >= warnTime)
                {
                    var timePassedAfterWarningFreeze = _waitingUserContextTime - warnTime;
                    var timesWarned = (int)(timePassedAfterWarningFreeze / WarningPeriod);
                    if (timesWarned > _waitingWarnedTimes)
                    {
                        _waitingWarnedTimes = timesWarned;
                        Log.WarnFormat("UI waits for UserContext too long, time = {0}", _waitingUserContextTime);
                    }
                }
            }
        }
        #endregion

        #region Scene
        public void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded)
        {
            // CurrentScene is updated at once, even when the load itself is delayed.
            CurrentScene = sceneId;
            // A zero delay loads within this call; any other delay waits that many seconds in a
            // coroutine first.
            if (delaySeconds == 0)
                SwitchToSceneImpl(sceneId, onLoaded);
            else
                StartCoroutine(SwitchToSceneWithDelayImpl(delaySeconds, sceneId, onLoaded));
        }

        private IEnumerator SwitchToSceneWithDelayImpl(int delaySeconds, SceneId sceneId, Action onLoaded)
        {
            yield return new WaitForSeconds(delaySeconds);
            SwitchToSceneImpl(sceneId, onLoaded);
        }

        private void SwitchToSceneImpl(SceneId sceneId, Action onLoaded)
        {
            Log.Info("Switching to scene: " + sceneId);

            // A still-pending callback is only reported; it is overwritten below and never invoked
            // from here.
            if (_onSceneLoaded != null)
                Log.Error("Previous scene switching callback has not been called but new switching is requested");

            _onSceneLoaded = onLoaded;

            // Loading, IntroLoading and MainSync load synchronously, and MainSync loads the Main
            // scene. Main and BattleGround load asynchronously. Any other id throws
            // NotSupportedException after the callback has already been stored.
            switch (sceneId)
            {
                case SceneId.Loading:
                    SceneManager.LoadScene(SceneId.Loading);
                    break;

                case SceneId.IntroLoading:
                    SceneManager.LoadScene(SceneId.IntroLoading);
                    break;


                case SceneId.Main:
                    SceneManager.LoadSceneAsync(SceneId.Main);
                    break;

                case SceneId.MainSync:
                    SceneManager.LoadScene(SceneId.Main);
                    break;


                case SceneId.BattleGround:
                    SceneManager.LoadSceneAsync(SceneId.BattleGround);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }
        #endregion

        /// <summary>
        /// Builds a localizator for the device culture, installs it through Localizer.Init and then
        /// clears AppModel.Errors.
        /// </summary>
        public void InitLocalizer(Dictionary<string, string> initialKeysValues = null)
        {
            CultureInfo deviceCulture = AppModel.Settings.GetDeviceCulture();
            Log.InfoFormat("Initializing localizer with [locale={0}]", deviceCulture.Name);
            ILocalizator localizator = CreateLocalizator(deviceCulture, initialKeysValues);
            Localizer.Init(localizator);
            AppModel.Errors.Clear();
        }

        /// <summary>
        /// Strings are added in this order: the base init for the two-letter language (for example
        /// "ru" from ru-RU), then TempLocalization.Strings, then initialKeys when given.
        /// </summary>
        private ILocalizator CreateLocalizator(CultureInfo cultureInfo, Dictionary<string, string> initialKeys = null)
        {
            var localizerWrapper = new LocalizerWrapper { CurrentCulture = cultureInfo };
            localizerWrapper.Init(cultureInfo.TwoLetterISOLanguageName);
            localizerWrapper.AppendStrings(TempLocalization.Strings);

            if (initialKeys != null)
            {
                localizerWrapper.AppendStrings(initialKeys);
            }

            return localizerWrapper;
        }

        #region local

        /// <summary>
        /// The HD properties below read Settings.Screen, so they need Settings, which OnAwaking
        /// fills in when it is missing.
        /// </summary>
        public AppSettings Settings;

        /// <summary>
        /// Static, so these managers are shared and exist before any AppView instance.
        /// </summary>
        public static readonly VideoManager Video = new VideoManager();
        public static readonly SceneActivityManager SceneActivityManager = new SceneActivityManager();

        /// <summary>
        /// These managers are assigned in the inspector and read through the static accessors
        /// below.
        /// </summary>
        [SerializeField]
        protected BundleManager _bundles;
        [SerializeField]
        protected ResourceManager _resourceManager;
        [SerializeField]
        protected SceneLoadManager SceneManager;
        [SerializeField]
        protected SoundMixerController _soundController;
        [SerializeField]
        protected BaseSoundMixerManager _soundMixerManager;

        /// <summary>
        /// Callback for the requested scene load; SwitchToSceneImpl replaces it on every switch.
        /// </summary>
        private Action _onSceneLoaded;
        /// <summary>
        /// UTC time of the last pause; null when not suspended.
        /// </summary>
        private DateTime? _suspendedAt;

        /// <summary>
        /// Gates the view-model calls in OnApplicationPause and OnApplicationQuit.
        /// </summary>
        private bool _started;

        private static readonly TimeSpan MemoryWarningTimeout = TimeSpan.FromSeconds(30);
        private DateTime _lastMemoryWarining;

        /// <summary>
        /// Seconds the UI has waited without a successful update, and how many 0.1 s warning
        /// periods have already been logged.
        /// </summary>
        private float _waitingUserContextTime;
        private int _waitingWarnedTimes;

        /// <summary>
        /// The token is stored on the device settings when they exist, and it is sent to the server
        /// only when the user is authenticated.
        /// </summary>
        private static void OnPushNotificationTokenReceived(string deviceToken)
        {
            Log.InfoFormat("Push notification token received: {0}", deviceToken);
            if (AppModel.Settings.Device != null)
                AppModel.Settings.Device.PushNotificationsToken = deviceToken;

            if (AppModel.Auth.IsAuthenticated)
                new SetDeviceTokenAuthCmd(deviceToken).Execute();
        }

        #endregion


        IBundleManager IAppView.Bundles { get { return _bundles; } }

        IResourceManager IAppView.ResourceManager { get { return _resourceManager; } }

        private readonly ViewModel.Common.Map.IMapHelper _mapHelper = new Common.Map.MapHelper();

        ViewModel.Common.Map.IMapHelper IAppView.MapHelper { get { return _mapHelper; } }

        public bool IsHdModeSupported
        {
            get { return Settings.Screen.IsHdModeSupported; }
        }

        public bool IsHdModeSwitchable
        {
            get { return Settings.Screen.IsHdModeSwitchable; }
        }

        public bool IsHdModeEnabled
        {
            get { return Settings.Screen.IsHdModeEnabled; }
        }

        /// <summary>
        /// Each static accessor returns null while no singleton instance exists, instead of
        /// throwing.
        /// </summary>
        public static BundleManager Bundles
        {
            get { return Instance == null ? null : Instance._bundles; }
        }

        public static IResourceManager ResourceManager
        {
            get { return Instance == null ? null : Instance._resourceManager; }
        }

        public static SoundMixerController SoundController
        {
            get { return Instance == null ? null : Instance._soundController; }
        }

        public static BaseSoundMixerManager SoundManager
        {
            get { return Instance == null ? null : Instance._soundMixerManager; }
        }

        public static SceneLoadManager SceneLoadManager
        {
            get { return Instance == null ? null : Instance.SceneManager; }
        }

        public SceneId CurrentScene { get; private set; }

        /// <summary>
        /// Returns false to the base singleton class.
        /// </summary>
        protected override bool DestroyOnLoad
        {
            get { return false; }
        }

        public void Restart()
        {
            Start();
        }

        /// <summary>
        /// Only this class holds the writable property; others see it through the read-only
        /// IsInited.
        /// </summary>
        private static readonly BoolProperty IsViewInited = new BoolProperty();
        public static ReadProperty<bool> IsInited { get { return IsViewInited; } }

        public static readonly IPathBuilderFactory PathBuilderFactory = new SocialFactory();
        public static readonly IActivator Activator = new Common.Managing.Activator();
    }

    [LocatorInitializer(typeof(AppView), LocatorInitializerLevel.Core)]
    public class AppViewLocatorInitializer : ILocatorInitializer
    {
        public void Initialize(Locator locator)
        {
        }
    }
}
