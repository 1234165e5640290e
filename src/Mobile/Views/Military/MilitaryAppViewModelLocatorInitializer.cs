/*
 * Registers the view-model services the Military app relies on, tagged at app level against
 * AppViewModel. Most entries pair a service type with an implementation, several of them
 * Military-specific, such as MilitaryDeepLinkHelper for DeeplinkHelper.
 */
using Assets.Core.Dependencies.Locator;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls.NotificationPopup;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.Deeplink;
using Assets.Mobile.ViewModel.Base.Login;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Helpers;
using Assets.Mobile.ViewModel.Military.Helpers.Deeplink;
using Assets.Mobile.Views.Base.Helpers;

namespace Assets.Mobile.Views.Military
{
    [LocatorInitializer(typeof(AppViewModel), LocatorInitializerLevel.App, LocatorInitializerApp.Military)]
    public class MilitaryAppViewModelLocatorInitializer : ILocatorInitializer
    {
        public void Initialize(Locator locator)
        {
            // MainSceneManager is registered as its own type; ILoginManager is written with its
            // full Core.Model namespace instead of a using. Notifications go to
            // NotificationEditorHelpers, and the external-building helper to
            // ExternalBuildingsHelper.
            locator.Register<MainSceneManager>()
                .Register<DeeplinkHelper, MilitaryDeepLinkHelper>()
                .Register<Core.Model.Gameplay.Login.ILoginManager, LoginManager>()
                .Register<ITemporarySectorSkinHelper, TemporarySectorSkinHelper>()
                .Register<IExternalBuildingHelper, ExternalBuildingsHelper>()
                .Register<INotificationsHelper, NotificationEditorHelpers>();
        }
    }
}
