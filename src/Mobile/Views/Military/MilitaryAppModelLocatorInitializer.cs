/*
 * Registers one gameplay helper with the locator for the Military app, tagged by its attribute at
 * app level against AppModel.
 */
using Assets.Core.Dependencies.Locator;
using Assets.Core.Model;
using Assets.Mobile.Views.Base.Helpers;

namespace Assets.Mobile.Views.Military
{
    [LocatorInitializer(typeof(AppModel), LocatorInitializerLevel.App, LocatorInitializerApp.Military)]
    public class MilitaryAppModelLocatorInitializer : ILocatorInitializer
    {
        public void Initialize(Locator locator)
        {
            // The interface comes from the core gameplay model, while BuildingBonusesHelper comes
            // from Views.Base.Helpers.
            locator.Register<Core.Model.Gameplay.BuildingBonuses.IBuildingBonusesHelper, BuildingBonusesHelper>();
        }
    }
}
