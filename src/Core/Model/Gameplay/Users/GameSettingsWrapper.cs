using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Users
{
    /// <summary>
    /// SettingsDirty marks changes not yet taken by GetIfDirty.
    /// </summary>
    public abstract class GameSettingsWrapperReadOnly
    {
        protected bool SettingsDirty;
        protected UserGameSettings SettingsData;

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UserEvent OnChanged = new UserEvent("GameSettingsWrapper.OnChanged");

        protected GameSettingsWrapperReadOnly(User user)
        {
			SettingsData = user.GameData.UserGameSettings.MustBeUpdatable();
        }

        /// <summary>
        /// Returns the live settings object once per change and clears the flag; returns null when
        /// nothing changed.
        /// </summary>
        public UserGameSettings GetIfDirty()
        {
            if (!SettingsDirty)
            {
                return null;
            }
            SettingsDirty = false;
            return SettingsData;
        }

        public string LocaleName
        {
            // A null stored locale falls back to the device culture; the stored value stays null.
            get { return SettingsData.LocaleName ?? AppModel.Settings.GetDeviceCulture().Name; }
        }

        public bool SoundsEnabled
        {
            get
            {
                return SettingsData.SoundsEnabled;
            }
        }

        public bool MusicEnabled
        {
            get
            {
                return SettingsData.MusicEnabled;
            }
        }
    }

    public class GameSettingsWrapper : GameSettingsWrapperReadOnly
    {
        public GameSettingsWrapper(User user) : base(user)
        {
        }

        public new bool SoundsEnabled
        {
            get
            {
                // Reading also rewrites the local sound state when it disagrees, so the user
                // settings win.
                if (SettingsData.SoundsEnabled != (AppModel.Settings.SoundEnabledLocal == SettingState.Enabled))
                {
                    AppModel.Settings.SoundEnabledLocal = SettingsData.SoundsEnabled ? SettingState.Enabled : SettingState.Disabled;
                }
                return SettingsData.SoundsEnabled;
            }
            set
            {
                // An unchanged value returns early: no dirty flag, no local write, no event.
                if (SettingsData.SoundsEnabled == value)
                {
                    return;
                }

                SettingsData.SoundsEnabled = value;
                SettingsDirty = true;
                AppModel.Settings.SoundEnabledLocal = value ? SettingState.Enabled : SettingState.Disabled;

                OnChanged.Enqueue();
            }
        }

        public new bool MusicEnabled
        {
            get
            {
                if (SettingsData.MusicEnabled != (AppModel.Settings.MusicEnabledLocal == SettingState.Enabled))
                {
                    AppModel.Settings.MusicEnabledLocal = SettingsData.MusicEnabled ? SettingState.Enabled : SettingState.Disabled;
                }
                return SettingsData.MusicEnabled;
            }
            set
            {
                if (SettingsData.MusicEnabled == value)
                {
                    return;
                }

                SettingsData.MusicEnabled = value;
                SettingsDirty = true;
                AppModel.Settings.MusicEnabledLocal = value ? SettingState.Enabled : SettingState.Disabled;
                OnChanged.Enqueue();
            }
        }

        /// <summary>
        /// Copies local state into user settings on the main thread. Any state other than Disabled
        /// counts as enabled, and the setters mark dirty only on a real change.
        /// </summary>
        public void ApplySettings()
        {
            AppModel.MainThread.DispatchOrEnqueue("GameSettingsWrapper.ApplySettings", () =>
            {
                SoundsEnabled = AppModel.Settings.SoundEnabledLocal != SettingState.Disabled;
                MusicEnabled = AppModel.Settings.MusicEnabledLocal != SettingState.Disabled;
            });
        }

        /// <summary>
        /// The opposite direction: user settings to local state, with no dirty flag or event.
        /// </summary>
        public void SaveOptionToLocal()
        {
            AppModel.Settings.SoundEnabledLocal = SettingsData.SoundsEnabled ? SettingState.Enabled : SettingState.Disabled;
            AppModel.Settings.MusicEnabledLocal = SettingsData.MusicEnabled ? SettingState.Enabled : SettingState.Disabled;
        }
    }
}
