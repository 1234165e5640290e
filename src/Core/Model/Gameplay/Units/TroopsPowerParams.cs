/*
 * Immutable options for a troop power calculation: whether to include the tower bonus, whether to
 * include the alliance city bonus, and an optional location. Each factory sets at most one bonus
 * flag and leaves the location null when none is given.
 */
using Assets.Core.Model.Gameplay.Locations;

namespace Assets.Core.Model.Gameplay.Units
{
    public struct TroopsPowerParams
    {
        public readonly bool IncludeTowerBonus;
        public readonly bool IncludeAlliaceCityBonus;
        public readonly Location Location;

        /// <summary>
        /// Private, so instances come only from the factories. default(TroopsPowerParams) still
        /// gives both flags false and no location.
        /// </summary>
        private TroopsPowerParams(bool tower, bool alliaceCity, Location location) : this()
        {
            IncludeTowerBonus = tower;
            IncludeAlliaceCityBonus = alliaceCity;
            Location = location;
        }

        public static TroopsPowerParams WithLocation(Location location)
        {
            return new TroopsPowerParams(false, false, location);
        }

        public static TroopsPowerParams WithTowerBonus()
        {
            return new TroopsPowerParams(true, false, null);
        }

        public static TroopsPowerParams WithTowerBonus(Location location)
        {
            return new TroopsPowerParams(true, false, location);
        }

        public static TroopsPowerParams WithAlliaceCityBonus()
        {
            return new TroopsPowerParams(false, true, null);
        }

        public static TroopsPowerParams WithAlliaceCityBonus(Location location)
        {
            return new TroopsPowerParams(false, true, location);
        }
    }
}
