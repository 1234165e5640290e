namespace Assets.Core.Views.Base
{
    using Dependencies.Helpers;
    using Dependencies.Locator;
    using Dependencies.Notifications;
    using Dependencies.Utility;
    using UnityEngine.SceneManagement;
    using ViewModel;

    public static class AppView<TManager>
    {
        /// <summary>
        /// Resolved once for each TManager, when that closed generic type is initialized.
        /// </summary>
        public static readonly TManager Impl = Locator.Get<TManager>(typeof (AppView));
    }

    public partial class AppView
    {
        #region start
        /// <summary>
        /// Joins the view to the view model, hooks the native receivers and starts the view model on
        /// the next frame; from then on pause, resume and quit reach it.
        /// </summary>
        protected override void OnStarting()
        {
            Log.Info("Start");
            DeviceManager.Initialize();
            PluginsHelper.AddComponentOrUseExists<NotificationsReceiver>(gameObject).OnTokenReceived = OnPushNotificationTokenReceived;

            AppViewModel.Init(this);
            _started = true;
            IsViewInited.Set(true);

            StartCoroutine(StartAppViewModel());
        }
        #endregion

        #region Scene
        /// <summary>
        /// Hands the pending switch callback on to the next frame, once the new scene is loaded.
        /// </summary>
        private void LevelLoaded(Scene scene, LoadSceneMode mode)
        {
            Log.Info("Scene loaded: " + scene.name);
            var onLoaded = _onSceneLoaded;
            _onSceneLoaded = null;
            StartCoroutine(ExecuteWithDelay(onLoaded));
        }
        #endregion
    }
}
