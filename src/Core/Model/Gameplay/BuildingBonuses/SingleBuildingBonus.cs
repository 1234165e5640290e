/*
 * Describes one bonus that a scene object type grants: its kind, the owning type id, and an amount
 * held either as a string array or as a Resources bag. Numeric amounts are stored as
 * invariant-culture strings in a one-element array. Checks on which group a kind belongs to go to
 * the IBuildingBonusesHelper implementation reached through AppModel. Equals compares the kind and
 * the amounts, but not the type id or the hidden flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.BuildingBonuses
{
    public class SingleBuildingBonus
    {
        /// <summary>
        /// Only the first member has an explicit number, and each later one takes the next integer.
        /// Inserting a member shifts every value after it, including the ints passed to
        /// CheckIsBonusesWithLongName.
        /// </summary>
        public enum BuildingBonusType
        {
            ResourceProduction=0,
            ResourceStorageLimit,
            ResourceMiningAcceleration,
            ResourceProtection,
            ResourceLocalStorageLimit,

            ConsumptionBonusPercent,

            TroopsAttackBonus,
            TroopsDefBonus,

            BuildingAcceleration,
            ResearchAcceleration,

            NumberOfAllies,
            CaravanQuantity,
            CaravanCapacityPercent,
            CaravanSpeed,

            MineRadarRadius,

            DefenceBonusPoints,
            DefenceIntelligencePoints,
            GemCraftLevelLimit,

            FreeLossesResurrectionPower,
            FreeOffenseResurrection,
            FreeDefenseResurrection,

            TroopsQueueHoursLimit,
            TroopsQueueCountLimit,
            TroopsOrderSizeLimit,
            TroopsMovedToBunkerAfterFinished,
            
            AllianceHelpMaxMembersAbleToRespond,
            AllianceHelpMaxConstructionBoostSeconds,
            MaxHideTroopsPower,
            TroopsAcceleration,
            ScrewsStorage,
            DynamicResourceMiningSpeedBonusPercent,
            TroopsOffAndDefBonus,
            FreeResurrection,
        }

        public readonly BuildingBonusType BonusType;
        public readonly int SceneObjectTypeId;
        /// <summary>
        /// Null when the bonus was built from Resources or by the parameterless constructor.
        /// </summary>
        public readonly string[] Values;
        public readonly Resources Resources;
        public bool IsHidden;


        /// <summary>
        /// Leaves every field at its default: kind ResourceProduction, id 0, and both Values and
        /// Resources null.
        /// </summary>
        public SingleBuildingBonus()
        {
            
        }

        /// <summary>
        /// A value of 1.5 becomes the array {"1.5"} whatever decimal separator the current culture
        /// uses.
        /// </summary>
        public SingleBuildingBonus( BuildingBonusType type, double value, int sotId )
            : this( type, new[] {value.ToString( CultureInfo.InvariantCulture )}, sotId )
        {
            
        }

        public SingleBuildingBonus( BuildingBonusType type, int value, int sotId )
            : this( type, new[] { value.ToString(CultureInfo.InvariantCulture) }, sotId )
        {
            
        }

        public SingleBuildingBonus( BuildingBonusType type, string value, int sotId )
            : this( type, new[] { value.ToString( CultureInfo.InvariantCulture ) }, sotId )
        {
            
        }

        public SingleBuildingBonus( BuildingBonusType type, string[] values, int sotId )
            : this(type, sotId)
        {
            Values = values;
        }

        public SingleBuildingBonus(BuildingBonusType type, Resources resources, int sotId)
            : this(type, sotId)
        {
            Resources = resources;
        }

        /// <summary>
        /// Shared by the public constructors; BonusType and SceneObjectTypeId are readonly, so only
        /// constructors can set them.
        /// </summary>
        private SingleBuildingBonus( BuildingBonusType type, int sceneObjectTypeId )
        {
            this.BonusType = type;
            this.SceneObjectTypeId = sceneObjectTypeId;
        }

        public bool IsExtraBonus
        {
            get { return CheckIsExtraType( BonusType, SceneObjectTypeId ); }
        }

        /// <summary>
        /// Counts a non-null Resources as a bonus even when it holds nothing, so a bonus from
        /// GetEmptyBuildingBonus for a resources kind has both HasBonus and IsEmpty true.
        /// </summary>
        public bool HasBonus
        {
            get { return ( Values != null && Values.Length > 0 ) || Resources != null; }
        }

        /// <summary>
        /// Unlike HasBonus, this looks inside Resources: it is true when there are no values and
        /// Resources is null or reports itself empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return ( Values == null || Values.Length == 0 ) && ( Resources == null || Resources.IsEmpty() ); }
        }

        public static bool CheckIsExtraType(BuildingBonusType bonusType, int buildingTypeId)
        {
            return AppModel<IBuildingBonusesHelper>.Impl.CheckIsExtraType( bonusType, buildingTypeId );
        }

        public bool IsResourcesType
        {
            get { return CheckIsResourcesType(BonusType); }
        }

        public static bool CheckIsResourcesType(BuildingBonusType bonusType)
        {
            return AppModel<IBuildingBonusesHelper>.Impl.CheckIsResourcesType( bonusType );
        }

        public bool IsResourcesStorageType
        {
            get { return CheckIsResourcesStorageType(BonusType); }
        }

        public bool IsScrewsStorageType
        {
            get { return IsTypeOf( BuildingBonusType.ScrewsStorage ); }
        }


        public static bool CheckIsResourcesStorageType(BuildingBonusType bonusType)
        {
            return AppModel<IBuildingBonusesHelper>.Impl.CheckIsResourcesStorageType( bonusType );
        }

        public bool IsTypeWithLongName
        {
            get { return CheckIsBonusesWithLongName((int)BonusType); }
        }

        public static bool CheckIsBonusesWithLongName(int bonusType)
        {
            return AppModel<IBuildingBonusesHelper>.Impl.CheckIsBonusesWithLongName(bonusType);
        }

        /// <summary>
        /// Resources kinds get a new empty Resources; any other kind gets null Resources, and
        /// Values stays null in both cases.
        /// </summary>
        public static SingleBuildingBonus GetEmptyBuildingBonus(BuildingBonusType type, int sotId)
        {
            return new SingleBuildingBonus(type, CheckIsResourcesType(type)?new Resources():null, sotId);
        }

        public void MarkeAsHidden()
        {
            IsHidden = true;
        }

        public bool IsTypeOf(BuildingBonusType bonusType )
        {
            return BonusType == bonusType;
        }

        /// <summary>
        /// Does not override object.Equals, so == and collection lookups still compare references.
        /// </summary>
        public bool Equals( SingleBuildingBonus bonus )
        {
            if ( bonus == null )
                return false;

            if (BonusType != bonus.BonusType)
                return false;

            // If this bonus's Values are null or empty, any Values on the other match, so
            // a.Equals(b) can be true while b.Equals(a) is false. Otherwise both arrays must hold
            // the same strings in the same order. Resources must be both null or equal by
            // Resources.Equals.
            return ( Values.IsNullOrEmpty() || bonus.Values != null && Values.SequenceEqual(bonus.Values) ) 
                && ( Resources != null && Resources.Equals(bonus.Resources) || Resources == null && bonus.Resources == null );
        }
    }
}
