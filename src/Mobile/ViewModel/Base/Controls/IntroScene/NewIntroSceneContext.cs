/*
 * Fills the intro screen's bindable texts, gift type and gift count when the context is enabled,
 * reading the welcome screen data from settings and reporting a welcome-screen advertising event
 * first. When the base class calls ContinueLoading with login parameters, it plays an intro sound,
 * hides the language chooser and language button, and hands the parameters to the login manager.
 * It then shows progress and the intro story text.
 */
using static Assets.Core.Model.AppModel;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.IntroScene
{
    public class NewIntroSceneContext : IntroSceneContext
    {
        public readonly StringProperty FirstString = new StringProperty();
        public readonly StringProperty SecondString = new StringProperty();
        public readonly StringProperty ThirdString = new StringProperty();

        public readonly StringProperty NewGameButtonText = new StringProperty();
        public readonly StringProperty FacebookButtonText = new StringProperty();
        public readonly StringProperty BraredexIdButtonText = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly IntProperty Type = new IntProperty();
        public readonly StringProperty Count = new StringProperty();

        protected override void OnEnabled()
        {
            // The welcome data is read once and reused for the users count in the third line and
            // for both gift fields.
            var welcome = Settings.WelcomeScreenData;
            Advertising.Report(EAdvertisingEvent.WelcomeScreen);
            FirstString.SetLocalizedValue("introLoadingScene-mainText-firstLine");
            SecondString.SetLocalizedValue("introLoadingScene-mainText-secondLine");
            ThirdString.SetLocalizedValue("introLoadingScene-mainText-thirdLine", welcome.UsersCount);
            NewGameButtonText.SetLocalizedValue("introLoadingScene-buttons-newGame");
            FacebookButtonText.SetLocalizedValue("introLoadingScene-buttons-facebook");
            BraredexIdButtonText.SetLocalizedValue("introLoadingScene-buttons-braredexId");
            Description.SetLocalizedValue("introLoadingScene-gift-description");
            Type.Set(welcome.GiftType);
            Count.Set(welcome.GiftCount);
            // SetLocale and SetState are called last, after every bound value above has been
            // filled.
            SetLocale();
            SetState();
        }

        protected override void ContinueLoading(Core.Model.Gameplay.Login.LoginParams loginParams)
        {
            SetSound("sfm_2_firstIntroText_asset");
            // The language chooser and button are hidden before login continues, and progress is
            // shown only after the login manager has been called.
            ShowLanguageChooser.Set(false);
            ShowLanguageButton.Set(false);
            AppViewModel<ILoginManager>.Impl.ContinueLogin(loginParams);
            ShowProgress.Set(true);
            IntroText.SetLocalizedValue("controls-firstIntroPopup-introStory");
        }
    }
}
