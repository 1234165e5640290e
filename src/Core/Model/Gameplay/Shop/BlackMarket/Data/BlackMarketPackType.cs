/*
 * Black market pack kinds: the building value is 0, and the technology values are 100 and 101.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public enum BlackMarketPackType
    {
        UpgradeBuilding = 0,
        UpgradeTechnology1 = 100,
        UpgradeTechnology2 = 101,
    }
}
