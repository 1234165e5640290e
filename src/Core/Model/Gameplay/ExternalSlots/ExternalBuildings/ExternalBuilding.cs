/*
 * Sorts external building type ids into mines, robots and troop-bonus camps, and holds the saved
 * state of external buildings: a container with a screw balance, the next building id and the
 * building list, plus each building's JSON fields. A building reads its static type and its
 * buyable once and then reuses them. It works out whether it is active from its slot, broken,
 * deploying and level state. Bonus queries go to whichever bonus factory it holds, created in the
 * constructor or loaded from JSON. MainSlot and GetUndoState look the slot up through the read
 * guard current on the thread, so that guard must be open when they run.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings
{
    public static class ExternalBuildingTypeIdExtensions
    {
        public static bool IsMine(this ExternalBuildingTypeId typeId)
        {
            return typeId == ExternalBuildingTypeId.UranMine || typeId == ExternalBuildingTypeId.TitanMine ||
                typeId == ExternalBuildingTypeId.MoneyMine;
        }

        public static bool IsRobot(this ExternalBuildingTypeId typeId)
        {
            return typeId == ExternalBuildingTypeId.TowerWeak || typeId == ExternalBuildingTypeId.TowerStrong;
        }

        public static bool IsFortress(this ExternalBuildingTypeId typeId)
        {
            return false;
        }

        public static bool HasDefensiveTroopsBonus(this ExternalBuildingTypeId typeId)
        {
            return typeId == ExternalBuildingTypeId.InfantryArmoredCampDefensive ||
                typeId == ExternalBuildingTypeId.ArtilleryCampDefensive || typeId == ExternalBuildingTypeId.AirCampDefensive;
        }

        public static bool HasOffensiveTroopsBonus(this ExternalBuildingTypeId typeId)
        {
            return typeId == ExternalBuildingTypeId.InfantryArmoredCampOffensive ||
                typeId == ExternalBuildingTypeId.ArtilleryCampOffensive || typeId == ExternalBuildingTypeId.AirCampOffensive;
        }

        public static bool HasSpeedTroopsBonus(this ExternalBuildingTypeId typeId)
        {
            return typeId == ExternalBuildingTypeId.Stables;
        }

        /// <summary>
        /// True when any of the defensive, offensive or speed checks matches, so each Stables,
        /// defensive camp or offensive camp id counts.
        /// </summary>
        public static bool HasTroopsBonus(this ExternalBuildingTypeId typeId)
        {
            return typeId.HasDefensiveTroopsBonus() || typeId.HasOffensiveTroopsBonus() || typeId.HasSpeedTroopsBonus();
        }
    }

    public class ExternalBuildingsData
    {
        [JsonAttribute("s")]
        public double Screws;

        [JsonAttribute("i")]
        public int NextBuildingId;

        [JsonAttribute("b")]
        public List<ExternalBuilding> Buildings;
    }

    public class ExternalBuilding
    {
        [JsonAttribute("i")]
        public int Id;

        [JsonAttribute("s")]
        public int? SlotId;

        [JsonAttribute("t")]
        public ExternalBuildingTypeId TypeId;

        [JsonAttribute("c")]
        public ConstructionObjInfo ConstructionInfo;
        
        [JsonAttribute("l")]
        public TimeSpan? ConstructionLeftTime;

        [JsonAttribute("b")]
        public bool IsBroken;

        [JsonAttribute("d")]
        public bool IsDeploying;

        [JsonAttribute("pf")]
        public UserPrizeBonusFactory UserPrizeFactory;

        [JsonAttribute("sf")]
        public ScrewsBonusFactory ScrewsFactory;

        [JsonSkip]
        private ExternalBuildingType _type;

        [JsonSkip]
        public ExternalBuildingType Type
        {
            // Filled from static data on first read and kept after that, so a later change to
            // TypeId does not refresh it.
            get { return _type ?? (_type = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(TypeId)); }
        }

        [JsonSkip]
        public bool IsScrewsFactory
        {
            get { return ScrewsFactory != null; }
        }

        [JsonSkip]
        public bool IsUserPrizeFactory
        {
            get { return UserPrizeFactory != null; }
        }

        [JsonSkip]
        public bool IsActive
        {
            get
            {
                // A building in storage (no SlotId) is never active, whatever its level; a placed
                // building also needs level 1 or more and must be neither broken nor deploying.
                return SlotId.HasValue && !IsBroken && !IsDeploying && ConstructionInfo.Level > 0;
            }
        }

        [JsonSkip]
        public BonusConstructionInfo BonusConstructionInfo
        {
            get
            {
                // The user-prize factory is checked first, so if both factories were set its info
                // would win; a building with neither returns null.
                if (IsUserPrizeFactory)
                    return UserPrizeFactory.ConstructionInfo;

                if (IsScrewsFactory)
                    return ScrewsFactory.ConstructionInfo;

                return null;
            }
        }

        private ExternalBuildingBuyable _buyable;

        public ExternalBuildingBuyable Buyable
        {
            get
            {
                // While the feature is off, this returns null and leaves the cache empty. The
                // first read after it is enabled builds and keeps the buyable.
                if (!AppModel.Settings.Features.ExternalSlots.Enabled)
                    return null;

                return _buyable ?? (_buyable = ConstructionWrapperReadOnly.GetBuyable(this));
            }
        }

        public List<RequiredObject> RequiredObjects
        {
            get
            {
                if (Type.LevelInfos == null)
                    return null;

                // LevelInfos[Level] holds the entry for the level above the current one, so at the
                // top level nothing is required. For example, with 3 level infos, Level 3 gives
                // null and Level 1 gives LevelInfos[1].RequiredObjects.
                if (Type.LevelInfos.Count == ConstructionInfo.Level)
                    return null;

                return Type.LevelInfos[ConstructionInfo.Level].RequiredObjects;                
            }
        }

        /// <summary>
        /// The slot the building stands on, looked up through the guard open on this thread; null
        /// for a building in storage.
        /// </summary>
        [JsonSkip]
        public ExternalSlot MainSlot
        {
            get { return SlotId.HasValue ? UserReadGuard.Current.ExternalBuildings.GetSlotById(SlotId.Value) : null; }
        }

        public ExternalBuildingUndoState GetUndoState()
        {
            // The snapshot takes the slot as it stands now, so it needs the read guard that
            // MainSlot uses.
            return new ExternalBuildingUndoState(this, MainSlot);
        }

        /// <summary>
        /// Builds a new building already placed on the given slot, with a fresh construction info.
        /// </summary>
        public ExternalBuilding(ExternalBuildingTypeId typeId, int slotId, int id)
        {
            Id = id;
            TypeId = typeId;
            ConstructionInfo = new ConstructionObjInfo();
            SlotId = slotId;

            // Only ScrewsMine and BoostProducer get a factory; every other type leaves both
            // factory fields null.
            InitializeBonusFactory();
        }

        private void InitializeBonusFactory()
        {
            if (TypeId == ExternalBuildingTypeId.ScrewsMine)
                ScrewsFactory = new ScrewsBonusFactory();

            if (TypeId == ExternalBuildingTypeId.BoostProducer)
                UserPrizeFactory = new UserPrizeBonusFactory();
        }

        public bool BonusProductionLimitReached()
        {
            // The current level's entry is LevelInfos[Level - 1]: level 2 reads LevelInfos[1]. The
            // building must be at level 1 or more, and it must hold one of the two factories,
            // because a building without a screws factory goes to UserPrizeFactory.
            var limit = Type.LevelInfos[ConstructionInfo.Level - 1].PrizeBonus.CountLimit;
            return IsScrewsFactory ? ScrewsFactory.LimitReached(limit) : UserPrizeFactory.LimitReached(limit);
        }

        public bool ProducedBonusesEmpty()
        {
            // Same routing as the limit check: a screws factory is used if present, otherwise the
            // user-prize factory.
            return IsScrewsFactory ? ScrewsFactory.IsBonusEmpty() : UserPrizeFactory.IsBonusEmpty();
        }
    }
}
