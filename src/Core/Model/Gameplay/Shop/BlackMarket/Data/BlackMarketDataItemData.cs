/*
 * Plain data classes, each holding the parameters of one kind of black market item, read and
 * written through the Json attribute's short keys. They contain no logic. Keys only need to be
 * unique within a class, and DiscardSkillsData and SlotActivatorData carry no fields.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class ResourceData
    {
        /// <summary>
        /// FromLevel and ToLevel are nullable, so either bound may be absent.
        /// </summary>
        [Json("r")]
        public Resources Resources;

        [Json("f")]
        public int? FromLevel;

        [Json("t")]
        public int? ToLevel;
    }


    public class ResourceBoostData
    {
        [Json("r")]
        public Resources Resources;

        /// <summary>
        /// Durations in these classes are doubles in seconds, except in ConstructionWorkerData,
        /// which uses a TimeSpan.
        /// </summary>
        [Json("d")]
        public double DurationSeconds;
    }


    public class ChestData
    {
        /// <summary>
        /// Gives a gem level range and the number of gems.
        /// </summary>
        [Json("f")]
        public int GemLevelFrom;

        [Json("t")]
        public int GemLevelTo;

        [Json("c")]
        public int GemCount;
    }

    public class GemRemovalData
    {
        [Json("f")]
        public int GemLevelFrom;

        [Json("t")]
        public int GemLevelTo;
    }

    public class VipActivatorData
    {
        [Json("d")]
        public double DurationSeconds;

        [Json("l")]
        public int? MinLevel;

        [Json("h")]
        public int? MaxLevel;
    }

    public class VipPointsData
    {
        [Json("p")]
        public int Points;
    }

    public class ResourceConsumptionData
    {
        [Json("r")]
        public Resources Resources;

        [Json("d")]
        public double DurationSeconds;
    }

    public class BoostData
    {
        [Json("d")]
        public double TimeSeconds;

        /// <summary>
        /// Holds the speed-up factor as a double, with a flag for whether support troops qualify.
        /// </summary>
        [Json("p")]
        public double SpeedUpCoeficient;

        [Json("s")]
        public bool ApplicableForSupportTroops;
    }
    public class BoostTowerUpgradeData
    {
        [Json("t")]
        public bool IsCoefficient;

        [Json("v")]
        public double BoostValue;
    }

    public class UpdateSectorData
    {
        [Json("t")]
        public UpdateSectorType Type;
    }

    public class DiscardSkillsData
    {
    }

    public class AdditionalRobberyData
    {
        [Json("a")]
        public int AdditionalRobbery;
    }

    public class SlotActivatorData
    {
    }

    public class ConstructionPointsData
    {
        [Json("a")]
        public int ConstructionPoints;
    }

    public class ConstructionWorkerData
    {
        [Json("a")]
        public System.TimeSpan Duration;
    }

    public class InventoryKeyData
    {
        /// <summary>
        /// InventoryKeyData and InventoryItemData share the same fields and keys: a required
        /// technology, a rareness and a count.
        /// </summary>
        [Json("t")]
        public int RequiredTechnology;

        [Json("r")]
        public Common.SceneObjectTypes.Info.InventoryItemRareness Rareness;

        [Json("c")]
        public int Count;
    }

    public class InventoryItemData
    {
        [Json("t")]
        public int RequiredTechnology;

        [Json("r")]
        public Common.SceneObjectTypes.Info.InventoryItemRareness Rareness;

        [Json("c")]
        public int Count;
    }

    public class StaticBonusPackData
    {
        [Json("i")]
        public int PackId;
    }
}
