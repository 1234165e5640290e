/*
 * Three groups: 1 to 11, counters 12 to 20, and city level changes at 21 and 22. The first five
 * counters share names with AllianceMissionStatsType members, though not their numbers. No member
 * is 0.
 */
namespace Assets.Core.Model.Gameplay.Achievements
{
    public enum AllianceAchievementTypeId
    {
        BrotherhoodOfSteel = 1,
        Raiders = 2,
        Overlords = 3,
        DogsOfWar = 4,
        Supermutants = 5,
        TheChosen = 6,
        Enclave = 7,
        Spartans = 8,
        BandOfBrothers = 9,
        KingsRanson = 10,
        Desperados = 11,

        TroopsTrained = 12,
        RaidLocationsCompleted = 13,
        ResourcesRobbed = 14,
        DailyQuestsCompleted = 15,
        TroopsKilled = 16,
        TowersUpgraded = 17,
        TowerKillArtillery = 18,
        TowerKillArmored = 19,
        TowerKillIntantry = 20,

        CityUpgraded = 21,
        CityDowngraded = 22,
    }
}
