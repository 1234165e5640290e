/*
 * Pairs a scene object with two Resources values, an hourly mining amount and a limit, held in
 * readonly fields set once by the constructor.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class LocalStorageBuilding
    {
        public readonly SceneObject Building;
        public readonly Resources MiningPerHour;
        public readonly Resources Limit;

        public LocalStorageBuilding(SceneObject building, Resources miningPerHour, Resources limit)
        {
            Building = building;
            MiningPerHour = miningPerHour;
            Limit = limit;
        }
    }
}
