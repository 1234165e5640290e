/*
 * Three pack icon kinds, with UpgradeBuilding as 0.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum BlackMarketPackIconType{
        UpgradeBuilding,
        UpgradeTechnology1,
        UpgradeTechnology2
    }
}
