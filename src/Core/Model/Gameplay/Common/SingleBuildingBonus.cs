/*
 * Holds one bonus row: an integer type code plus either string values or a Resources object. The
 * numeric constructors format their value with the invariant culture and store it as a one-element
 * string array, so values compare and display the same on every locale. Static arrays group the
 * type codes into extra, resource, resource storage and long UI classes, and the Check methods
 * test membership. HasBonus, IsEmpty and Equals define what counts as present, empty and equal,
 * and BuildingBonuses builds its list-level checks on them.
 */
using System.Globalization;
using System.Linq;

using Assets.Core.Model.Common.Collections;

namespace Assets.Core.Model.Gameplay.Common
{
    public class SingleBuildingBonus
    {
        /// <summary>
        /// Used only as a holder of int constants; BuildingBonuses sorts its rows by these numbers,
        /// so the numeric order here is the display order.
        /// </summary>
        public struct BuildingBonusType
        {
            /// <summary>
            /// Resource extraction bonus.
            /// </summary>
            public const int ResourceProduction = 0;

            /// <summary>
            /// Storage Points.
            /// </summary>
            public const int ResourceStorageLimit = 1;

            /// <summary>
            /// Mining Acceleration.
            /// </summary>
            public const int ResourceMiningAcceleration = 2;

            public const int ResourceProtection = 3;

            public const int ResourceLocalStorageLimit = 4;

            /// <summary>
            /// reseach troops UpkeepCost bonus in percent
            /// </summary>
            public const int ConsumptionBonusPercent = 5;

            /// <summary>
            /// Attack bonus
            /// </summary>
            public const int TroopsAttackBonus = 6;

            /// <summary>
            /// Construction Acceleration.
            /// </summary>
            public const int BuildingAcceleration = 7;

            /// <summary>
            /// Discover technologies.
            /// </summary>
            public const int ResearchAcceleration = 8;

            public const int NumberOfAllies = 9;

            /// <summary>
            /// Number of caravans
            /// </summary>
            public const int CaravanQuantity = 10;

            public const int CaravanCapacityPercent = 11;

            /// <summary>
            /// Ship speed
            /// </summary>
            public const int CaravanSpeed = 12;

            /// <summary>
            /// Mining colony radar protection
            /// </summary>
            public const int MineRadarRadius = 13;

            public const int DefenceBonusPoints = 14;

            /// <summary>
            /// Intelligence Center
            /// </summary>
            public const int DefenceIntelligencePoints = 15;

            /// <summary>
            /// Gems workshop
            /// </summary>
            public const int GemCraftLevelLimit = 16;

            public const int FreeLossesResurrection = 17;

            public const int FreeOffenseResurrection = 18;

            public const int FreeDefenseResurrection = 19;

            public const int TroopsQueueHoursLimit = 20;

            public const int TroopsQueueCountLimit = 21;

            public const int TroopsOrderSizeLimit = 22;

            public const int TroopsMovedToBunkerAfterFinished = 23;

            public const int AllianceHelpMaxMembersAbleToRespond = 24;

            public const int AllianceHelpMaxConstructionBoostSeconds = 25;

            public const int MaxHideTroopsPower = 26;

            public const int TroopsAcceleration = 27;

            public const int ScrewsStorage = 28;
        }

        /// <summary>
        /// Types counted by IsExtraBonus and so by BuildingBonuses.HasExtraBonus.
        /// </summary>
        private static readonly int[] ExtraBonusesTypes = { BuildingBonusType.FreeOffenseResurrection, BuildingBonusType.FreeDefenseResurrection, BuildingBonusType.TroopsMovedToBunkerAfterFinished, BuildingBonusType.TroopsAcceleration, BuildingBonusType.TroopsAttackBonus };
        /// <summary>
        /// Resource types; GetEmptyBuildingBonus gives these an empty Resources object, and the
        /// local storage limit is kept apart in its own array below.
        /// </summary>
        private static readonly int[] ResourcesBonusesTypes = { BuildingBonusType.ResourceProduction, BuildingBonusType.ResourceProtection, BuildingBonusType.ResourceMiningAcceleration, BuildingBonusType.ResourceStorageLimit };
        /// <summary>
        /// Types reported by IsUiLongBonuseType and CheckIsUiLongBonuseType.
        /// </summary>
        private static readonly int[] UiLongBonusesTypes = {
            BuildingBonusType.AllianceHelpMaxMembersAbleToRespond,
            BuildingBonusType.AllianceHelpMaxConstructionBoostSeconds,
            BuildingBonusType.ConsumptionBonusPercent,
            BuildingBonusType.GemCraftLevelLimit,
            BuildingBonusType.TroopsOrderSizeLimit,
            BuildingBonusType.TroopsQueueCountLimit,
            BuildingBonusType.TroopsAttackBonus
        };

        private static readonly int[] ResourcesStorageBonusesTypes = {BuildingBonusType.ResourceLocalStorageLimit };

        public readonly int BonusType;
        /// <summary>
        /// Stores the showEmpty constructor argument unchanged; it defaults to true and is not
        /// compared by Equals.
        /// </summary>
        public readonly bool IsEmptyResourcesHidden;

        public readonly string[] Values;
        public readonly Resources Resources;

        /// <summary>
        /// Leaves the type code at 0, which is ResourceProduction, with no values or resources.
        /// </summary>
        public SingleBuildingBonus()
        {
        }

        /// <summary>
        /// Invariant culture keeps a period as decimal separator, e.g. 1.5 always becomes "1.5".
        /// </summary>
        public SingleBuildingBonus(int type, double value) : this(type, new[] { value.ToString(CultureInfo.InvariantCulture) })
        {
        }

        public SingleBuildingBonus(int type, int value) : this(type, new[] { value.ToString(CultureInfo.InvariantCulture) })
        {
        }

        /// <summary>
        /// The string is wrapped as given into a one-element array.
        /// </summary>
        public SingleBuildingBonus(int type, string value) : this(type, new[] { value.ToString(CultureInfo.InvariantCulture) })
        {
        }

        public SingleBuildingBonus(int type, string[] values) : this(type)
        {
            this.Values = values;
        }

        /// <summary>
        /// Any Resources object set here, even an empty one, makes HasBonus true.
        /// </summary>
        public SingleBuildingBonus(int type, Resources resources, bool showEmpty = true) : this(type)
        {
            this.Resources = resources;
            this.IsEmptyResourcesHidden = showEmpty;
        }

        SingleBuildingBonus(int type)
        {
            this.BonusType = type;
        }

        public bool IsExtraBonus
        {
            get
            {
                return ExtraBonusesTypes.Contains(this.BonusType);
            }
        }

        public bool HasBonus
        {
            get
            {
                // && binds tighter than ||, so this means non-empty Values, or any non-null
                // Resources.
                return this.Values != null && this.Values.Length > 0 || this.Resources != null;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Empty means no values and either no Resources or an empty one.
                return (this.Values == null || this.Values.Length == 0) && (this.Resources == null || this.Resources.IsEmpty());
            }
        }

        public bool IsResourcesType
        {
            get
            {
                return CheckIsResourcesType(this.BonusType);
            }
        }

        public bool IsResourcesStorageType
        {
            get
            {
                return CheckIsResourcesStorageType(this.BonusType);
            }
        }

        public bool IsScrewsStorageType
        {
            get
            {
                return this.IsTypeOf(BuildingBonusType.ScrewsStorage);
            }
        }

        public bool IsUiLongBonuseType
        {
            get
            {
                return CheckIsUiLongBonuseType(this.BonusType);
            }
        }

        public static bool CheckIsResourcesType(int bonusType)
        {
            return ResourcesBonusesTypes.Contains(bonusType);
        }

        public static bool CheckIsResourcesStorageType(int bonusType)
        {
            return ResourcesStorageBonusesTypes.Contains(bonusType);
        }

        public static bool CheckIsUiLongBonuseType(int bonusType)
        {
            return UiLongBonusesTypes.Contains(bonusType);
        }

        public static SingleBuildingBonus GetEmptyBuildingBonus(int type)
        {
            // Resource types get a new empty Resources, so HasBonus is true and IsEmpty is true;
            // other types get null resources and no values, so HasBonus is false.
            return new SingleBuildingBonus(type, !ResourcesBonusesTypes.Contains(type) ? null : new Resources());
        }

        public bool IsTypeOf(int bonusType)
        {
            // Requires a bonus as well as a matching code, so an empty non-resource row never
            // matches.
            return this.BonusType == bonusType && this.HasBonus;
        }

        /// <summary>
        /// An overload, not an override of object.Equals; the IsEmptyResourcesHidden flag is
        /// ignored.
        /// </summary>
        public bool Equals(SingleBuildingBonus bonus)
        {
            if (bonus == null)
            {
                return false;
            }

            if (this.BonusType != bonus.BonusType)
            {
                return false;
            }

            // Values match when they are the same array or both non-null with equal elements in
            // order; Resources use object.Equals, which handles nulls and otherwise defers to the
            // Resources type's own Equals.
            return (this.Values == bonus.Values
                    || (this.Values != null && bonus.Values != null && this.Values.SequenceEqual(bonus.Values)))
                   && object.Equals(this.Resources, bonus.Resources);
        }
    }
}
