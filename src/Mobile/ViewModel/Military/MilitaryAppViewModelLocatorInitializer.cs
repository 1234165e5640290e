/*
 * Registers the military deep link helper as the DeeplinkHelper implementation for the military
 * app.
 */
using Assets.Core.Dependencies.Locator;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Helpers.Deeplink;
using Assets.Mobile.ViewModel.Military.Helpers.Deeplink;

namespace Assets.Mobile.ViewModel.Military
{
    /// <summary>
    /// The attribute ties this initializer to the app-level AppViewModel locator for the military
    /// app.
    /// </summary>
    [LocatorInitializer(typeof(AppViewModel), LocatorInitializerLevel.App, LocatorInitializerApp.Military)]
    public class MilitaryAppViewModelLocatorInitializer : ILocatorInitializer
    {
        public void Initialize(Locator locator)
        {
            locator.Register<DeeplinkHelper, MilitaryDeepLinkHelper>();
        }
    }
}
