/*
 * Registers the Unity UI implementations of the view-layer services for the Military app, tagged
 * by the attribute at app level against AppView. Each Register call returns an object that accepts
 * the next Register, so all four registrations form one chain.
 */
using Assets.Core.Dependencies.Locator;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Extensions.Navigation;
using Assets.Mobile.Views.Base;

namespace Assets.Mobile.Views.Military
{
    [LocatorInitializer(typeof(AppView), LocatorInitializerLevel.App, LocatorInitializerApp.Military)]
    public class MilitaryAppViewLocatorInitializer : ILocatorInitializer
    {
        public void Initialize(Locator locator)
        {
            // Three of the service types get UUI implementations; OpenFormValidator is registered
            // as its own type, with no separate service type.
            locator
                .Register<ScreenManager, ScreenManagerUUI>()
                .Register<LayerManager, LayerManagerUUI>()
                .Register<IFormViewHelper, FormViewHelperUUI>()
                .Register<OpenFormValidator>();
        }
    }
}
