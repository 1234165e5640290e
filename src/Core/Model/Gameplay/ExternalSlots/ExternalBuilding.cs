/*
 * Holds the JSON-mapped state of one building placed in an external slot, with short keys for each
 * field. Its static type data is looked up from StaticData on first use and cached in a field that
 * is not serialized. The constructor creates a screws factory or a user prize factory depending on
 * the building type id, and the bonus members then dispatch on which factory field is set.
 */
using System;

using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories;
using Assets.Core.Model.Gameplay.Static;

using Json;

namespace Assets.Core.Model.Gameplay.ExternalSlots
{
    public class ExternalBuilding
    {
        [Json("i")]
        public int Id;

        [Json("s")]
        public int? SlotId;

        [Json("t")]
        public ExternalBuildingTypeId TypeId;

        [Json("c")]
        public ConstructionObjInfo ConstructionInfo;

        [Json("l")]
        public TimeSpan? ConstructionLeftTime;

        [Json("b")]
        public bool IsBroken;

        [Json("d")]
        public bool IsDeploying;
      
        [Json("pf")]
        public UserPrizeBonusFactory UserPrizeFactory;

        [Json("sf")]
        public ScrewsBonusFactory ScrewsFactory;

        [JsonSkip]
        private ExternalBuildingType _type;

        /// <summary>
        /// Creates the construction info and the matching bonus factory; other type ids get neither
        /// factory.
        /// </summary>
        public ExternalBuilding(ExternalBuildingTypeId typeId, int slotId, int id)
        {
            this.Id = id;
            this.TypeId = typeId;
            this.ConstructionInfo = new ConstructionObjInfo();
            this.SlotId = slotId;
            this.InitializeBonusFactory();
        }

        [JsonSkip]
        public ExternalBuildingType Type
        {
            get
            {
                // Cached after the first non-null lookup; a null result is looked up again on the
                // next call.
                return this._type ?? (this._type = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(this.TypeId));
            }
        }

        [JsonSkip]
        public bool IsRobot
        {
            get
            {
                return this.TypeId == ExternalBuildingTypeId.TowerWeak || this.TypeId == ExternalBuildingTypeId.TowerStrong;
            }
        }

        [JsonSkip]
        public bool IsScrewsFactory
        {
            get
            {
                return this.ScrewsFactory != null;
            }
        }

        [JsonSkip]
        public bool IsUserPrizeFactory
        {
            get
            {
                return this.UserPrizeFactory != null;
            }
        }

        [JsonSkip]
        public bool IsMine
        {
            get
            {
                return this.TypeId == ExternalBuildingTypeId.UranMine || this.TypeId == ExternalBuildingTypeId.OilMine
                       || this.TypeId == ExternalBuildingTypeId.MoneyMine;
            }
        }

        [JsonSkip]
        // Just for next iteration.
        public bool IsFortress
        {
            get
            {
                return false;
            }
        }

        [JsonSkip]
        public bool IsActive
        {
            get
            {
                // Active means placed in a slot, not broken, not deploying and built to at least
                // level 1.
                return this.SlotId != null && !this.IsBroken && !this.IsDeploying && this.ConstructionInfo.Level > 0;
            }
        }

        [JsonSkip]
        public BonusConstructionInfo BonusConstructionInfo
        {
            get
            {
                // The user prize factory takes precedence if both are set; with neither, the
                // result is null.
                if (this.IsUserPrizeFactory)
                {
                    return this.UserPrizeFactory.ConstructionInfo;
                }

                return this.IsScrewsFactory ? this.ScrewsFactory.ConstructionInfo : null;
            }
        }

        private void InitializeBonusFactory()
        {
            if (this.TypeId == ExternalBuildingTypeId.ScrewsMine)
            {
                this.ScrewsFactory = new ScrewsBonusFactory();
            }

            if (this.TypeId == ExternalBuildingTypeId.BoostProducer)
            {
                this.UserPrizeFactory = new UserPrizeBonusFactory();
            }
        }

        public bool BonusProductionLimitReached()
        {
            // Level 1 reads LevelInfos[0], so the level is treated as 1-based.
            var countLimit = this.Type.LevelInfos[this.ConstructionInfo.Level - 1].PrizeBonus.CountLimit;

            // When there is no screws factory, the call goes to UserPrizeFactory.
            return this.IsScrewsFactory ? this.ScrewsFactory.LimitReached(countLimit) : this.UserPrizeFactory.LimitReached(countLimit);
        }

        public bool ProducedBonusesEmpty()
        {
            // Dispatches the same way as BonusProductionLimitReached.
            return this.IsScrewsFactory ? this.ScrewsFactory.IsBonusEmpty() : this.UserPrizeFactory.IsBonusEmpty();
        }
    }
}
