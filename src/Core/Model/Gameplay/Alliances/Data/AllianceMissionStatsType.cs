/*
 * Counter kinds 1 to 6, and 0 names none; the first five share names with alliance achievements 12
 * to 16.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public enum AllianceMissionStatsType
    {
        TroopsTrained = 1,
        RaidLocationsCompleted = 2,
        ResourcesRobbed = 3,
        DailyQuestsCompleted = 4,
        TroopsKilled = 5,

        EmittersCaptured = 6,
    }
}
