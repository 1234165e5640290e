using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Locator;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Managers;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.ViewModel.Common.Support;
using IAppView = Assets.Core.Views.Base.IAppView;
using SupportManager = Assets.Core.Dependencies.Support.SupportManager;
using WaitingViewManager = Assets.Core.ViewModel.Common.Contextes.WaitingViewManager;

namespace Assets.Core.ViewModel
{
    /// <summary>
    /// The view model's hub: the navigation managers, the services the screens share, and the
    /// session's start, restart and stop. The view is reached only through IAppView.
    /// </summary>
    public static class AppViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Events

        /// <summary>
        /// Raised before a scene switch starts, then OnSceneLoaded once the new scene is there.
        /// </summary>
        public static event Action OnSceneUnloading;
        public static event Action OnSceneLoaded;
        public static event Action OnMemoryWarning;
        public static event Action OnRestarting;

        #endregion

        #region Managers

        /// <summary>
        /// The layers come first: the form and popup managers place their instances on them.
        /// </summary>
        public static readonly LayerManager Layers = new LayerManager();
        public static readonly FormManager Forms = new FormManager(Layers);
        public static readonly PopupManager Popups = new PopupManager(LayerId.Popups);
        public static readonly PopupManager Alerts = new PopupManager(LayerId.Alerts);
        public static readonly PopupManager ErrorAlerts = new PopupManager(LayerId.ErrorAlerts);

        /// <summary>
        /// Every popup manager, the topmost layer first.
        /// </summary>
        public static readonly PopupManager[] PopupManagers = { ErrorAlerts, Alerts, Popups };

        public static readonly DialogManager Dialogs = new DialogManager();
        public static readonly WaitingViewManager WaitingView = new WaitingViewManager();
        public static readonly RefreshQueue RefreshQueue = new RefreshQueue();

        public static readonly KayakoSupportManager KayakoSupport = new KayakoSupportManager();
        public static readonly SupportManager Support = new SupportManager();
        public static readonly FacebookHelper Facebook = new FacebookHelper();
        public static readonly ViberHelper Viber = new ViberHelper();
        public static readonly ConfigManager Config = new ConfigManager();

        /// <summary>
        /// Null until the view joins through Init.
        /// </summary>
        public static IAppView AppView { get; private set; }

        #endregion

        #region Start & stop

        /// <summary>
        /// Joins the view; the view calls this before Start.
        /// </summary>
        public static void Init(IAppView appView)
        {
            Log.Info("Init");
            AppView = appView;
            ErrorPopupManager.Init();
            StaticEvent.DispatchEnqueue(new GlobalEventAppViewModelInit());
        }

        /// <summary>
        /// Prepares the model's services and sets the login going from the loading scene the app
        /// starts in.
        /// </summary>
        public static void Start()
        {
            Log.Info("Start");
            AppModel.Initialize();
            AppViewModel<ILoginManager>.Impl.StartLogin(LoginParams.Default());
        }

        /// <summary>
        /// Ends the session and logs in anew from the loading scene.
        /// </summary>
        public static void Restart(LoginParams loginParams)
        {
            Restart(() => AppViewModel<ILoginManager>.Impl.StartLogin(loginParams));
        }

        /// <summary>
        /// As Restart, but the login goes on from where it stood rather than from its start.
        /// </summary>
        public static void RestartAndContinue(LoginParams loginParams)
        {
            Restart(() => AppViewModel<ILoginManager>.Impl.ContinueLogin(loginParams));
        }

        /// <summary>
        /// A restart asked for from a command's thread waits for the main thread, which stops the
        /// user thread and switches the scene.
        /// </summary>
        private static void Restart(Action login)
        {
            AppModel.MainThread.DispatchOrEnqueue("AppViewModel.Restart", () =>
            {
                Log.Info("Restart");
                var handler = OnRestarting;
                if (handler != null)
                    handler();

                AppModel.Stop();
                WaitingView.Reset();
                SwitchToScene(SceneId.Loading, login);
            });
        }

        public static void Stop()
        {
            Log.Info("Stop");
            AppModel.Stop();
        }

        public static void Suspend()
        {
            Log.Info("Suspend");
            AppModel.Suspend();
        }

        public static void Resume()
        {
            Log.Info("Resume");
            AppModel.Resume();
        }

        public static void HandleMemoryWarning()
        {
            var handler = OnMemoryWarning;
            if (handler != null)
                handler();
        }

        #endregion

        #region Scenes

        /// <summary>
        /// Forms and popups let go of the old scene first; onLoaded runs after OnSceneLoaded.
        /// </summary>
        public static void SwitchToScene(SceneId sceneId, Action onLoaded)
        {
            var unloading = OnSceneUnloading;
            if (unloading != null)
                unloading();

            AppView.SwitchToScene(0, sceneId, () =>
            {
                var loaded = OnSceneLoaded;
                if (loaded != null)
                    loaded();

                if (onLoaded != null)
                    onLoaded();
            });
        }

        public static void InitLocalizer(Dictionary<string, string> initialKeysValues)
        {
            AppView.InitLocalizer(initialKeysValues);
        }

        #endregion

        #region Popups

        public static void CloseAllPopups()
        {
            foreach (var popups in PopupManagers)
                popups.CloseAllPopups();
        }

        /// <summary>
        /// Asks the topmost open popup to cancel, unless it is one of those to keep. True when a
        /// popup was asked.
        /// </summary>
        public static bool CloseOpenedPopupOnBackClick(IEnumerable<PopupType> doNotClose)
        {
            foreach (var popups in PopupManagers)
            {
                var opened = popups.OpenedPopupType;
                if (opened == null)
                    continue;

                if (doNotClose != null && doNotClose.Contains(opened.Value))
                    return false;

                popups.TryCancel(opened.Value);
                return true;
            }

            return false;
        }

        #endregion

        #region Next frame

        /// <summary>
        /// Runs the action on the main thread on the next frame, after what is queued already.
        /// </summary>
        public static void CallOnNextFrame(Action action, string tag = null)
        {
            AppModel.MainThread.EventQueue.Enqueue(tag, action);
        }

        public static void CallOnNextFrame<T>(Action<T> action, T arg, string tag = null)
        {
            AppModel.MainThread.EventQueue.Enqueue(tag, action, arg);
        }

        public static void CallOnNextFrame<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2, string tag = null)
        {
            AppModel.MainThread.EventQueue.Enqueue(tag, action, arg1, arg2);
        }

        public static void CallOnNextFrame<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3, string tag = null)
        {
            AppModel.MainThread.EventQueue.Enqueue(tag, action, arg1, arg2, arg3);
        }

        #endregion
    }

    /// <summary>
    /// The view model's own managers, which every app gets.
    /// </summary>
    [LocatorInitializer(typeof(AppViewModel), LocatorInitializerLevel.Core)]
    public class AppViewModelLocatorInitializer : ILocatorInitializer
    {
        public void Initialize(Locator locator)
        {
            locator.Register<TransitionModifiersManager>();
        }
    }
}
