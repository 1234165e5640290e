/*
 * Runs the intro screen before login. On enable it reports the welcome-screen event, shows the
 * intro story text and sound, reads the current language and picks which set of login options to
 * show. The player can start a new game, log in with Viber or Facebook, open the authorization
 * popup, or change language, which saves the locale and requests a restart. Each login path ends
 * in ContinueLoading, which hides the language controls, hands LoginParams to the login manager
 * and swaps in the follow-up text and sound. Track names leave only through OnSoundSet.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.AllianceSettings;
using Assets.Mobile.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Controls.IntroScene
{
    public class IntroSceneContext : SimpleContext
    {
        /// <summary>
        /// StateIndex stores the ordinal, so reordering these values changes the published numbers.
        /// </summary>
        public enum States
        {
            Standart,
            DisabledFacebook,
            ViberOnly
        }
        
        public readonly BoolProperty ShowProgress = new BoolProperty();
        public readonly BoolProperty ShowLanguageChooser = new BoolProperty();
        public readonly BoolProperty ShowLanguageButton = new BoolProperty();

        public readonly IntProperty StateIndex = new IntProperty();
        public readonly IntProperty Language = new IntProperty();
        public readonly StringProperty IntroText = new StringProperty();

        public readonly Collection<LanguageListItemContext> Languages = new Collection<LanguageListItemContext>();

        /// <summary>
        /// Language read in SetLocale; marks the selected list entry and lets a pick of the same
        /// language be ignored.
        /// </summary>
        private Language _currentLanguage;
        
        public event Action<string> OnSoundSet;

        protected override void OnEnabled()
        {
            AppModel.Advertising.Report(EAdvertisingEvent.WelcomeScreen);
            IntroText.SetLocalizedValue("controls-firstIntroPopup-introStory");
            SetSound("sfm_1_introStory_asset");
            SetLocale();
            SetState();
        }

        protected void SetState()
        {
            // Later checks override earlier ones: a Viber user with Viber available gets ViberOnly
            // even when Facebook is unusable.
            States state = States.Standart;

            if (!AppViewModel.Facebook.CanUse)
                state = States.DisabledFacebook;

            if (AppViewModel.Viber.IsAvailable && AppModel.Social.Viber.IsViberUser)
                state = States.ViberOnly;

            StateIndex.Set((int) state);
        }
        
        protected void SetSound(string track)
        {
            // With no subscriber the track name is dropped.
            if (OnSoundSet != null)
                OnSoundSet(track);
        }

        protected void SetLocale()
        {
            _currentLanguage = AppModel.GetCurrentLanguage();
            Language.Set((int)_currentLanguage);
            // The language button is hidden when the current language is English.
            ShowLanguageButton.Set(Language != (int) Assets.Core.Model.Common.Settings.Language.English);
        }

        public void OnViberClick()
        {
            // ContinueLoading runs only from the login callback, so nothing advances unless the
            // Viber login calls back.
            AppViewModel.Viber.Login(() => { ContinueLoading(LoginParams.Viber()); });
        }
        
        public void OnClose()
        {
            ShowLanguageChooser.Set(false);
        }

        public void OnNewGame()
        {
            ContinueLoading(LoginParams.Default());
        }

        public void OnOpenLoginPopup()
        {
            // The popup is opened in the callback after the switch to the Loading scene.
            AppViewModel.SwitchToScene(SceneId.Loading, () =>
            {
                AppViewModel.Popups.Open(PopupType.AuthorizationPopup, new AuthorizationContext.State
                {
                    BraredexIdMode = true
                });
            });
        }

        public void OnFacebookLogin()
        {
            AppViewModel.Facebook.Login(() =>
            {
                ContinueLoading(LoginParams.Facebook());
            });
        }
        
        public void OnLanguageClick()
        {
            // The list is rebuilt on every click, so the Selected marks follow _currentLanguage at
            // that moment.
            LoadLanguages();
            ShowLanguageChooser.Set(true);
        }

        public void OnLanguagePopup()
        {
            // Alternative to the inline chooser; the popup reports a choice through the same
            // LanguageChanged handler.
            AppViewModel.Popups.Open(PopupType.ChooseLanguagePopup, new ChooseLanguageContext.State
            {
                AllianceLanguage = _currentLanguage,
                OnLanguageChoosen = LanguageChanged
            });
        }
        
        private void LoadLanguages()
        {
            Languages.Set(GetLanguages());
        }
        
        private IEnumerable<LanguageListItemContext.State> GetLanguages()
        {
            foreach (var language in AppModel.Settings.GetEnabledLanguages())
                yield return new LanguageListItemContext.State
                {
                    Language = language,
                    Selected = language == _currentLanguage,
                    OnItemClick = LanguageChanged
                };
        }

        private void LanguageChanged(Language newLanguage)
        {
            // Picking the current language does nothing.
            if (_currentLanguage == newLanguage)
                return;
            else
            {
                string locale = newLanguage.ToLocale();
                // The locale is saved and the localizer re-initialised before a restart is
                // requested with default login parameters.
                AppModel.Settings.SaveDeviceLocale(locale);
                AppViewModel.InitLocalizer(null);
                AppViewModel<Core.Model.Gameplay.Login.ILoginManager>.Impl.RequestRestart(LoginParams.Default());
            }
        }
        
        protected virtual void ContinueLoading(LoginParams loginParams)
        {
            // Hides both language controls, passes the chosen LoginParams to the login manager,
            // then shows progress with the next intro text and sound.
            ShowLanguageChooser.Set(false);
            ShowLanguageButton.Set(false);
            AppViewModel<Core.Model.Gameplay.Login.ILoginManager>.Impl.ContinueLogin(loginParams);
            ShowProgress.Set(true);

            IntroText.SetLocalizedValue("controls-wizardPopup-firstIntroText");
            SetSound("sfm_2_firstIntroText_asset");
        }
    }
}
