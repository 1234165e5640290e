/*
 * Plain JSON-mapped limits for known users and resource exchange: counts for mates, enemies, clan
 * enemies and favorites, a robbery count with its refresh period, resource flow caps over a
 * period, and daily caravan caps.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticKnownUsersData
    {
        [Json.Json("f")]
        public int MatesLimit;

        [Json.Json("e")]
        public int EnemiesLimit;

        [Json.Json("b")]
        public int ClanEnemiesLimit;

        [Json.Json("x")]
        public int FavoriteUsersLimit;

        [Json.Json("a")]
        public int MaxExtraFavoriteUsersLimit;

        [Json.Json("r")]
        public int UserRobberyLimit;

        /// <summary>
        /// Measured in hours as a double, so fractional periods are allowed.
        /// </summary>
        [Json.Json("ru")]
        public double RobberyCountUpdateHours;

        [Json.Json("rp")]
        public double MinRobbedResourcesPercentage;

        [Json.Json("u")]
        public double UserResourcesFlowLimit;

        /// <summary>
        /// Whole days, unlike RobberyCountUpdateHours, which is in hours.
        /// </summary>
        [Json.Json("p")]
        public int UserResourceFlowLimitPeriodDays;

        [Json.Json("l")]
        public int ResourcesFlowItemsLimit;

        [Json.Json("rt")]
        public int ResourceCaravansUserDailyLimit;

        [Json.Json("rc")]
        public int ResourceCaravansTotalDailyLimit;

        [Json.Json("dt")]
        public int DrawingCaravansTotalDailyLimit;

        [Json.Json("c")]
        public int MaxCaravansCapacityBoost;
    }
}
