using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common;
using UnityEngine;

namespace Assets.Core.Views.Base
{
    /// <summary>
    /// The application settings set on the AppView object; Apply hands them to the engine.
    /// </summary>
    [Serializable]
    public class AppSettings
    {
        [Serializable]
        public class ScreenSettings
        {
            public bool IsHdModeSupported;
            public bool IsHdModeSwitchable;
            public bool IsHdModeEnabled;
        }

        /// <summary>
        /// 0 means unlimited.
        /// </summary>
        public int TargetFrameRate = 30;

        /// <summary>
        /// A pause longer than this restarts the session on resume.
        /// </summary>
        public int MaxNoRestartPauseSecs = 300;

        public bool EnableFormAnimation = true;

        /// <summary>
        /// When false the tutorial wizard never starts.
        /// </summary>
        public bool ActivateWizard = true;

        public LocalizationSettings Localization = new LocalizationSettings();

        public ScreenSettings Screen = new ScreenSettings();

        public void Apply()
        {
            Application.targetFrameRate = TargetFrameRate;
            FormsController.EnableFormAnimation = EnableFormAnimation;
        }

        /// <summary>
        /// HD mode is on where the device supports it, unless the player has turned it off.
        /// </summary>
        public void UpdateScreenSettings()
        {
            Screen.IsHdModeEnabled = Screen.IsHdModeSupported && AppModel.Settings.HdModeEnabled != SettingState.Disabled;
        }
    }
}
