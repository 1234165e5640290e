using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.Views.Base
{
    /// <summary>
    /// Base for sound and music mixing that follows user settings, the active place and open forms.
    /// </summary>
    public abstract class SoundMixerManager : BaseSoundMixerManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _waitingForMainSceneContext = false;
        private MainSceneContext _savedMainSceneContext = null;
        private bool _pastSoundEnabledState;
        private bool _pastMusicEnabledState;
        private bool _isInitializedVolume;

        public override SoundMixerController SoundMixerController => AppView.SoundController;

        /// <summary>
        /// Before the main scene manager is initialized the locally stored setting is used; any
        /// value other than Disabled counts as enabled.
        /// </summary>
        public override bool SoundEnabled => !AppViewModel<MainSceneManager>.Impl.IsInitialized ? AppModel.Settings.SoundEnabledLocal != Core.Model.Gameplay.Users.SettingState.Disabled : GetIsSoundEnabled();

        /// <summary>
        /// Same rule as SoundEnabled, applied to the music setting.
        /// </summary>
        public override bool MusicEnabled => !AppViewModel<MainSceneManager>.Impl.IsInitialized ? AppModel.Settings.MusicEnabledLocal != Core.Model.Gameplay.Users.SettingState.Disabled : GetIsMusicEnabled();

        protected abstract void InitVolumeParams();

        protected abstract void ExecuteSettingsChanged();

        protected abstract void OnPlaceChanged();
        protected abstract void ExecutePlaceChanged();

        protected abstract void OnFormStateChanged();
        protected abstract void ExecuteFormStateChanged();

        protected override void OnAwaking()
        {
            base.OnAwaking();

            // Init runs on each scene load and may also be called back later by the main scene
            // manager.
            AppViewModel.OnSceneLoaded += this.Init;
        }

        protected override void OnDestroying()
        {
            base.OnDestroying();

            Unsubscribe();

            // Unsubscribes from context events before dropping the scene load handler so no
            // context handler outlives the object.
            AppViewModel.OnSceneLoaded -= this.Init;
        }

        public override void Init()
        {
            if (this.SoundMixerController == null)
            {
                Log.Error("SoundMixerController is null");
                return;
            }

            // Volume parameters are set up once; later Init calls only resubscribe and reapply
            // state.
            if (!_isInitializedVolume)
            {
                this.InitVolumeParams();
                this._isInitializedVolume = true;
            }

            // Cleared so this Init asks for the context again instead of returning the earlier
            // null.
            this._waitingForMainSceneContext = false;

            var cx = TryGetContext();

            if (cx != null)
            {
                // Without a context no events are hooked; TryGetContext registers Init as the
                // callback that retries later.
                Unsubscribe();
                Subscribe(cx);
            }
            else
            {
                Log.Warn("MainSceneContext is null. Waiting for main scene context.");
            }

            // State is applied even without a context, then the current settings are saved before
            // they are applied so later change events compare against them.
            this.ExecuteFormStateChanged();
            this.ExecutePlaceChanged();

            this.SavePastSoundState();
            this.ExecuteSettingsChanged();
        }

        /// <summary>
        /// Overrides must keep the saved context, because Unsubscribe detaches handlers through it.
        /// </summary>
        protected virtual void Subscribe(MainSceneContext cx)
        {
            this._savedMainSceneContext = cx;

            this._savedMainSceneContext.IsMusicEnabled.OnChange += this.OnSettingsChanged;
            this._savedMainSceneContext.IsSoundEnabled.OnChange += this.OnSettingsChanged;
            this._savedMainSceneContext.SectorActive.OnChange += OnPlaceChanged;

            AppViewModel.Forms.OnFormStateChanged += OnFormsStateChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange += OnFormStateChanged;
        }

        /// <summary>
        /// Does nothing if Subscribe never ran.
        /// </summary>
        protected virtual void Unsubscribe()
        {
            if (this._savedMainSceneContext == null)
            {
                return;
            }

            this._savedMainSceneContext.IsMusicEnabled.OnChange -= this.OnSettingsChanged;
            this._savedMainSceneContext.IsSoundEnabled.OnChange -= this.OnSettingsChanged;
            this._savedMainSceneContext.SectorActive.OnChange -= OnPlaceChanged;

            AppViewModel.Forms.OnFormStateChanged -= OnFormsStateChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange -= OnFormStateChanged;

            this._savedMainSceneContext = null;
        }

        protected void OnSettingsChanged()
        {
            // A context change fires for each flag, so settings are reapplied only when the sound
            // or music value actually differs from the last applied one.
            if (this.MusicEnabled == _pastMusicEnabledState && this.SoundEnabled == _pastSoundEnabledState)
            {
                return;
            }

            this.SavePastSoundState();
            this.ExecuteSettingsChanged();
        }

        protected void OnFormsStateChanged(IFormState formState)
        {
            this.OnFormStateChanged();
        }

        private bool GetIsSoundEnabled()
        {
            var mainSceneContext = TryGetContext();
            // A missing context reads as disabled once the manager is initialized.
            return mainSceneContext != null ? mainSceneContext.IsSoundEnabled.Value : false;
        }

        private bool GetIsMusicEnabled()
        {
            var mainSceneContext = TryGetContext();
            return mainSceneContext != null ? mainSceneContext.IsMusicEnabled.Value : false;
        }

        private void SavePastSoundState()
        {
            this._pastSoundEnabledState = this.SoundEnabled;
            this._pastMusicEnabledState = this.MusicEnabled;
        }

        private MainSceneContext TryGetContext()
        {
            // While waiting, no further requests are made, so Init is registered as a callback
            // only once until it runs again.
            if (this._waitingForMainSceneContext)
            {
                return null;
            }

            var mainSceneContext = AppViewModel<MainSceneManager>.Impl.TryGetContext(Init);
            if (mainSceneContext == null)
            {
                this._waitingForMainSceneContext = true;
                return null;
            }
            return mainSceneContext;
        }
    }
}
