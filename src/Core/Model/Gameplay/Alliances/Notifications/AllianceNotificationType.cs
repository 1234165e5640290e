/*
 * Notification codes grouped by hundreds: city events 1 to 10, alliance-wide events 100 and 101,
 * city flags 200, and tower events in the 300s with fortification at 310 and 311. Each Started
 * code is one below its Finished code, as in 4 and 5 or 300 and 301.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Notifications
{
    public enum AllianceNotificationType
	{
		CityRefreshEffectiveLevels = 1,
		CityTechnologyUpgradeStarted = 2,
		CityTechnologyUpgradeFinished = 3,
		CityUpgradeStarted = 4,
		CityUpgradeFinished = 5,
		CityUnitsChanged = 6,
		CityCreated = 7,
		CityTeleported = 8,
		CityDowngraded = 9,
		CityUpgradeInterrupted = 10,
        AllianceResourcesChanged = 100,
		AllianceEnemyCityDowngraded = 101,
        AllianceCityFlagsUpdated = 200,
		TowerUpgradeStarted		= 300,
		TowerUpgradeFinished	= 301,
        TowerFortificationUpgradeStarted	= 310,
        TowerFortificationUpgradeFinished	= 311,
	}
}
