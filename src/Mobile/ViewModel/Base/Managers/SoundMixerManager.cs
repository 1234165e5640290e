/*
 * Drives the sound mixer from the main scene's sound, music, sector and form state, while
 * subclasses supply the mixing itself. Init runs on every scene load: it sets volume parameters
 * once, rebinds handlers to the current main scene context, and applies form, place and settings
 * state. When the context is not yet set, Init is queued on MainSceneManager and runs again once
 * the context arrives; the waiting flag keeps it from being queued more than once.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.ViewModel.Base.Managers
{
	public abstract class SoundMixerManager : BaseSoundMixerManager
	{
		#region Static fields

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Fields

		/// <summary>
		/// True while Init is queued on MainSceneManager; TryGetContext then returns null without
		/// queueing Init again.
		/// </summary>
		private bool _waitingForMainSceneContext;
		private MainSceneContext _savedMainSceneContext;

		/// <summary>
		/// Last applied sound and music states, compared in OnSettingsChanged to skip repeat
		/// notifications.
		/// </summary>
		private bool _pastSoundEnabledState;
		private bool _pastMusicEnabledState;

		private bool _isInitializedVolume;

		#endregion

		#region Properties

		public override SoundMixerController SoundMixerController
		{
			get { return AppView.SoundController; }
		}

		public override bool SoundEnabled
		{
			get
			{
				// Before the main scene context exists, the local setting decides; any state other
				// than Disabled counts as enabled.
				return AppViewModel<MainSceneManager>.Impl.IsInitialized
					? GetIsSoundEnabled()
					: AppModel.Settings.SoundEnabledLocal != SettingState.Disabled;
			}
		}

		public override bool MusicEnabled
		{
			get
			{
				return AppViewModel<MainSceneManager>.Impl.IsInitialized
					? GetIsMusicEnabled()
					: AppModel.Settings.MusicEnabledLocal != SettingState.Disabled;
			}
		}

		#endregion

		protected SoundMixerManager()
		{
		}

		#region Abstract methods

		protected abstract void InitVolumeParams();
		protected abstract void ExecuteSettingsChanged();
		protected abstract void OnPlaceChanged();
		protected abstract void ExecutePlaceChanged();
		protected abstract void OnFormStateChanged();
		protected abstract void ExecuteFormStateChanged();

		#endregion

		protected override void OnAwaking()
		{
			base.OnAwaking();

			AppViewModel.OnSceneLoaded += Init;
		}

		protected override void OnDestroying()
		{
			base.OnDestroying();

			Unsubscribe();

			AppViewModel.OnSceneLoaded -= Init;
		}

		public override void Init()
		{
			if (SoundMixerController == null)
			{
				Log.Error("SoundMixerController is null");
				return;
			}

			if (!_isInitializedVolume)
			{
				// Runs once per instance, although Init runs on each scene load.
				InitVolumeParams();
				_isInitializedVolume = true;
			}

			_waitingForMainSceneContext = false;

			MainSceneContext context = TryGetContext();
			if (context != null)
			{
				// Unsubscribing first keeps handlers from being attached twice when Init runs
				// again with a context.
				Unsubscribe();
				Subscribe(context);
			}
			else
			{
				Log.Warn("MainSceneContext is null. Waiting for main scene context.");
			}

			ExecuteFormStateChanged();
			ExecutePlaceChanged();

			// Stored before applying, so later OnSettingsChanged calls compare against the values
			// just applied.
			SavePastSoundState();
			ExecuteSettingsChanged();
		}

		protected virtual void Subscribe(MainSceneContext cx)
		{
			_savedMainSceneContext = cx;
			_savedMainSceneContext.IsMusicEnabled.OnChange += OnSettingsChanged;
			_savedMainSceneContext.IsSoundEnabled.OnChange += OnSettingsChanged;
			_savedMainSceneContext.SectorActive.OnChange += OnPlaceChanged;

			AppViewModel.Forms.OnFormStateChanged += OnFormsStateChanged;
			AppViewModel.Forms.FormsChainOpened.OnChange += OnFormStateChanged;
		}

		protected virtual void Unsubscribe()
		{
			// Nothing is bound before the first Subscribe, so this is a no-op then.
			if (_savedMainSceneContext == null)
				return;

			_savedMainSceneContext.IsMusicEnabled.OnChange -= OnSettingsChanged;
			_savedMainSceneContext.IsSoundEnabled.OnChange -= OnSettingsChanged;
			_savedMainSceneContext.SectorActive.OnChange -= OnPlaceChanged;

			AppViewModel.Forms.OnFormStateChanged -= OnFormsStateChanged;
			AppViewModel.Forms.FormsChainOpened.OnChange -= OnFormStateChanged;

			_savedMainSceneContext = null;
		}

		#region Callbacks

		protected void OnSettingsChanged()
		{
			// Both the music and sound flags feed this handler; for example, when only music flips
			// from on to off, the music comparison differs and settings are reapplied, while a
			// repeated event with unchanged values returns here.
			if (MusicEnabled == _pastMusicEnabledState && SoundEnabled == _pastSoundEnabledState)
				return;

			SavePastSoundState();
			ExecuteSettingsChanged();
		}

		protected void OnFormsStateChanged(IFormState formState)
		{
			OnFormStateChanged();
		}

		#endregion

		#region Service

		private bool GetIsSoundEnabled()
		{
			MainSceneContext context = TryGetContext();
			// Reports false while Init is still waiting for the context.
			return context != null && context.IsSoundEnabled.Value;
		}

		private bool GetIsMusicEnabled()
		{
			MainSceneContext context = TryGetContext();
			return context != null && context.IsMusicEnabled.Value;
		}

		private void SavePastSoundState()
		{
			_pastSoundEnabledState = SoundEnabled;
			_pastMusicEnabledState = MusicEnabled;
		}

		private MainSceneContext TryGetContext()
		{
			if (_waitingForMainSceneContext)
				return null;

			MainSceneContext context = AppViewModel<MainSceneManager>.Impl.TryGetContext(Init);
			if (context == null)
			{
				_waitingForMainSceneContext = true;
			}

			return context;
		}

		#endregion
	}
}
