/*
 * Backs the options screen by loading music, sound, animation, HD, incognito,
 * internal-notification and language settings into switch, flag and list properties on each
 * refresh. The first refresh also builds the language and notification lists and attaches the
 * change handlers; later refreshes only resync values and the language highlight. Animation, HD,
 * language and incognito changes open a confirmation dialog. Accepting stores the setting or sends
 * a server command and then requests a restart, while declining or a failed command restores the
 * switch from the cached _current* values. Music and sound are written at once, notification group
 * states are sent only by OnSave, and OnDestroy detaches what the first refresh attached.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.AllianceSettings;
using Assets.Mobile.ViewModel.Base.Popups;
namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class OptionsContext : RefreshableContext
    {
        /// <summary>
        /// Values captured at the start of each Refresh; the change handlers compare the switches
        /// against these and restore the switches to them.
        /// </summary>
        private Language _currentLanguage;
        private bool _currentAnimationEnableState;
        private bool _currentHdState;
        private bool _currentIncognitoState;
        private bool _currentNotificationsState;

        #region Presented Properties
        public readonly SwitchButtonContext MusicOn = new SwitchButtonContext();
        public readonly SwitchButtonContext SoundOn = new SwitchButtonContext();
        public readonly SwitchButtonContext AnimationOn = new SwitchButtonContext();
        public readonly SwitchButtonContext HdMode = new SwitchButtonContext();
        public readonly SwitchButtonContext IncognitoOn = new SwitchButtonContext();
        public readonly SwitchButtonContext NotificationInternalOn = new SwitchButtonContext();
        public readonly BoolProperty HdModeIsSupported = new BoolProperty();
        public readonly BoolProperty AnimationIsSupported = new BoolProperty();
        public readonly BoolProperty IncognitoIsSupported = new BoolProperty();
        public readonly BoolProperty IsGiftCodeAvailable = new BoolProperty();

        public readonly GiftCodeContext GiftCode = new GiftCodeContext();

        public readonly ContextList<LanguageListItemContext> Languages = new ContextList<LanguageListItemContext>();
        public readonly ContextList<NotificationSettingsItemContext> Notifications = new ContextList<NotificationSettingsItemContext>();

        public readonly IntProperty SelectedLanguage = new IntProperty();

        public readonly StringProperty SelectedLanguageName = new StringProperty();

        #endregion

        /// <summary>
        /// Stays true until the first Refresh finishes, so the lists are filled and the handlers
        /// attached only once.
        /// </summary>
        private bool _isInit = true;

        public OptionsContext()
        { 

        }

        /// <summary>
        /// The cached fields are assigned first because RefreshAnimationState, RefreshHdModeState
        /// and GetLanguages read them.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            _currentLanguage = LanguageHelper.GetLanguage(user.GameSettings.LocaleName);
            _currentAnimationEnableState = AppModel.Settings.AnimationEnabled == SettingState.Enabled;
            _currentHdState = AppViewModel.AppView.IsHdModeEnabled;
            _currentIncognitoState = AppModel.Settings.SocialUser.Data.IncognitoMode;
            _currentNotificationsState = !user.Notifications.IsInternalDisabled();

            MusicOn.Set(user.GameSettings.MusicEnabled);
            SoundOn.Set(user.GameSettings.SoundsEnabled);
            IncognitoOn.Set(AppModel.Settings.SocialUser.Data.IncognitoMode);
            IncognitoIsSupported.Set(AppModel.Settings.Features.IncognitoModeEnabled);
            IsGiftCodeAvailable.Set(AppModel.Settings.Features.Gift.IsEnabled);
            NotificationInternalOn.Set(_currentNotificationsState);
            
            RefreshAnimationState();
            RefreshHdModeState();

            if (_isInit)
            {
                Languages.Set(GetLanguages());
                Notifications.Set(GetNotifications(user));

                // Attached only after the Set calls above, so loading values on the first refresh
                // does not run these handlers. HdModeIsSupported is wired too, so a change in
                // support also re-runs the HD check.
                MusicOn.IsOn.OnChange += MusicStateChanged;
                SoundOn.IsOn.OnChange += SoundStateChanged;
                AnimationOn.IsOn.OnChange += AnimationStateChanged;
                HdMode.IsOn.OnChange += HdModeChanged;
                HdModeIsSupported.OnChange += HdModeChanged;
                IncognitoOn.IsOn.OnChange += IncognitoStateChanged;
                NotificationInternalOn.IsOn.OnChange += NotificationsInternalStateChanged;

                // The language enum is stored as an int, and that value is the key for the
                // localized-name lookup.
                SelectedLanguage.Set((int) _currentLanguage);
                string languageName;
                if (!LanguageHelper.LanguagesLocalizedNames.TryGetValue(SelectedLanguage, out languageName))
                {
                    languageName = string.Empty;
                }

                SelectedLanguageName.Set(languageName);
                _isInit = false;
            }
            else
            {
                // Later refreshes keep the list built on the first refresh and only move the
                // highlight to the current language.
                foreach (var lang in Languages)
                    lang.ItemSelected.Set(_currentLanguage == lang.LanguageValue);
            }
        }

        private System.Collections.Generic.IEnumerable<LanguageListItemContext.State> GetLanguages()
        {
			// Select is deferred, so _currentLanguage is read when the list is enumerated. Each
			// item routes its click to LanguageChanged.
			return AppModel.Settings.GetEnabledLanguages().Select(lang =>
			{
				var state = new LanguageListItemContext.State();
				state.Language = lang;
				state.OnItemClick = LanguageChanged;
				state.Selected = lang == _currentLanguage;
				return state;
			});
        }

        /// <summary>
        /// Yields one item per key of the static group table, casting the int key to the group enum
        /// and taking that group's state from the user's notifications.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<NotificationSettingsItemContext.State> GetNotifications(UserReadGuard user)
        {
            var typeName2Data = StaticData.Current.NotificationGroupTypeData;
            foreach (var groupTypeId in typeName2Data.Keys)
            {
                var groupType = (NotificationSettingsGroup) groupTypeId;
                NotificationSettingsGroupData groupData;
                if (typeName2Data.TryGetValue((int) groupType, out groupData))
                {
                    yield return new NotificationSettingsItemContext.State
                    {
                        Group = groupType,
                        NotifState = user.Notifications.GetStateForGroup(user, groupType)
                    };
                }
            }
        }

        /// <summary>
        /// If the switch differs from the cached HD state, the user must confirm a restart. In
        /// every other case RefreshHdModeState runs, which puts the switch back from the app view
        /// and the cache.
        /// </summary>
        private void HdModeChanged()
        {
            if (_currentHdState != HdMode.IsOn)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-options-hdModeRebootConfirmation"), DialogResult.Ok | DialogResult.Cancel, true, result =>
                {
                    if (result == DialogResult.Ok)
                    {
                        // Only the stored setting changes here; it takes effect through the
                        // restart requested next.
                        AppModel.Settings.HdModeEnabled = !HdMode.IsOn ? SettingState.Disabled : SettingState.Enabled;
                        AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Default());

                    }
                    else
                    {
                        RefreshHdModeState();
                    }
                }, null, null, false, ButtonColor.Red);
			}
			else
			{
				RefreshHdModeState();
			}
        }

        /// <summary>
        /// Mirrors the subscriptions made on the first refresh, and clears the item callbacks so
        /// list items stop calling LanguageChanged.
        /// </summary>
        protected void OnDestroy()
        {
            MusicOn.IsOn.OnChange -= MusicStateChanged;
            SoundOn.IsOn.OnChange -= SoundStateChanged;
            AnimationOn.IsOn.OnChange -= AnimationStateChanged;
            HdMode.IsOn.OnChange -= HdModeChanged;
            HdModeIsSupported.OnChange -= HdModeChanged;
            IncognitoOn.IsOn.OnChange -= IncognitoStateChanged;
            NotificationInternalOn.IsOn.OnChange -= NotificationsInternalStateChanged;

            foreach (var lang in Languages)
                lang.OnItemClick = null;
        }

        /// <summary>
        /// The highlight moves first so the list shows the pick while the dialog is open. Example:
        /// the current language is A and the user picks B, so B is highlighted; on Cancel or a
        /// command error, A is highlighted again. Picking the current language changes only the
        /// highlight.
        /// </summary>
        private void LanguageChanged(Language newLanguage)
        {
            RefreshLanguageState(newLanguage);
			if (_currentLanguage != newLanguage)
			{
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-options-languageRebootConfirmation"), DialogResult.Ok | DialogResult.Cancel, true, result =>
				{
					if (result == DialogResult.Ok)
					{
						string locale = LanguageHelper.ToLocale(newLanguage);
						if (locale != null)
						{
                            // Blocks input while the locale command runs; both the success and
                            // error callbacks unblock it.
                            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                            new SetUserLocaleCmd(locale).IfOk(cmd =>
							{
                                AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
								// Saves the locale held in the game server credentials as the
								// device locale before the restart.
								AppModel.Settings.SaveDeviceLocale(AppModel.Settings.GameServer.Credentials.Locale);
                                AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Default());
							}).IfError(cmd =>
							{
                                RefreshLanguageState(_currentLanguage);
                                AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
							}).Execute();
						}
					}
					else
					{
						RefreshLanguageState(_currentLanguage);
					}
                }, null, null, false, ButtonColor.Red);
            }
        }
        
        /// <summary>
        /// Follows the same confirm-or-restore pattern as HdModeChanged, restoring through
        /// RefreshAnimationState.
        /// </summary>
        private void AnimationStateChanged()
        {
			if (_currentAnimationEnableState != AnimationOn.IsOn)
			{
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-options-animationRebootConfirmation"), DialogResult.Ok | DialogResult.Cancel, true, result =>
				{
					if (result == DialogResult.Ok)
					{
						AppModel.Settings.AnimationEnabled = !AnimationOn.IsOn ? SettingState.Disabled : SettingState.Enabled;
                        AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Default());

					}
					else
					{
						RefreshAnimationState();
					}
                }, null, null, false, ButtonColor.Red);
			}
			else
			{
				RefreshAnimationState();
			}
        }

        /// <summary>
        /// Marks exactly the items whose value equals newLanguage, so at most one entry per
        /// language is selected.
        /// </summary>
        private void RefreshLanguageState(Language newLanguage)
        {
            foreach (var lang in Languages)
                lang.ItemSelected.Set(lang.LanguageValue == newLanguage);
        }

        /// <summary>
        /// The switch shows on only when the view reports HD enabled and the cached state is on.
        /// Support comes from whether the view can switch HD.
        /// </summary>
        private void RefreshHdModeState()
        {
            HdModeIsSupported.Set(AppViewModel.AppView.IsHdModeSwitchable);
            HdMode.Set(AppViewModel.AppView.IsHdModeEnabled && _currentHdState);
        }

        private void RefreshAnimationState()
        {
            // When animation is blocked, the switch is reported unsupported and forced off,
            // whatever the cached state.
            AnimationIsSupported.Set(!AppModel.Settings.AnimationBlocked);
            AnimationOn.Set(!AppModel.Settings.AnimationBlocked && _currentAnimationEnableState);
        }

        private void SoundStateChanged()
		{
            // The new value is written inside the edit scope returned here, which ends when the
            // using block disposes it.
            using (var user = AppModel.EditUserOrUseCurrent())
			{
				user.GameSettings.SoundsEnabled = SoundOn.IsOn;
			}
        }

        private void MusicStateChanged()
		{
            using (var user = AppModel.EditUserOrUseCurrent())
            {
                user.GameSettings.MusicEnabled = MusicOn.IsOn;
            }
        }

        /// <summary>
        /// The server command takes the inverse of the switch. Example: turning incognito on sends
        /// false, meaning the profile may not be shown. The cache is not updated on success because
        /// a restart follows.
        /// </summary>
        private void IncognitoStateChanged()
        {
			if (_currentIncognitoState != IncognitoOn.IsOn)
			{
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-options-incognitoRebootConfirmation"), DialogResult.Ok | DialogResult.Cancel, true, result =>
                {
                    if (result == DialogResult.Ok)
                    {
                        AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                        new SetAllowShowProfileCmd(!IncognitoOn.IsOn).IfOk(cmd =>
                        {
                            AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);

                            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Default());
                        }).IfError(cmd =>
                        {
                            AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                            IncognitoOn.Set(_currentIncognitoState);
                        }).Execute();
                    }
                    else
                    {
                        IncognitoOn.Set(_currentIncognitoState);
                    }
                }, null, null, false, ButtonColor.Red);
            }
			else
			{
				IncognitoOn.Set(_currentIncognitoState);
			}
        }

        private void NotificationsInternalStateChanged()
        {
	        // Returns early when the switch matches the cache, which also covers the Set calls
	        // that restore it below.
	        if (_currentNotificationsState == NotificationInternalOn.IsOn)
	        {
					return;
	        }
            // The message is chosen from the cached state: if notifications are currently on, the
            // disable confirmation is shown.
            var msg = Localizer.Instance.Localize(_currentNotificationsState
                ? "popup-options-notificationInternalDisabled-confirmation"
                : "popup-options-notificationInternalEnabled-confirmation");
            
            AppViewModel.Dialogs.OpenMessageBox(msg, DialogResult.Yes | DialogResult.No, true, result =>
            {
                if (result == DialogResult.Yes)
                {
                    // Sends the cached, pre-toggle value under key -1. Example: the cache is true
                    // and the user switches off, so the command carries {-1: true}.
                    var isEnabled = _currentNotificationsState;
                    new SetNotificationSettingsCmd(new System.Collections.Generic.Dictionary<int, bool>
                    {
                        {-1, isEnabled}
                    }).IfOk(cmd =>
                    {
                        // On success the cache flips to match the switch. No restart is requested,
                        // so later comparisons use the new value.
                        _currentNotificationsState = !_currentNotificationsState;
                    }).IfError(cmd =>
                    {
                        NotificationInternalOn.Set(_currentNotificationsState);
                    }).Execute();
                }
                else
                {
                    NotificationInternalOn.Set(_currentNotificationsState);
                }
            }, null, null, false, ButtonColor.Red);
            
        }
        
        /// <summary>
        /// Expands each group into its notification type ids, and maps every id to the group's
        /// state as an int. Groups with no static data or no type list are skipped. A type id
        /// listed in two groups would make Add throw. Only success is handled; it shows a saved
        /// message.
        /// </summary>
        public void OnSave()
        {
            var dict = new System.Collections.Generic.Dictionary<int, int>();
            foreach (var notificationSetting in Notifications)
            {
                var groupData = StaticData.Current.GetNotificationGroupData(notificationSetting.Group);
                if (groupData == null || groupData.NotificationTypes == null)
                {
                    continue;
                }

                foreach (var type in groupData.NotificationTypes)
                {
                    dict.Add(type, (int) notificationSetting.NotificationState);
                }
            }

            new SetNotificationSettingsCmd(dict).IfOk(cmd =>
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("ui-notification-notificationSettingsSaved"), DialogResult.Ok, false, null, null, null, false, ButtonColor.Red);

            }).Execute();
        }

        /// <summary>
        /// The popup starts on the current language and reports the pick to LanguageChanged, so
        /// both entry points share one confirm-and-restart path.
        /// </summary>
        public void OnChangeLanguage()
        {
            AppViewModel.Popups.Open(PopupType.ChooseLanguagePopup, new ChooseLanguageContext.State
            {
                AllianceLanguage = _currentLanguage,
                OnLanguageChoosen = LanguageChanged
            });
        }
    }
}
